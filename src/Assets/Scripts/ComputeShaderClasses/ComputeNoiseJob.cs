using NoiseMapGenerator;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

// A non-burst job for quick compute.
public struct ComputeNoiseJob : IJobFor
{
    [ReadOnly]
    public NoiseDataS NoiseData;
    [ReadOnly]
    public NativeArray<NoiseFilterS> NoiseFilters;

    [WriteOnly]
    public NativeArray<float> NoiseResult;

    public bool UseUnityNoise;

    /// <summary>
    /// Each index writes only its own element, so the job can be scheduled in parallel.
    /// </summary>
    public void Execute(int index)
    {
        NoiseResult[index] = ProcessNoiseData.processNoiseData((uint)index, NoiseData, NoiseFilters, UseUnityNoise);
    }
}

// In order to compute noise as quickly as possible, use the job system.
// Burst compiled job run in parallel to generate the noise map.
[BurstCompile]
public struct ComputeNoiseBurstJob : IJobFor
{
    [ReadOnly]
    public NoiseDataS NoiseData;
    [ReadOnly]
    public NativeArray<NoiseFilterS> NoiseFilters;

    [WriteOnly]
    public NativeArray<float> NoiseResult;

    public bool UseUnityNoise;

    /// <summary>
    /// This matches ComputeNoiseJob except that it calls the Burst variant of processNoiseData, so
    /// both jobs should stay in step.
    /// </summary>
    public void Execute(int index)
    {
        NoiseResult[index] = ProcessNoiseDataBurst.processNoiseData((uint)index, NoiseData, NoiseFilters, UseUnityNoise);
    }
}
