/*
 * Keeps the native buffers and job handle that Unity Jobs noise evaluation runs against, and keeps
 * them matched to the managed result array. OnNoiseUpdate waits for any running job, then copies
 * the incoming container and multiplies its scale by the resolution. It then resizes the native
 * result buffer when needed and rebuilds the filter array with the DW filters ahead of the noise
 * filters. GetResult waits for the job and copies the native results into the managed array.
 * Dispose waits, then releases both buffers.
 */
using System.Linq;

using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

public abstract class ComputeCPUNoiseDataJobsBase : ComputeNoiseBase
{
    protected NativeArray<float> _resultNativeArray;
    protected NativeArray<NoiseFilterS> _noiseFiltersNativeArray;
    protected JobHandle _jobHandle;

    public bool UseUnityNoise = true;

    protected ComputeCPUNoiseDataJobsBase(NoiseDataContainer ndc, bool optimized) : base(ndc, optimized) { }
    protected ComputeCPUNoiseDataJobsBase(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized) : base(ndc, ntm, optimized) { }

    public override float[] GetResult() 
    {
        _jobHandle.Complete();
        // Completing first guarantees the job has finished writing before its output is copied
        // into the managed array.
        _resultNativeArray.CopyTo(_result);
        return base.GetResult();
    }

    public override void OnNoiseUpdate(NoiseDataContainer ndc) 
    {
        ndc = new NoiseDataContainer { Data = ndc.Data, NoiseFilters = ndc.NoiseFilters, DWFilters = ndc.DWFilters };
        // Resolution is widened with a trailing 1, so Scale (1,1,1,1) with resolution (128,64,1)
        // becomes (128,64,1,1).
        ndc.Data.Scale *= new float4(ndc.Data.Resolution, 1);

        // A running job still reads and writes the native arrays, so it must finish before they
        // are disposed or replaced below.
        if (!_jobHandle.IsCompleted)
            _jobHandle.Complete();

        bool resolutionChanged = UpdateResultsArray(ndc);
        _noiseDataContainer = ndc;

        // The result buffer is reallocated only when absent or when the resolution changed, and is
        // sized to the managed result array.
        if (!_resultNativeArray.IsCreated || resolutionChanged)
        {
            _resultNativeArray.Dispose();
            _resultNativeArray = new NativeArray<float>(_result.Length, Allocator.Persistent);
        }

        if (_noiseFiltersNativeArray.IsCreated)
            _noiseFiltersNativeArray.Dispose();
        // Filters are flattened in this order, so every DW filter comes before every noise filter
        // in the array the job reads.
        _noiseFiltersNativeArray = new NativeArray<NoiseFilterS>(_noiseDataContainer.DWFilters.Concat(_noiseDataContainer.NoiseFilters).ToArray(), Allocator.Persistent);

        _noiseReceiver?.OnNoiseUpdate(ndc.Data);
    }

    public override void Dispose()
    {
        _jobHandle.Complete();

        if (_resultNativeArray.IsCreated) 
        {
            _resultNativeArray.Dispose();
            // Resetting to default makes IsCreated false, so later calls see the buffer as
            // released.
            _resultNativeArray = new();
        }

        if(_noiseFiltersNativeArray.IsCreated)
        {
            _noiseFiltersNativeArray.Dispose();
            _noiseFiltersNativeArray = new();
        }

        _result = null;
    }
}
