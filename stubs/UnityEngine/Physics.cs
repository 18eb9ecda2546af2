// Stand-in for the Unity engine: physics queries. Not simulated yet: queries find nothing and Step does nothing.
namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return new RaycastHit[0]; }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance) { return new RaycastHit[0]; }

        // Host hooks, called by the engine loop: one fixed step, and a new world.
        internal static void Step(float dt) { }
        internal static void Reset() { gravity = new Vector3(0f, -9.81f, 0f); }
    }
}
