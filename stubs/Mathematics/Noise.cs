// Stand-in for the Unity engine's Unity.Mathematics noise: classic Perlin (gradient) noise, simplex noise
// and cellular noise, computed here in n dimensions from a hash of the integer lattice.
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Every function here hashes the integer lattice with its own mixer and draws gradients or
    /// feature points from that hash, so a given point does not give the same value as
    /// Unity.Mathematics noise; each dimension count runs through one n-dimensional routine, and
    /// cellular searches all 3^n neighbouring cells.
    /// </summary>
    public static class noise
    {
        public static float cnoise(float2 p) => Perlin(stackalloc float[] { p.x, p.y });
        public static float cnoise(float3 p) => Perlin(stackalloc float[] { p.x, p.y, p.z });
        public static float cnoise(float4 p) => Perlin(stackalloc float[] { p.x, p.y, p.z, p.w });

        public static float snoise(float2 p) => Simplex(stackalloc float[] { p.x, p.y });
        public static float snoise(float3 p) => Simplex(stackalloc float[] { p.x, p.y, p.z });
        public static float snoise(float4 p) => Simplex(stackalloc float[] { p.x, p.y, p.z, p.w });

        /// <summary>Distances to the nearest and the second nearest feature point, one point a cell.</summary>
        public static float2 cellular(float2 p) => Cellular(stackalloc float[] { p.x, p.y });
        public static float2 cellular(float3 p) => Cellular(stackalloc float[] { p.x, p.y, p.z });

        private static float Perlin(ReadOnlySpan<float> p)
        {
            int n = p.Length;
            Span<int> cell = stackalloc int[n], corner = stackalloc int[n];
            Span<float> frac = stackalloc float[n], fade = stackalloc float[n], offset = stackalloc float[n];
            for (int i = 0; i < n; i++)
            {
                float floor = MathF.Floor(p[i]), t = frac[i] = p[i] - floor;
                cell[i] = (int)floor;
                fade[i] = t * t * t * (t * (t * 6 - 15) + 10);
            }
            float sum = 0;
            for (int mask = 0; mask < 1 << n; mask++)
            {
                float weight = 1;
                for (int i = 0; i < n; i++)
                {
                    int bit = (mask >> i) & 1;
                    corner[i] = cell[i] + bit;
                    offset[i] = frac[i] - bit;
                    weight *= bit == 1 ? fade[i] : 1 - fade[i];
                }
                sum += weight * Gradient(corner, offset);
            }
            // Unit gradients keep |sum| within sqrt(n)/2.
            return sum * 2 / MathF.Sqrt(n);
        }

        private static float Simplex(ReadOnlySpan<float> p)
        {
            int n = p.Length;
            float skew = (MathF.Sqrt(n + 1) - 1) / n, unskew = (1 - 1 / MathF.Sqrt(n + 1)) / n;
            Span<int> cell = stackalloc int[n], corner = stackalloc int[n], order = stackalloc int[n];
            Span<float> first = stackalloc float[n], offset = stackalloc float[n];
            float s = 0, t = 0;
            foreach (float v in p) s += v * skew;
            for (int i = 0; i < n; i++) t += (cell[i] = (int)MathF.Floor(p[i] + s)) * unskew;
            cell.CopyTo(corner);
            for (int i = 0; i < n; i++)
            {
                first[i] = p[i] - corner[i] + t;
                // Axes in order of decreasing distance from the first corner.
                int j = i;
                for (; j > 0 && first[order[j - 1]] < first[i]; j--) order[j] = order[j - 1];
                order[j] = i;
            }
            float sum = 0;
            for (int k = 0; k <= n; k++)
            {
                if (k > 0) corner[order[k - 1]]++;
                float falloff = 0.5f;
                for (int i = 0; i < n; i++)
                {
                    offset[i] = first[i] - (corner[i] - cell[i]) + k * unskew;
                    falloff -= offset[i] * offset[i];
                }
                if (falloff > 0) sum += falloff * falloff * falloff * falloff * Gradient(corner, offset);
            }
            // Unlike Unity.Mathematics, whose snoise returns its scaled sum unclamped, this result
            // is clamped to [-1,1] after the measured scale.
            return Math.Clamp(sum * SimplexScale[n], -1, 1);
        }

        // Brings the sum to about [-1,1] for 2, 3 and 4 dimensions (measured over many points).
        private static readonly float[] SimplexScale = { 0, 0, 98, 108, 108 };

        private static float2 Cellular(ReadOnlySpan<float> p)
        {
            int n = p.Length;
            Span<int> cell = stackalloc int[n], corner = stackalloc int[n];
            for (int i = 0; i < n; i++) cell[i] = (int)MathF.Floor(p[i]);
            float f1 = float.MaxValue, f2 = float.MaxValue;
            for (int k = 0, cells = (int)MathF.Pow(3, n); k < cells; k++)
            {
                for (int i = 0, m = k; i < n; i++, m /= 3) corner[i] = cell[i] + m % 3 - 1;
                uint h = Hash(corner);
                float distance = 0;
                for (int i = 0; i < n; i++)
                {
                    float d = corner[i] + Unit(h = Mix(h + (uint)i)) - p[i];
                    distance += d * d;
                }
                distance = MathF.Sqrt(distance);
                if (distance < f1) (f2, f1) = (f1, distance);
                else if (distance < f2) f2 = distance;
            }
            return new float2(f1, f2);
        }

        // The lattice point's pseudo-random unit gradient, dotted with the offset from it.
        private static float Gradient(ReadOnlySpan<int> corner, ReadOnlySpan<float> offset)
        {
            uint h = Hash(corner);
            float dot = 0, length = 0;
            for (int i = 0; i < offset.Length; i++)
            {
                float g = Unit(h = Mix(h + (uint)i)) * 2 - 1;
                dot += g * offset[i];
                length += g * g;
            }
            return length > 0 ? dot / MathF.Sqrt(length) : 0;
        }

        private static uint Hash(ReadOnlySpan<int> corner)
        {
            uint h = 0x9E3779B9u;
            foreach (int c in corner) h = Mix(h ^ (uint)c);
            return h;
        }

        private static uint Mix(uint h)
        {
            h ^= h >> 16; h *= 0x7feb352du;
            h ^= h >> 15; h *= 0x846ca68bu;
            return h ^ (h >> 16);
        }

        private static float Unit(uint h) => (h >> 8) / 16777216f;
    }
}
