// Stand-in for UnityEngine.Mathf (Unity engine): float maths helpers, and a deterministic 2D gradient (Perlin) noise.
using System;

namespace UnityEngine
{
    public struct Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / Math.PI);

        // Lattice permutation for PerlinNoise, shuffled once from a fixed seed so the noise is the same every run.
        private static readonly int[] Permutation = BuildPermutation();

        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int value) => Math.Abs(value);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);

        // Unity rounds halves to the even neighbour (Math.Round's default).
        public static int RoundToInt(float f) => (int)Math.Round(f);

        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Atan(float f) => (float)Math.Atan(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp01(float value)
        {
            return value < 0f ? 0f : value > 1f ? 1f : value;
        }

        // Smooth 2D gradient noise in [0, 1]; 0.5 on every integer lattice point.
        public static float PerlinNoise(float x, float y)
        {
            // The result is clamped to [0, 1] here. Unity's PerlinNoise can return values slightly
            // below 0 or above 1.
            double fx = Math.Floor(x);
            double fy = Math.Floor(y);
            int ix = (int)((long)fx & 255);
            int iy = (int)((long)fy & 255);
            double dx = x - fx;
            double dy = y - fy;
            double u = Fade(dx);
            double v = Fade(dy);
            double n00 = Gradient(Permutation[Permutation[ix] + iy], dx, dy);
            double n10 = Gradient(Permutation[Permutation[ix + 1] + iy], dx - 1, dy);
            double n01 = Gradient(Permutation[Permutation[ix] + iy + 1], dx, dy - 1);
            double n11 = Gradient(Permutation[Permutation[ix + 1] + iy + 1], dx - 1, dy - 1);
            double nx0 = n00 + (n10 - n00) * u;
            double nx1 = n01 + (n11 - n01) * u;
            double n = nx0 + (nx1 - nx0) * v;
            // With unit gradients |n| <= sqrt(1/2); map that range onto [0, 1].
            return Clamp01((float)(0.5 + n * Math.Sqrt(0.5)));
        }

        private static double Fade(double t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        private static double Gradient(int hash, double dx, double dy)
        {
            double angle = (hash & 7) * (Math.PI / 4) + Math.PI / 8;
            return Math.Cos(angle) * dx + Math.Sin(angle) * dy;
        }

        private static int[] BuildPermutation()
        {
            var table = new int[512];
            for (int i = 0; i < 256; i++)
            {
                table[i] = i;
            }
            uint state = 0x9E3779B9u;
            for (int i = 255; i > 0; i--)
            {
                state ^= state << 13;
                state ^= state >> 17;
                state ^= state << 5;
                int j = (int)(state % (uint)(i + 1));
                (table[i], table[j]) = (table[j], table[i]);
            }
            for (int i = 0; i < 256; i++)
            {
                table[256 + i] = table[i];
            }
            return table;
        }
    }
}
