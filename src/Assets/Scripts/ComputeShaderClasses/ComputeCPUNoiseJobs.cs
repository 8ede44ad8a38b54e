/*
 * Computes noise on the CPU with a Unity job and passes the result array to an optional receiver.
 * Noise updates rebuild the job around the current arrays, and Compute runs it.
 */
using Unity.Jobs;

public class ComputeCPUNoiseJobs : ComputeCPUNoiseDataJobsBase
{
    private ComputeNoiseJob _computeNoiseJob;

    public ComputeCPUNoiseJobs(NoiseDataContainer ndc, bool optimized = true) : base(ndc, optimized) 
    {
        OnNoiseUpdate(ndc);
    }
    public ComputeCPUNoiseJobs(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized = true) : base(ndc, ntm, optimized)
    {
        OnNoiseUpdate(ndc);
    }

    public override void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        base.OnNoiseUpdate(ndc);
        // Built after the base update so the job holds the current data, filter and result arrays.
        _computeNoiseJob = new()
        {
            NoiseData = _noiseDataContainer.Data,
            NoiseFilters = _noiseFiltersNativeArray,
            NoiseResult = _resultNativeArray,
            UseUnityNoise = UseUnityNoise,
        };
    }

    public override void Compute()
    {
        // Refreshed on every run because the job struct keeps only the value copied when it was
        // built.
        _computeNoiseJob.UseUnityNoise = UseUnityNoise;
        if (ComputeParallel)
            _jobHandle = _computeNoiseJob.ScheduleParallel(_resultNativeArray.Length, 64, _jobHandle);
        else
            _jobHandle = _computeNoiseJob.Schedule(_resultNativeArray.Length, _jobHandle);

        // Waits for the job to finish so the receiver never reads a partly written array.
        _jobHandle.Complete();
        if (_noiseReceiver != null)
            _noiseReceiver.UpdateResultBuffer(_resultNativeArray);
    }
}
