// Stand-in for the Unity engine: camera, screen and legacy GUI text, inert.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 here; Unity gives the real size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public class GUIText : Behaviour
    {
        Material mat;
        [field: SerializeField] public int fontSize { get; set; }
        public Material material { get { return mat ?? (mat = new Material()); } }
    }

    public class Font : Object { }

    public enum FontStyle { }
}
