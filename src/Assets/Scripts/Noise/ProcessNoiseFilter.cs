/*
 * Samples one noise filter as fractal octave noise and shapes the result. The processNoiseFilter
 * overloads for 1D to 4D loop over octaves and build each sample point from position, scale,
 * frequency and seeded offsets. Depending on usingUnity, they call evaluate (Lygia functions) or
 * evaluateUnity (Unity.Mathematics.noise). The weighted octave sum is averaged and passed to
 * PostProcess, which chains Ridge, inversion, Power and an optional [0,1] remap. All members are
 * static and keep no state.
 */
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

public static class ProcessNoiseFilter
{
    /// <summary>
    /// Folds the value around 0 and stretches it back over [-1,1]: t becomes 2|t| - 1. So 0 maps to
    /// -1, ±1 map to 1 and -0.25 maps to -0.5, giving sharp creases where the noise crosses zero.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Ridge(float t)
    {
        t = abs(t);
        return 2 * t - 1;
    }

    /// <summary>
    /// Remaps [-1,1] to [0,1] first so pow gets a non-negative base for in-range input, then maps
    /// back. Example with power 2: t = 0 becomes 0.5, then 0.25, then -0.5, pulling mid values
    /// toward -1.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Power(float t, float power)
    {
        t = .5f * t + .5f;
        t = pow(t, power);
        return 2 * t - 1;
    }

    /// <summary>
    /// NoiseType 0 selects cnoise, 1 selects snoise and 2 selects Worley cells; any other type
    /// yields 0. cellReturnType and jitter are read only in the Worley case.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluate(float4 sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        float3 worleyResult = float3(0, 0, 0);
        switch (noiseType)
        {
            case 0: return Lygia.cnoise(sample);
            case 1: return Lygia.snoise(sample);
            case 2:
                // Worley is sampled only in 3D here, so w is added to each of x, y and z, folding
                // the fourth axis into a diagonal shift.
                worleyResult = Lygia.worley3(sample.xyz + sample.w, jitter);
                // Worley channels are stretched by *2 - 1 into the signed range the other types
                // are combined in. cellReturnType 0 returns z, 1 returns x, 2 returns y, and any
                // other value returns 0.
                worleyResult = (worleyResult * 2 - 1);
                switch (cellReturnType)
                {
                    case 0: return worleyResult.z;
                    case 1: return worleyResult.x;
                    case 2: return worleyResult.y;
                }
                return 0;
            default: return 0;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluate(float3 sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType)
        {
            case 0: return Lygia.cnoise(sample);
            case 1: return Lygia.snoise(sample);
            case 2:
                var worleyResult = Lygia.worley3(sample, jitter);
                worleyResult = (worleyResult * 2 - 1);
                switch (cellReturnType)
                {
                    case 0: return worleyResult.z;
                    case 1: return worleyResult.x;
                    case 2: return worleyResult.y;
                }
                return 0;
            default: return 0;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluate(float2 sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType)
        {
            case 0: return Lygia.cnoise(sample);
            case 1: return Lygia.snoise(sample);
            case 2:
                // Uses the same worley3 call and channel mapping as the 3D overload, on a 2D
                // point.
                var worleyResult = Lygia.worley3(sample, jitter);
                worleyResult = (worleyResult * 2 - 1);
                switch (cellReturnType)
                {
                    case 0: return worleyResult.z;
                    case 1: return worleyResult.x;
                    case 2: return worleyResult.y;
                }
                return 0;
            default: return 0;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluate(float sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType)
        {
            // A scalar is sampled as the 2D point (s, s), so 1D noise is read along the diagonal
            // of the 2D field.
            case 0: return Lygia.cnoise(new float2(sample, sample));
            case 1: return Lygia.snoise(new float2(sample, sample));
            case 2:
                var worleyResult = Lygia.worley3(new float2(sample, sample), jitter);
                worleyResult = (worleyResult * 2 - 1);
                switch (cellReturnType)
                {
                    case 0: return worleyResult.z;
                    case 1: return worleyResult.x;
                    case 2: return worleyResult.y;
                }
                return 0;
            default: return 0;
        }
    }

    //Unity
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluateUnity(float4 sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType)
        {
            case 0: return Unity.Mathematics.noise.cnoise(sample);
            case 1: return Unity.Mathematics.noise.snoise(sample);
            case 2:
                // Unity's cellular returns a float2 whose x is the distance to the nearest feature
                // point (F1) and y the distance to the second nearest (F2). cellReturnType 0 and 1
                // both read F1 and 2 reads F2, each remapped by *2 - 1.
                switch (cellReturnType)
                {
                    // As in the Lygia path, w is folded into xyz because the 3D cellular function
                    // is used.
                    case 0: return (Unity.Mathematics.noise.cellular(sample.xyz + sample.w).x) * 2 - 1;
                    case 1: return (Unity.Mathematics.noise.cellular(sample.xyz + sample.w).x) * 2 - 1;
                    case 2: return (Unity.Mathematics.noise.cellular(sample.xyz + sample.w).y) * 2 - 1;
                }
                return 0;
            default: return 0;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluateUnity(float3 sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType)
        {
            case 0: return Unity.Mathematics.noise.cnoise(sample);
            case 1: return Unity.Mathematics.noise.snoise(sample);
            case 2:
                switch (cellReturnType)
                {
                    case 0: return (Unity.Mathematics.noise.cellular(sample).x) * 2 - 1;
                    case 1: return (Unity.Mathematics.noise.cellular(sample).x) * 2 - 1;
                    case 2: return (Unity.Mathematics.noise.cellular(sample).y) * 2 - 1;
                }
                return 0;
            default: return 0;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluateUnity(float2 sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType)
        {
            case 0: return Unity.Mathematics.noise.cnoise(sample);
            case 1: return Unity.Mathematics.noise.snoise(sample);
            case 2:
                switch (cellReturnType)
                {
                    case 0: return (Unity.Mathematics.noise.cellular(sample).x) * 2 - 1;
                    case 1: return (Unity.Mathematics.noise.cellular(sample).x) * 2 - 1;
                    case 2: return (Unity.Mathematics.noise.cellular(sample).y) * 2 - 1;
                }
                return 0;
            default: return 0;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float evaluateUnity(float sample, uint noiseType, uint cellReturnType = 0, float jitter = 1)
    {
        switch (noiseType)
        {
            case 0: return Unity.Mathematics.noise.cnoise(new float2(sample, sample));
            case 1: return Unity.Mathematics.noise.snoise(new float2(sample, sample));
            case 2:
                switch (cellReturnType)
                {
                    // math.float2(sample) builds the same (s, s) diagonal point as the other
                    // scalar cases.
                    case 0: return (Unity.Mathematics.noise.cellular(Unity.Mathematics.math.float2( sample)).x) * 2 - 1;
                    case 1: return (Unity.Mathematics.noise.cellular(Unity.Mathematics.math.float2( sample)).x) * 2 - 1;
                    case 2: return (Unity.Mathematics.noise.cellular(Unity.Mathematics.math.float2( sample)).y) * 2 - 1;
                }
                return 0;
            default: return 0;
        }
    }

    /// <summary>
    /// Each octave multiplies frequency and offsetScale by Lacunarity and amplitude by Persistance.
    /// Seed + i gives every octave its own random offset, so the octaves do not line up. Dividing
    /// by the total amplitude gives a weighted average, which stays within the noise range when all
    /// amplitudes are positive. Example: 3 octaves, Persistance 0.5, samples 0.2, -0.4 and 0.8 give
    /// 0.2 - 0.2 + 0.2 = 0.2, and 0.2 / 1.75 ≈ 0.114.
    /// </summary>
    public static float processNoiseFilter(float4 pos, NoiseFilterS noiseFilter, float4 nd_offset, bool usingUnity)
        {
            float offsetScale = 1;
            float amplitude = 1;
            float frequency = noiseFilter.Frequency;

            float weight = 0;
            float noiseResult = 0;

            for (uint i = 0; i < noiseFilter.Octaves; i++)
            {
                // The combined offset is multiplied by offsetScale, so it grows with Lacunarity at
                // the same rate as frequency. nd_offset already carries the noise-data seed shift
                // from the caller.
                float4 p = pos / noiseFilter.Scale * frequency + (noiseFilter.Offset + nd_offset + Lygia.random4(noiseFilter.Seed + i) * 100) * offsetScale;

                float v;

                if (usingUnity)
                    v = evaluateUnity(p, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
                else
                    v = evaluate(p, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);

                noiseResult += v * amplitude;

                weight += amplitude;

                frequency *= noiseFilter.Lacunarity;
                offsetScale *= noiseFilter.Lacunarity;
                amplitude *= noiseFilter.Persistance;
            }

            // With Octaves 0 the loop never runs, weight stays 0, and 0 goes straight into
            // PostProcess.
            if (weight > 0)
                noiseResult /= weight;


            return PostProcess(noiseResult, noiseFilter.Ridged, noiseFilter.Invert, noiseFilter.UsePowerFunction, noiseFilter.PowAmount, noiseFilter.Normalize01);
        }

        /// <summary>
        /// Same octave loop as the float4 overload, reading only the xyz parts of Scale and Offset.
        /// </summary>
        public static float processNoiseFilter(float3 pos, NoiseFilterS noiseFilter, float3 nd_offset, bool usingUnity)
        {
            float amplitude = 1;
            float frequency = noiseFilter.Frequency;
            float offsetScale = 1;

            float weight = 0;
            float noiseResult = 0;

            for (uint i = 0; i < noiseFilter.Octaves; i++)
            {
                float3 p = pos / noiseFilter.Scale.xyz * frequency + (noiseFilter.Offset.xyz + nd_offset + Lygia.random3(noiseFilter.Seed + i) * 100) * offsetScale;

                float v;

                if (usingUnity)
                    v = evaluateUnity(p, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
                else
                    v = evaluate(p, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);

                noiseResult += v * amplitude;

                weight += amplitude;

                frequency *= noiseFilter.Lacunarity;
                offsetScale *= noiseFilter.Lacunarity;
                amplitude *= noiseFilter.Persistance;
            }

            if (weight > 0)
                noiseResult /= weight;

            return PostProcess(noiseResult, noiseFilter.Ridged, noiseFilter.Invert, noiseFilter.UsePowerFunction, noiseFilter.PowAmount, noiseFilter.Normalize01);
        }

        /// <summary>
        /// 2D variant: reads Scale.xy and Offset.xy and feeds float2 points to the evaluators.
        /// </summary>
        public static float processNoiseFilter(float2 pos, NoiseFilterS noiseFilter, float2 nd_offset, bool usingUnity)
        {
            float amplitude = 1;
            float frequency = noiseFilter.Frequency;
            float offsetScale = 1;

            float weight = 0;
            float noiseResult = 0;

            for (uint i = 0; i < noiseFilter.Octaves; i++)
            {
                float2 p = pos / noiseFilter.Scale.xy * frequency + (noiseFilter.Offset.xy + nd_offset + Lygia.random2(noiseFilter.Seed + i) * 100) * offsetScale;

                float v;

                if (usingUnity)
                    v = evaluateUnity(p, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
                else
                    v = evaluate(p, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);

                noiseResult += v * amplitude;

                weight += amplitude;

                frequency *= noiseFilter.Lacunarity;
                offsetScale *= noiseFilter.Lacunarity;
                amplitude *= noiseFilter.Persistance;
            }

            if (weight > 0)
                noiseResult /= weight;
            

            return PostProcess(noiseResult, noiseFilter.Ridged, noiseFilter.Invert, noiseFilter.UsePowerFunction, noiseFilter.PowAmount, noiseFilter.Normalize01);
        }

        /// <summary>
        /// 1D variant: reads Scale.x and Offset.x, and the evaluators turn each scalar sample into
        /// a diagonal 2D point.
        /// </summary>
        public static float processNoiseFilter(float pos, NoiseFilterS noiseFilter, float nd_offset, bool usingUnity)
        {
            float offsetScale = 1;
            float amplitude = 1;
            float frequency = noiseFilter.Frequency;

            float weight = 0;
            float noiseResult = 0;

            for (uint i = 0; i < noiseFilter.Octaves; i++)
            {
                float p = pos / noiseFilter.Scale.x * frequency + (noiseFilter.Offset.x + nd_offset + Lygia.random(noiseFilter.Seed + i) * 100) * offsetScale;

                float v;

                if (usingUnity)
                    v = evaluateUnity(p, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);
                else
                    v = evaluate(p, noiseFilter.NoiseType, noiseFilter.CellReturnType, noiseFilter.Jitter);

                noiseResult += v * amplitude;

                weight += amplitude;

                frequency *= noiseFilter.Lacunarity;
                offsetScale *= noiseFilter.Lacunarity;
                amplitude *= noiseFilter.Persistance;
            }

            if (weight > 0)
                noiseResult /= weight;
            
            return PostProcess(noiseResult, noiseFilter.Ridged, noiseFilter.Invert, noiseFilter.UsePowerFunction, noiseFilter.PowAmount, noiseFilter.Normalize01);
        }
        
         /// <summary>
         /// The order is fixed: ridge, invert, power, then the [0,1] remap. Example: 0.25 with
         /// ridged and invert set becomes 2·0.25 - 1 = -0.5, then 0.5, and 0.75 with normalize01.
         /// Inverting before Ridge would change nothing, because Ridge takes the absolute value.
         /// </summary>
         [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float PostProcess(float value, uint ridged, uint invert, uint usePowerFunction, float powAmount, uint normalize01)
        {
            if (ridged > 0)
                value = Ridge(value);

            if (invert > 0)
                value *= -1;

            if (usePowerFunction > 0)
                value = Power(value, powAmount);

            // normalize01 maps [-1,1] to [0,1] as the last step, so every earlier step works on
            // the signed value.
            if (normalize01 > 0)
                value = value * .5f + .5f;

            return value;
        }
}
