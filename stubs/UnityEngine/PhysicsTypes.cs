// Stand-in for the Unity engine: physics value types and enums. The physics step fills the hit and contact data.
namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's four modes; Unity's ForceMode also has Impulse and VelocityChange, which
    /// are not defined here.
    /// </summary>
    public enum ForceMode { Force = 0, Acceleration = 5 }

    /// <summary>
    /// Fewer members than Unity's enum, which also has FreezePositionY, per-axis rotation freezes,
    /// FreezePosition and FreezeAll.
    /// </summary>
    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionZ = 8, FreezeRotation = 112 }

    public enum RigidbodyInterpolation { Interpolate = 1 }

    public struct WheelHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float force { get; set; }
    }

    public struct WheelFrictionCurve
    {
        public float extremumSlip { get; set; }
        public float extremumValue { get; set; }
        public float asymptoteSlip { get; set; }
        public float asymptoteValue { get; set; }
        public float stiffness { get; set; }
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        // As in Unity: the transform of the rigidbody the collider is attached to, else the collider's.
        public Transform transform
        {
            get
            {
                if (collider == null) return null;
                Rigidbody body = collider.attachedRigidbody;
                return body != null ? body.transform : collider.transform;
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public class Collision
    {
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
        public Vector3 relativeVelocity { get; internal set; }
    }
}
