// Stand-in for the Unity engine: Time (game time advanced by Engine.Frame; inside FixedUpdate the fixed step's time).
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_fixedTime, s_levelLoadTime;
        internal static float s_deltaTime;
        internal static bool s_inFixed;
        internal static int s_frameCount;
        static float s_fixedDeltaTime = 0.02f;

        internal static double Now { get { return s_inFixed ? s_fixedTime : s_time; } }

        public static float time { get { return (float)Now; } }
        public static float deltaTime { get { return s_inFixed ? s_fixedDeltaTime : s_deltaTime; } }
        public static float fixedDeltaTime { get { return s_fixedDeltaTime; } set { s_fixedDeltaTime = value; } }
        /// <summary>
        /// Always 1 and read-only in this stub, unlike Unity, where timeScale can be set and scales
        /// time and deltaTime.
        /// </summary>
        public static float timeScale { get { return 1f; } }
        public static float timeSinceLevelLoad { get { return (float)(Now - s_levelLoadTime); } }

        internal static void Reset()
        {
            s_time = s_fixedTime = s_levelLoadTime = 0;
            s_deltaTime = 0f;
            s_inFixed = false;
            s_frameCount = 0;
            s_fixedDeltaTime = 0.02f;
        }
    }
}
