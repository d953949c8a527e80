// Stand-in for the Unity engine's Random (UnityEngine), written for this game's scripts.
// Deterministic: a System.Random that the seed resets.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static int s_Seed;
        static System.Random s_Rng = new System.Random(0);

        public static int seed
        {
            get => s_Seed;
            set { s_Seed = value; s_Rng = new System.Random(value); }
        }

        // [0, 1], both ends included as in Unity.
        public static float value => (float)(s_Rng.Next(0, 16777217) / 16777216.0);

        public static float Range(float min, float max) => min + (max - min) * value;

        // max excluded; min when the range is empty.
        public static int Range(int min, int max) => max <= min ? min : s_Rng.Next(min, max);

        // Uniformly distributed rotation.
        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
                float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
    }
}
