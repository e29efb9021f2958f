// Stand-in for UnityEngine.Random (Unity engine): a seeded xorshift128 generator.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;
        /// <summary>
        /// The lock lets any thread draw numbers here, whereas Unity's Random is meant to be called
        /// from the main thread only.
        /// </summary>
        static readonly object gate = new object();

        static Random() { InitState(Environment.TickCount ^ (int)DateTime.UtcNow.Ticks); }

        public static void InitState(int seed)
        {
            lock (gate)
            {
                s0 = (uint)seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }
        }

        static uint Next()
        {
            lock (gate)
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1; s1 = s2; s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        // 0..1, both ends included.
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // The upper bound is excluded; equal bounds give min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)((long)minInclusive + Next() % (uint)((long)maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return (int)((long)minInclusive - Next() % (uint)((long)minInclusive - maxExclusive));
            return minInclusive;
        }

        // Uniform over all rotations (Shoemake).
        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = Range(0f, 2f * Mathf.PI), u3 = Range(0f, 2f * Mathf.PI);
                float a = (float)Math.Sqrt(1f - u1), b = (float)Math.Sqrt(u1);
                return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
            }
        }

    }
}
