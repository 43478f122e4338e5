// Stand-in for the Unity engine: Random (global pseudo-random source).
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        public static float value => rng.Next(0x1000001) / (float)0x1000000;
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
    }
}
