// Stand-in for the Unity engine: Application (playing while the engine loop runs; a Unity 5 version string).
namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying { get; internal set; }
        public static string unityVersion { get { return "5.6.0f3"; } }
    }
}
