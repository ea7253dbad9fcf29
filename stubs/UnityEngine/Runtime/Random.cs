// Stand-in for the Unity engine (Random): a seeded generator; the same seed gives the same numbers.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random(0);

        internal static void InitState(int seed) => generator = new System.Random(seed);

        /// <summary>A number from min up to max, both included.</summary>
        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);

        /// <summary>A whole number from min up to max, max excluded (min when max is not above it).</summary>
        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);

        public static float RandomRange(float min, float max) => Range(min, max);

        public static float value => (float)generator.NextDouble();
    }
}
