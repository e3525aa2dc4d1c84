// Stand-in for Unity's engine (not Unity's code): global random source backed by System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private const int Steps = 1 << 24;
        private static System.Random rng = new System.Random();

        /// <summary>Restarts the sequence so that the same seed gives the same numbers.</summary>
        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        /// <summary>Uniform in 0..1, both ends included.</summary>
        public static float value => rng.Next(Steps + 1) / (float)Steps;

        /// <summary>Uniform between min and max, both included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        /// <summary>Uniform in min..max-1; returns min when max is not above min.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive <= minInclusive ? minInclusive : minInclusive + (int)(rng.NextInt64((long)maxExclusive - minInclusive));
        }

        /// <summary>Uniform point inside the circle of radius 1.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 p = new Vector2(value * 2f - 1f, value * 2f - 1f);
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }
    }
}
