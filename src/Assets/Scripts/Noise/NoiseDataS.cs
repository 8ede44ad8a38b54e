/*
 * Holds noise settings in a flat struct whose fields sit in declaration order with one-byte
 * packing, so its byte layout follows the field list exactly.
 */
using System.Runtime.InteropServices;
using Unity.Mathematics;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
[System.Serializable]
public struct NoiseDataS
{
    public uint Dimensions;
    public uint3 Resolution;
    
    public uint Seed;
    public float4 Scale;
    public float4 Offset;
    
    public uint NoiseFiltersCount;
    public uint DWFiltersCount;

    public uint Ridged;
    public uint Invert;
    public uint Normalize;
    public uint UsePowerFunction;
    public float PowAmount;
}
