// Stand-in for the Unity engine: Rigidbody. Stores what is set and accumulates forces; the physics step integrates them.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [field: SerializeField] public float mass { get; set; } = 1f;
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public bool isKinematic { get; set; }
        [field: SerializeField] public RigidbodyConstraints constraints { get; set; }
        [field: SerializeField] public RigidbodyInterpolation interpolation { get; set; }
        [field: SerializeField] public Vector3 centerOfMass { get; set; }
        [field: SerializeField] public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public Quaternion rotation { get { return transform.rotation; } }

        // Accumulated since the last step: force and torque (Force mode), acceleration and angular acceleration (Acceleration mode).
        internal Vector3 force, torque, acceleration, angularAcceleration;

        internal Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Acceleration) acceleration += force; else this.force += force;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position)
        {
            this.force += force;
            torque += Vector3.Cross(position - worldCenterOfMass, force);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Acceleration) angularAcceleration += torque; else this.torque += torque;
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
        }

        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
    }
}
