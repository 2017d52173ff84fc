// Stand-in for UnityEngine.Random (Unity engine): the engine's random numbers, backed by System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly object Gate = new object();
        private static System.Random generator = new System.Random();

        // A float in [0, 1], both ends included.
        public static float value
        {
            get
            {
                lock (Gate)
                {
                    return generator.Next(0, 0x1000001) / (float)0x1000000;
                }
            }
        }

        // A float in [minInclusive, maxInclusive].
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // An int in [minInclusive, maxExclusive); min when the range is empty; (max, min] when the bounds are reversed.
        public static int Range(int minInclusive, int maxExclusive)
        {
            lock (Gate)
            {
                if (minInclusive < maxExclusive)
                {
                    return generator.Next(minInclusive, maxExclusive);
                }
                if (minInclusive == maxExclusive)
                {
                    return minInclusive;
                }
                return generator.Next(maxExclusive + 1, minInclusive + 1);
            }
        }
    }
}
