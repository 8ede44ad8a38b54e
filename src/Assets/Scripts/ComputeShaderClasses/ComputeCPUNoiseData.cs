/*
 * Computes the noise map on the CPU, one array element per index, either serially or with
 * Parallel.For, and hands the filled array to the optional receiver. The constructors run
 * OnNoiseUpdate first, which sizes the array and builds the merged filter list that Compute reads.
 */
using System.Linq;
using System.Threading.Tasks;
using Unity.Mathematics;
using UnityEngine;
using static NoiseMapGenerator.ProcessNoiseData;

public class ComputeCPUNoiseData : ComputeNoiseBase
{
    protected NoiseFilterS[] _noiseFilters;

    public bool UseUnityNoise;

    public ComputeCPUNoiseData(NoiseDataContainer ndc, bool optimized = true)
        : base(ndc, optimized)
    {
        OnNoiseUpdate(ndc);
    }

    public ComputeCPUNoiseData(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized = true)
        : base(ndc, ntm, optimized)
    {
        OnNoiseUpdate(ndc);
    }

    public override void Compute()
    {
        if (ComputeParallel)
        {
            // Each index writes only its own slot, so the iterations need no locking.
            Parallel.For(0, _result.Length, (i) => { _result[i] = processNoiseData((uint)i, _noiseDataContainer.Data, _noiseFilters, UseUnityNoise); });
        }
        else
        {
            for (uint i = 0; i < _result.Length; i++)
            {
                _result[i] = processNoiseData(i, _noiseDataContainer.Data, _noiseFilters, UseUnityNoise);
            }
        }

        _noiseReceiver?.UpdateResultBuffer(_result);
    }

    public override void OnNoiseUpdate(NoiseDataContainer ndc)
    {
        // Scaling a fresh container leaves the caller's data unscaled; resolution (256,256,1)
        // turns scale (a,b,c,d) into (256a,256b,c,d).
        ndc = new NoiseDataContainer { Data = ndc.Data, NoiseFilters = ndc.NoiseFilters, DWFilters = ndc.DWFilters };
        ndc.Data.Scale *= new float4(ndc.Data.Resolution, 1);

        // This runs before the container is replaced, so the resize check compares against the
        // previous resolution.
        UpdateResultsArray(ndc);

        _noiseDataContainer = ndc;
        _noiseFilters = ndc.DWFilters.Concat(ndc.NoiseFilters).ToArray();

        _noiseReceiver?.OnNoiseUpdate(ndc.Data);
    }
    public override void Dispose()
    {

    }
}
