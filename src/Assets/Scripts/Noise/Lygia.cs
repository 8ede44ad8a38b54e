using System;
using Unity.Mathematics;

/// <summary>
/// The C# side of the Lygia shader functions that the noise processing calls: hashes of a float to [0,1)
/// per component, classic Perlin and simplex noise in about [-1,1], and Worley (cellular) noise.
/// </summary>
public static class Lygia
{
    /// <summary>
    /// The float's bits are hashed with a per-component index, so components differ from one
    /// another. The same x always gives the same values.
    /// </summary>
    public static float random(float x) => component(x, 0);
    public static float2 random2(float x) => new float2(component(x, 0), component(x, 1));
    public static float3 random3(float x) => new float3(component(x, 0), component(x, 1), component(x, 2));
    public static float4 random4(float x) => new float4(component(x, 0), component(x, 1), component(x, 2), component(x, 3));

    // Lygia's cnoise and snoise are the same gradient and simplex noise that Unity.Mathematics ports.
    public static float cnoise(float2 p) => noise.cnoise(p);
    public static float cnoise(float3 p) => noise.cnoise(p);
    public static float cnoise(float4 p) => noise.cnoise(p);
    public static float snoise(float2 p) => noise.snoise(p);
    public static float snoise(float3 p) => noise.snoise(p);
    public static float snoise(float4 p) => noise.snoise(p);

    /// <summary>
    /// (distance to the nearest feature point, to the second nearest, a [0,1) value of the nearest cell).
    /// Each cell holds one point, moved from the cell's centre by up to jitter / 2 on each axis.
    /// </summary>
    public static float3 worley3(float2 p, float jitter) => worley(new float3(p, 0), jitter, 0);
    public static float3 worley3(float3 p, float jitter) => worley(p, jitter, 1);

    /// <summary>
    /// Depth 0 searches the 3x3 cells around p in its plane; depth 1 searches the 3x3x3 block.
    /// </summary>
    private static float3 worley(float3 p, float jitter, int depth)
    {
        // Starting at MaxValue lets the first point always become the nearest.
        float3 result = new float3(float.MaxValue, float.MaxValue, 0);
        for (int z = -depth; z <= depth; z++)
        for (int y = -1; y <= 1; y++)
        for (int x = -1; x <= 1; x++)
        {
            int3 cell = new int3((int)MathF.Floor(p.x) + x, (int)MathF.Floor(p.y) + y, (int)MathF.Floor(p.z) + z);
            // Hashing the cell coordinates makes each cell's point fixed. Hashing h+1, h+2 and h+3
            // gives each axis its own offset.
            uint h = hash((uint)cell.x * 73856093u ^ (uint)cell.y * 19349663u ^ (uint)cell.z * 83492791u);
            // With jitter 1, the offset lies in [-0.5,0.5) per axis, so the point stays inside its
            // cell. With jitter 0 it sits at the centre.
            float3 point = new float3(cell.x, cell.y, cell.z) + 0.5f
                + (new float3(unit(hash(h + 1)), unit(hash(h + 2)), unit(hash(h + 3))) - 0.5f) * jitter;
            if (depth == 0) point.z = p.z; // in 2D, the points lie in the plane
            float3 d = point - p;
            float distance = MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
            // A new nearest point pushes the old nearest into second place, and z takes the new
            // nearest cell's value.
            if (distance < result.x) result = new float3(distance, result.x, unit(h));
            else if (distance < result.y) result.y = distance;
        }
        return result;
    }

    private static float component(float x, uint index) =>
        unit(hash((uint)BitConverter.SingleToInt32Bits(x) ^ index * 0x9E3779B9u));

    private static uint hash(uint h)
    {
        h ^= h >> 16; h *= 0x7feb352du;
        h ^= h >> 15; h *= 0x846ca68bu;
        return h ^ (h >> 16);
    }

    /// <summary>
    /// The top 24 bits over 2^24 fill a float's mantissa exactly, giving [0,1). For example,
    /// 0xFFFFFFFF gives 16777215/16777216, just under 1.
    /// </summary>
    private static float unit(uint h) => (h >> 8) / 16777216f;
}
