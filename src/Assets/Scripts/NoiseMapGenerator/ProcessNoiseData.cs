/*
 * Computes the noise value for one flat cell index of a 1D to 3D grid. getPos unpacks the index
 * into coordinates. processNoiseData centres and scales them, warps the position by the sum of the
 * leading domain-warp filters, and layers the remaining height filters. It then applies the
 * level-based normalization, ridge, invert, power and [0,1] remap. Filter sampling is done by
 * ProcessNoiseFilter.processNoiseFilter, and the two processNoiseData overloads run the same steps
 * over a NativeArray or a managed array without keeping state.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;
using Random = UnityEngine.Random;

namespace NoiseMapGenerator {
public static class ProcessNoiseData
{
    /// <summary>
    /// x varies fastest: x = thread % res.x, y = (thread / res.x) % res.y and z = (thread /
    /// (res.x·res.y)) % res.z, with unused axes left at 0. Example with Resolution (8,8,1),
    /// Dimensions 2 and thread 19: x = 3, and 19 / 8 = 2, so y = 2. The modulus wraps indices
    /// beyond the grid back into range.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float3 getPos(uint thread, uint dimensions, uint3 resolution)
    {
        uint yCoord = 0;
        uint zCoord = 0;

        uint xCoord = thread % (resolution.x);

        if (dimensions > 1)
        {
            thread /= resolution.x;
            yCoord = thread % resolution.y;
        }

        if (dimensions > 2)
        {
            thread /= resolution.y;
            zCoord = thread % resolution.z;
        }

        return new float3(xCoord, yCoord, zCoord);
    }

    /// <summary>
    /// The position is the grid coordinate minus the xy midpoint, divided by nd.Scale.xyz, then
    /// shifted by the warp sum. nfArray holds DWFiltersCount warp filters followed by
    /// NoiseFiltersCount height filters and must be at least that long.
    /// </summary>
    public static float processNoiseData(uint thread, NoiseDataS nd, NativeArray<NoiseFilterS> nfArray, bool useUnityNoise)
    {
        float3 noise_pos = getPos(thread, nd.Dimensions, nd.Resolution);

        float2 center = .5f * new float2(nd.Resolution.x, nd.Resolution.y);
        noise_pos.xy -= center;
        noise_pos /= nd.Scale.xyz;

        //Domain Warping
        float total_dwColorValue = 0;
        {
            int k = 0;
            for (; k < nd.DWFiltersCount; k++)
            {
                float n = 0;
                var noiseFilter = nfArray[k];
                // Dimensions picks the sampling overload. Case 4 pads the 3D position with w = 0,
                // so its fourth axis moves only through nd.Offset.w plus the seed shift. Other
                // values give 0.
                switch (nd.Dimensions)
                {
                    case 1:
                        n = ProcessNoiseFilter.processNoiseFilter(noise_pos.x, noiseFilter,
                            nd.Offset.x + Lygia.random(nd.Seed) * 100, useUnityNoise);
                        break;

                    case 2:
                        n = ProcessNoiseFilter.processNoiseFilter(noise_pos.xy, noiseFilter,
                            nd.Offset.xy + Lygia.random2(nd.Seed) * 100, useUnityNoise);
                        break;

                    case 3:
                        n = ProcessNoiseFilter.processNoiseFilter(noise_pos, noiseFilter,
                            nd.Offset.xyz + Lygia.random3(nd.Seed) * 100, useUnityNoise);
                        break;

                    case 4:
                        n = ProcessNoiseFilter.processNoiseFilter(new float4(noise_pos, 0), noiseFilter,
                            nd.Offset + Lygia.random4(nd.Seed) * 100, useUnityNoise);
                        break;

                    default:
                        n = 0;
                        break;
                }

                // Each output is scaled by its Amplitude before combining. ApplicationType 0
                // accumulates additively; other values grow the running total by total·n.
                n *= noiseFilter.Amplitude;
                if (noiseFilter.ApplicationType == 0)
                {
                    total_dwColorValue += n;
                }
                else
                {
                    total_dwColorValue += total_dwColorValue * n;
                }
            }
        }

        // The warp is one scalar, so every axis is offset by the same amount.
        noise_pos += total_dwColorValue;

        float result = 0;
        float noiseMaxHeight = 0;
        for (int k = (int) nd.DWFiltersCount; k < nd.DWFiltersCount + nd.NoiseFiltersCount; k++)
        {
            float n = 0;
            var noiseFilter = nfArray[k];
            switch (nd.Dimensions)
            {
                case 1:
                    n = ProcessNoiseFilter.processNoiseFilter(noise_pos.x, noiseFilter,
                        nd.Offset.x + Lygia.random(nd.Seed) * 100, useUnityNoise);
                    break;

                case 2:
                    n = ProcessNoiseFilter.processNoiseFilter(noise_pos.xy, noiseFilter,
                        nd.Offset.xy + Lygia.random2(nd.Seed) * 100, useUnityNoise);
                    break;

                case 3:
                    n = ProcessNoiseFilter.processNoiseFilter(noise_pos, noiseFilter,
                        nd.Offset.xyz + Lygia.random3(nd.Seed) * 100, useUnityNoise);
                    break;

                case 4:
                    n = ProcessNoiseFilter.processNoiseFilter(new float4(noise_pos, 0), noiseFilter,
                        nd.Offset + Lygia.random4(nd.Seed) * 100, useUnityNoise);
                    break;

                default:
                    n = 0;
                    break;
            }

            // noiseMaxHeight collects the raw amplitudes, multiplicative filters included, and is
            // the divisor used when Normalize is at least 1.
            noiseMaxHeight += noiseFilter.Amplitude;
            n *= noiseFilter.Amplitude;
            if (noiseFilter.ApplicationType == 0)
                result += n;
            else
                result += result * n;
        }

        if (nd.Normalize > 0)
        {
            result /= noiseMaxHeight;
        }

        //Post Processing
        if (nd.Ridged > 0)
            result = ProcessNoiseFilter.Ridge(result);

        if (nd.Invert > 0)
            result *= -1;

        // Mathf.Pow works on the value as it is, while the per-filter Power remaps to [0,1] first.
        // A global power and a filter power with the same amount therefore shape values
        // differently.
        if (nd.UsePowerFunction > 0)
            result = Mathf.Pow(result, nd.PowAmount);

        // Only Normalize 2 or higher remaps to [0,1]; level 1 divides by the amplitude sum and
        // keeps the sign.
        if (nd.Normalize > 1)
            result = result * .5f + .5f;

        return result;
    }

    /// <summary>
    /// Managed-array twin of the NativeArray overload with identical steps. A change to one must be
    /// mirrored in the other to keep results matching.
    /// </summary>
    public static float processNoiseData(uint thread, NoiseDataS nd, NoiseFilterS[] nfArray, bool useUnityNoise)
    {
        float3 noise_pos = getPos(thread, nd.Dimensions, nd.Resolution);

        float2 center = .5f * new float2(nd.Resolution.x, nd.Resolution.y);
        noise_pos.xy -= center;
        noise_pos /= nd.Scale.xyz;

        //Domain Warping
        float total_dwColorValue = 0;
        {
            int k = 0;
            for (; k < nd.DWFiltersCount; k++)
            {
                float n = 0;
                var noiseFilter = nfArray[k];
                switch (nd.Dimensions)
                {
                    case 1:
                        n = ProcessNoiseFilter.processNoiseFilter(noise_pos.x, noiseFilter,
                            nd.Offset.x + Lygia.random(nd.Seed) * 100, useUnityNoise);
                        break;

                    case 2:
                        n = ProcessNoiseFilter.processNoiseFilter(noise_pos.xy, noiseFilter,
                            nd.Offset.xy + Lygia.random2(nd.Seed) * 100, useUnityNoise);
                        break;

                    case 3:
                        n = ProcessNoiseFilter.processNoiseFilter(noise_pos, noiseFilter,
                            nd.Offset.xyz + Lygia.random3(nd.Seed) * 100, useUnityNoise);
                        break;

                    case 4:
                        n = ProcessNoiseFilter.processNoiseFilter(new float4(noise_pos, 0), noiseFilter,
                            nd.Offset + Lygia.random4(nd.Seed) * 100, useUnityNoise);
                        break;

                    default:
                        n = 0;
                        break;
                }

                n *= noiseFilter.Amplitude;
                if (noiseFilter.ApplicationType == 0)
                {
                    total_dwColorValue += n;
                }
                else
                {
                    total_dwColorValue += total_dwColorValue * n;
                }
            }
        }

        noise_pos += total_dwColorValue;

        float result = 0;
        float noiseMaxHeight = 0;
        for (int k = (int) nd.DWFiltersCount; k < nd.DWFiltersCount + nd.NoiseFiltersCount; k++)
        {
            float n = 0;
            var noiseFilter = nfArray[k];
            switch (nd.Dimensions)
            {
                case 1:
                    n = ProcessNoiseFilter.processNoiseFilter(noise_pos.x, noiseFilter,
                        nd.Offset.x + Lygia.random(nd.Seed) * 100, useUnityNoise);
                    break;

                case 2:
                    n = ProcessNoiseFilter.processNoiseFilter(noise_pos.xy, noiseFilter,
                        nd.Offset.xy + Lygia.random2(nd.Seed) * 100, useUnityNoise);
                    break;

                case 3:
                    n = ProcessNoiseFilter.processNoiseFilter(noise_pos, noiseFilter,
                        nd.Offset.xyz + Lygia.random3(nd.Seed) * 100, useUnityNoise);
                    break;

                case 4:
                    n = ProcessNoiseFilter.processNoiseFilter(new float4(noise_pos, 0), noiseFilter,
                        nd.Offset + Lygia.random4(nd.Seed) * 100, useUnityNoise);
                    break;

                default:
                    n = 0;
                    break;
            }

            noiseMaxHeight += noiseFilter.Amplitude;
            n *= noiseFilter.Amplitude;
            if (noiseFilter.ApplicationType == 0)
                result += n;
            else
                result += result * n;
        }

        if (nd.Normalize > 0)
        {
            result /= noiseMaxHeight;
        }

        //Post Processing
        if (nd.Ridged > 0)
            result = ProcessNoiseFilter.Ridge(result);

        if (nd.Invert > 0)
            result *= -1;

        if (nd.UsePowerFunction > 0)
            result = Mathf.Pow(result, nd.PowAmount);

        if (nd.Normalize > 1)
            result = result * .5f + .5f;

        return result;
    }
}
}
