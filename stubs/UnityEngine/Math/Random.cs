// Stand-in for Unity's Random (engine math), written for the headless build.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static int s_Seed = Environment.TickCount;
        static System.Random s_Rng = new System.Random(s_Seed);

        public static int seed
        {
            set { s_Seed = value; s_Rng = new System.Random(value); }
        }

        public static float value
        {
            // Next() is in [0, int.MaxValue - 1], so this covers [0, 1] inclusive.
            get { return (float)(s_Rng.Next() / (double)(int.MaxValue - 1)); }
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return s_Rng.Next(minInclusive, maxExclusive);
        }
    }
}
