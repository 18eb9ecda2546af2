// Stand-in for the Unity engine: Rigidbody. Accumulates forces; the physics step (PhysicsWorld) integrates them.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [field: SerializeField] public float mass { get; set; } = 1f;
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public bool isKinematic { get; set; }
        [field: SerializeField] public RigidbodyConstraints constraints { get; set; }
        [field: SerializeField] public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public Quaternion rotation { get { return transform.rotation; } }

        // Until set, the centre of mass and the inertia tensor come from the attached colliders, as Unity computes them.
        [SerializeField] Vector3 m_centerOfMass, m_inertiaTensor;
        [SerializeField] bool m_centerOfMassSet, m_inertiaTensorSet;
        int m_massVersion = -1;
        Vector3 m_defaultCenterOfMass, m_defaultInertiaTensor;

        public Vector3 centerOfMass
        {
            get { if (m_centerOfMassSet) return m_centerOfMass; Defaults(); return m_defaultCenterOfMass; }
            set { m_centerOfMass = value; m_centerOfMassSet = true; }
        }

        public Vector3 inertiaTensor
        {
            get { if (m_inertiaTensorSet) return m_inertiaTensor; Defaults(); return m_defaultInertiaTensor; }
            set { m_inertiaTensor = value; m_inertiaTensorSet = true; }
        }

        void Defaults()
        {
            if (m_massVersion == Engine.s_version) return;
            m_massVersion = Engine.s_version;
            PhysicsWorld.DefaultMassProperties(this, out m_defaultCenterOfMass, out m_defaultInertiaTensor);
        }

        public Rigidbody() { PhysicsWorld.Add(this); }

        // Accumulated since the last step: force and torque (Force mode), acceleration and angular acceleration (Acceleration mode).
        internal Vector3 force, torque, acceleration, angularAcceleration;
        internal int m_wheels;   // enabled WheelColliders on this body, counted by the step

        internal void ClearForces() { force = torque = acceleration = angularAcceleration = Vector3.zero; }

        // The centre of mass is in the body's unscaled local frame.
        internal Vector3 worldCenterOfMass { get { Transform t = transform; return t.position + t.rotation * centerOfMass; } }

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

        // Turns the body about its transform's origin now (Unity applies it at the next step; the step follows this call).
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
    }
}
