// Stand-in for the Unity engine: src/ imports these namespaces but uses none of their types.
namespace UnityEngine.UI { internal static class Placeholder { } }
namespace UnityEngine.SceneManagement { internal static class Placeholder { } }
