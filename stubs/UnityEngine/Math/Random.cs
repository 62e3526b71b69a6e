// Stand-in for UnityEngine.Random (Unity engine): seeded pseudo-random numbers.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Random = new System.Random();

        /// <summary>
        /// Seeds System.Random, so a given seed gives a different sequence from Unity's own
        /// generator.
        /// </summary>
        public static void InitState(int seed) => s_Random = new System.Random(seed);

        public static float value => (float)s_Random.NextDouble();

        // Float range is inclusive of both ends; int range excludes max, as in Unity.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)s_Random.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);

        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = s_Random.NextDouble() * Math.PI * 2, r = Math.Sqrt(s_Random.NextDouble());
                return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                var v = new Vector3(Gauss(), Gauss(), Gauss());
                return v.sqrMagnitude < 1e-12f ? Vector3.up : v.normalized;
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(s_Random.NextDouble(), 1.0 / 3.0);

        public static Quaternion rotation => Quaternion.Normalize(new Quaternion(Gauss(), Gauss(), Gauss(), Gauss()));

        /// <summary>
        /// Draws red, green and blue at random, unlike Unity, which draws hue, saturation and value
        /// and converts them to RGB.
        /// </summary>
        public static Color ColorHSV() => new Color(value, value, value, 1f);

        private static float Gauss()
        {
            double u1 = 1.0 - s_Random.NextDouble(), u2 = s_Random.NextDouble();
            return (float)(Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2));
        }
    }
}
