// Stand-in for the Unity engine: Random (a fixed-seed generator), written from the calls in src/.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random(12345);

        // A new world starts the same sequence again, whatever the worlds before it drew.
        internal static void Reset() { generator = new System.Random(12345); }

        // 0..1, both ends included.
        static float Unit() { return generator.Next(0x1000001) / (float)0x1000000; }

        public static float Range(float min, float max) { return min + (max - min) * Unit(); }

        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + (long)(generator.NextDouble() * ((long)max - min)));
            if (min > max) return (int)(min - (long)(generator.NextDouble() * ((long)min - max)));
            return min;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * Mathf.PI);
                float r = Mathf.Sqrt(Mathf.Max(0f, 1f - z * z));
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }
    }
}
