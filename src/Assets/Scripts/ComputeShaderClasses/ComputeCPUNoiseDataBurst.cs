/*
 * Follows the same CPU path as its base, serial or Parallel.For over every result index, but each
 * element comes from the Burst variant of the noise routine with the same inputs. OnNoiseUpdate
 * and array sizing are inherited unchanged.
 */
using System.Threading.Tasks;
using Unity.Mathematics;
using UnityEngine;
using NoiseMapGenerator;

public class ComputeCPUNoiseDataBurst : ComputeCPUNoiseData
{
    public ComputeCPUNoiseDataBurst(NoiseDataContainer ndc, bool optimized = true)
            : base(ndc, optimized)
    { }

    public ComputeCPUNoiseDataBurst(NoiseDataContainer ndc, NoiseToMaterial ntm, bool optimized = true)
        : base(ndc, ntm, optimized)
    {}

    public override void Compute()
    {
        if (ComputeParallel)
        {
            Parallel.For(0, _result.Length, (i) =>
            {
                // The base's merged filter array, with the DW filters first, is passed on as is.
                _result[i] = ProcessNoiseDataBurst.processNoiseData((uint)i, _noiseDataContainer.Data, _noiseFilters, UseUnityNoise);
            });
        }
        else
        {
            for (uint i = 0; i < _result.Length; i++)
            {
                _result[i] = ProcessNoiseDataBurst.processNoiseData(i, _noiseDataContainer.Data, _noiseFilters, UseUnityNoise);
            }
        }

        _noiseReceiver?.UpdateResultBuffer(_result);
    }
}
