// Stand-in for the Unity engine's Unity.Mathematics: the vector types, with the operators, swizzles and
// conversions that the scripts use.
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }

        public static float2 operator +(float2 a, float2 b) => new(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new(a.x - b.x, a.y - b.y);
        public static float2 operator /(float2 a, float2 b) => new(a.x / b.x, a.y / b.y);
        public static float2 operator *(float2 a, float b) => new(a.x * b, a.y * b);
        public static float2 operator *(float a, float2 b) => b * a;
        public static implicit operator Vector2(float2 v) => new(v.x, v.y);
        public static implicit operator float2(Vector2 v) => new(v.x, v.y);
    }

    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float2 xy, float z) : this(xy.x, xy.y, z) { }

        public float2 xy { get => new(x, y); set { x = value.x; y = value.y; } }

        public static float3 operator +(float3 a, float3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator /(float3 a, float3 b) => new(a.x / b.x, a.y / b.y, a.z / b.z);
        public static float3 operator +(float3 a, float b) => new(a.x + b, a.y + b, a.z + b);
        public static float3 operator -(float3 a, float b) => new(a.x - b, a.y - b, a.z - b);
        public static float3 operator *(float3 a, float b) => new(a.x * b, a.y * b, a.z * b);
        public static implicit operator float3(uint3 v) => new(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new(v.x, v.y, v.z);
        public static implicit operator float3(Vector3 v) => new(v.x, v.y, v.z);
    }

    public struct float4
    {
        public float x, y, z, w;
        public static readonly float4 zero = default;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }

        public float2 xy { get => new(x, y); set { x = value.x; y = value.y; } }
        public float3 xyz { get => new(x, y, z); set { x = value.x; y = value.y; z = value.z; } }

        public static float4 operator +(float4 a, float4 b) => new(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator *(float4 a, float4 b) => new(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w);
        public static float4 operator /(float4 a, float4 b) => new(a.x / b.x, a.y / b.y, a.z / b.z, a.w / b.w);
        public static float4 operator +(float4 a, float b) => new(a.x + b, a.y + b, a.z + b, a.w + b);
        public static float4 operator *(float4 a, float b) => new(a.x * b, a.y * b, a.z * b, a.w * b);
        public static implicit operator Vector4(float4 v) => new(v.x, v.y, v.z, v.w);
        public static implicit operator float4(Vector4 v) => new(v.x, v.y, v.z, v.w);
    }

    public struct int2
    {
        public int x, y;
        public int2(int x, int y) { this.x = x; this.y = y; }
        /// <summary>
        /// Any index other than 0 reads and writes y here, with no range check. Unity.Mathematics
        /// throws an ArgumentException for an index out of range when collection checks are
        /// enabled.
        /// </summary>
        public int this[int i] { get => i == 0 ? x : y; set { if (i == 0) x = value; else y = value; } }
    }

    public struct int3
    {
        public int x, y, z;
        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public int this[int i]
        {
            // As with int2, any index above 1 falls to z here instead of being checked.
            get => i switch { 0 => x, 1 => y, _ => z };
            set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; }
        }

        public static explicit operator int3(uint3 v) => new((int)v.x, (int)v.y, (int)v.z);
    }

    public struct int4
    {
        public int x, y, z, w;
        public static readonly int4 zero = default;
        public int4(int x, int y, int z, int w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public int4(int2 xy, int z, int w) : this(xy.x, xy.y, z, w) { }
        public int4(int3 xyz, int w) : this(xyz.x, xyz.y, xyz.z, w) { }

        public int2 xy => new(x, y);
        public int3 xyz => new(x, y, z);

        public int this[int i]
        {
            // Any index above 2 falls to w here, unchecked.
            get => i switch { 0 => x, 1 => y, 2 => z, _ => w };
            set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else w = value; }
        }

        public static int4 operator +(int4 a, int b) => new(a.x + b, a.y + b, a.z + b, a.w + b);
    }

    public struct uint3
    {
        public uint x, y, z;
        public uint3(uint x, uint y, uint z) { this.x = x; this.y = y; this.z = z; }
        public static explicit operator uint3(int3 v) => new((uint)v.x, (uint)v.y, (uint)v.z);
    }
}
