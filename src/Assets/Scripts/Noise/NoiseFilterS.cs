/*
 * Holds one noise filter's settings as a flat struct, with selectors and flags as uint, laid out
 * sequentially and unpadded so it can be handled as raw blittable data.
 */
using Unity.Mathematics;
using Unity.Burst;
using System;
using Unity.Collections;
using System.Runtime.InteropServices;

[System.Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct NoiseFilterS
{
    public uint
        ApplicationType,
        NoiseType,
        CellReturnType;
    public float
        Jitter;
    public uint
        Seed;
    public float4
        Scale,
        Offset;
    public float
        Amplitude,
        Frequency;
    /// <summary>
    /// These on/off flags are uint rather than bool because bool is not blittable.
    /// </summary>
    public uint
        Ridged,
        Invert,
        Normalize01,
        UsePowerFunction;
    public float
        PowAmount;
    public uint
        Octaves;
    public float
        Persistance;
    public float
        Lacunarity;
}
