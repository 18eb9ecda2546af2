// Stand-in for the Unity engine: colliders and their world bounds. Contacts and wheel suspension come from the physics step.
using System;

namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
        public float dynamicFriction { get; set; } = 0.6f;
    }

    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public bool isTrigger { get; set; }
        [field: SerializeField] public PhysicMaterial sharedMaterial { get; set; }

        internal ColliderShape m_shape;   // the world shape, kept by PhysicsWorld

        public Collider() { PhysicsWorld.Add(this); }

        // The Rigidbody on this object or the nearest parent.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        // The collider's box in its own space (before scale); the world bounds enclose it posed by the transform.
        internal virtual Vector3 localCenter { get { return Vector3.zero; } }
        internal virtual Vector3 localSize { get { return Vector3.zero; } }
        public Bounds bounds { get { return WorldBounds(transform, localCenter, localSize); } }

        // AABB of the 8 corners of a local box, scaled by lossyScale, rotated and moved by the transform.
        internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 s = t.lossyScale, p = t.position;
            Quaternion r = t.rotation;
            Vector3 min = p, max = p;
            for (int i = 0; i < 8; i++)
            {
                Vector3 c = new Vector3((center.x + ((i & 1) == 0 ? -0.5f : 0.5f) * size.x) * s.x,
                    (center.y + ((i & 2) == 0 ? -0.5f : 0.5f) * size.y) * s.y,
                    (center.z + ((i & 4) == 0 ? -0.5f : 0.5f) * size.z) * s.z);
                Vector3 w = p + r * c;
                if (i == 0) { min = w; max = w; }
                min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
                max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 localCenter { get { return center; } }
        internal override Vector3 localSize { get { return size; } }
    }

    public class CapsuleCollider : Collider { }

    public class MeshCollider : Collider
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
        internal override Vector3 localCenter { get { return sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero; } }
        internal override Vector3 localSize { get { return sharedMesh != null ? sharedMesh.bounds.size : Vector3.zero; } }
    }

    public class WheelCollider : Collider
    {
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float suspensionDistance { get; set; } = 0.3f;
        [field: SerializeField] public JointSpring suspensionSpring { get; set; } = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
        [field: SerializeField] public WheelFrictionCurve forwardFriction { get; set; }
        [field: SerializeField] public WheelFrictionCurve sidewaysFriction { get; set; }
        public float motorTorque { get; set; }

        // Set by the physics step: the ground contact of the last step.
        internal bool grounded;
        internal WheelHit hit;
        internal float m_lastCompression = float.NaN;

        public bool isGrounded { get { return grounded; } }
        public bool GetGroundHit(out WheelHit hit) { hit = this.hit; return grounded; }

        // The wheel's disc (in its local YZ plane) over the suspension travel below the collider's position.
        internal override Vector3 localCenter { get { return new Vector3(0f, -suspensionDistance * 0.5f, 0f); } }
        internal override Vector3 localSize { get { return new Vector3(0f, 2f * radius + suspensionDistance, 2f * radius); } }
    }
}
