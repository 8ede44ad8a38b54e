// Stand-in for the Unity engine's Unity.Mathematics math: the functions that the scripts call.
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public static float abs(float x) => MathF.Abs(x);
        public static float pow(float x, float y) => MathF.Pow(x, y);
        public static int clamp(int x, int a, int b) => Math.Max(a, Math.Min(b, x));
        public static int min(int x, int y) => Math.Min(x, y);
        public static int max(int x, int y) => Math.Max(x, y);
        public static float2 float2(float v) => new(v, v);
        public static float3 float3(float x, float y, float z) => new(x, y, z);
    }
}
