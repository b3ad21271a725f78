// Stand-in for Unity's Random (UnityEngine): the engine's seedable random source, here over System.Random.
namespace UnityEngine
{
    public static class Random
    {
        static int s_Seed = System.Environment.TickCount;
        static System.Random s_Random = new System.Random(s_Seed);

        public static void InitState(int seed)
        {
            s_Seed = seed;
            s_Random = new System.Random(seed);
        }

        // Unity's obsolete seed property: setting it re-seeds; reading gives the last seed set.
        public static int seed
        {
            get => s_Seed;
            set => InitState(value);
        }

        // In [0, 1].
        public static float value => (float)s_Random.NextDouble();

        // Inclusive of both ends.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // The maximum is excluded; with max < min the result lies in (max, min], as in Unity.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + (long)(s_Random.NextDouble() * ((long)maxExclusive - minInclusive)));
            if (minInclusive > maxExclusive) return (int)(minInclusive - (long)(s_Random.NextDouble() * ((long)minInclusive - maxExclusive)));
            return minInclusive;
        }
    }
}
