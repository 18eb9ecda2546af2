// Stand-in for the Unity engine: physics queries and the step (simulated in PhysicsWorld).
namespace UnityEngine
{
    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);   // every layer but Ignore Raycast

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // Triggers are hit, as with Unity's default settings; a ray starting inside a collider does not hit it.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return PhysicsWorld.Raycast(origin, direction, maxDistance, layerMask, null, true, out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return PhysicsWorld.CastAll(origin, direction, maxDistance, layerMask, 0f);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
        {
            Vector3 d = end - start;
            return PhysicsWorld.Raycast(start, d, d.magnitude, DefaultRaycastLayers, null, true, out hitInfo);
        }

        // Colliders the sphere starts in are hit at distance 0 with point zero, as in Unity.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance)
        {
            return PhysicsWorld.CastAll(origin, direction, maxDistance, DefaultRaycastLayers, radius);
        }

        // The layer collision matrix: colliders of two ignored layers neither touch nor trigger.
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            PhysicsWorld.s_ignore[layer1, layer2] = PhysicsWorld.s_ignore[layer2, layer1] = ignore;
        }

        // Host hooks, called by the engine loop: one fixed step, and a new world.
        internal static void Step(float dt) { PhysicsWorld.Step(dt); }
        internal static void Reset() { gravity = new Vector3(0f, -9.81f, 0f); PhysicsWorld.Reset(); }
    }
}
