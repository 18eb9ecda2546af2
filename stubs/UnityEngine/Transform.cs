// Stand-in for the Unity engine: Transform (local pose; world pose computed along the parent chain).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only Self is defined here, unlike Unity, which also has Space.World with value 0; Translate
    /// below treats any other value as world space.
    /// </summary>
    public enum Space { Self = 1 }

    public class Transform : Component
    {
        internal Vector3 m_pos;
        internal Quaternion m_rot = Quaternion.identity;
        internal Vector3 m_scale = Vector3.one;
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get { return m_pos; } set { m_pos = value; } }
        public Quaternion localRotation { get { return m_rot; } set { m_rot = value; } }
        public Vector3 localScale { get { return m_scale; } set { m_scale = value; } }
        public Vector3 localEulerAngles { get { return m_rot.eulerAngles; } set { m_rot = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_parent == null ? m_pos : m_parent.TransformPoint(m_pos); }
            set { m_pos = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get
            {
                Quaternion q = m_rot;
                for (Transform t = m_parent; t != null; t = t.m_parent) q = t.m_rot * q;
                return q;
            }
            set { m_rot = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = m_scale;
                for (Transform t = m_parent; t != null; t = t.m_parent) s = Vector3.Scale(t.m_scale, s);
                return s;
            }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null) t = t.m_parent;
                return t;
            }
        }

        public int childCount { get { return m_children.Count; } }
        public Transform GetChild(int index) { return m_children[index]; }

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }

        public void SetParent(Transform p) { SetParent(p, true); }

        // Keeps the world pose unless worldPositionStays is false; (de)activation follows the new parent.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_parent)) return;
            for (Transform t = p; t != null; t = t.m_parent)
                if (ReferenceEquals(t, this)) { Debug.LogError("SetParent: a transform cannot be parented to its own child."); return; }
            bool was = m_go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                m_scale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (p != null && p.m_go.m_asset && !m_go.m_asset) Engine.MarkAsset(m_go);
            Engine.s_version++;
            bool now = m_go.activeInHierarchy;
            if (was && !now) Engine.Deactivate(m_go);
            else if (!was && now) Engine.Activate(m_go);
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Vector3 TransformPoint(Vector3 position)
        {
            for (Transform t = this; t != null; t = t.m_parent) position = t.m_rot * Vector3.Scale(t.m_scale, position) + t.m_pos;
            return position;
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            if (m_parent != null) position = m_parent.InverseTransformPoint(position);
            Vector3 v = Quaternion.Inverse(m_rot) * (position - m_pos);
            return new Vector3(Div(v.x, m_scale.x), Div(v.y, m_scale.y), Div(v.z, m_scale.z));
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

        /// <summary>
        /// Internal in this stub, unlike Unity, where localToWorldMatrix is a public property.
        /// </summary>
        internal Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(m_pos, m_rot, m_scale);
                for (Transform t = m_parent; t != null; t = t.m_parent) m = Matrix4x4.Multiply(Matrix4x4.TRS(t.m_pos, t.m_rot, t.m_scale), m);
                return m;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public void LookAt(Transform target) { LookAt(target, Vector3.up); }

        public void LookAt(Transform target, Vector3 worldUp)
        {
            Vector3 dir = target.position - position;
            if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }

        // A direct child by name, or a path "a/b" down the children (inactive ones included).
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.m_children)
                    if (c.m_go.m_name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }
}
