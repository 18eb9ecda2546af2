// Stand-in for the Unity engine: Matrix4x4 (affine transforms only; the last row is 0 0 0 1), written from the calls in src/.
namespace UnityEngine
{
    public struct Matrix4x4
    {
        internal float m00, m01, m02, m03;
        internal float m10, m11, m12, m13;
        internal float m20, m21, m22, m23;

        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }

        internal static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 c0 = q * new Vector3(s.x, 0f, 0f), c1 = q * new Vector3(0f, s.y, 0f), c2 = q * new Vector3(0f, 0f, s.z);
            Matrix4x4 m;
            m.m00 = c0.x; m.m01 = c1.x; m.m02 = c2.x; m.m03 = pos.x;
            m.m10 = c0.y; m.m11 = c1.y; m.m12 = c2.y; m.m13 = pos.y;
            m.m20 = c0.z; m.m21 = c1.z; m.m22 = c2.z; m.m23 = pos.z;
            return m;
        }

        internal static Matrix4x4 Multiply(Matrix4x4 a, Matrix4x4 b)
        {
            Matrix4x4 m;
            m.m00 = a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20;
            m.m01 = a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21;
            m.m02 = a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22;
            m.m03 = a.m00 * b.m03 + a.m01 * b.m13 + a.m02 * b.m23 + a.m03;
            m.m10 = a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20;
            m.m11 = a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21;
            m.m12 = a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22;
            m.m13 = a.m10 * b.m03 + a.m11 * b.m13 + a.m12 * b.m23 + a.m13;
            m.m20 = a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20;
            m.m21 = a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21;
            m.m22 = a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22;
            m.m23 = a.m20 * b.m03 + a.m21 * b.m13 + a.m22 * b.m23 + a.m23;
            return m;
        }

        internal Matrix4x4 inverse
        {
            get
            {
                float c00 = m11 * m22 - m12 * m21, c01 = m02 * m21 - m01 * m22, c02 = m01 * m12 - m02 * m11;
                float c10 = m12 * m20 - m10 * m22, c11 = m00 * m22 - m02 * m20, c12 = m02 * m10 - m00 * m12;
                float c20 = m10 * m21 - m11 * m20, c21 = m01 * m20 - m00 * m21, c22 = m00 * m11 - m01 * m10;
                float det = m00 * c00 + m01 * c10 + m02 * c20;
                if (det == 0f) return default(Matrix4x4);
                float inv = 1f / det;
                Matrix4x4 m;
                m.m00 = c00 * inv; m.m01 = c01 * inv; m.m02 = c02 * inv;
                m.m10 = c10 * inv; m.m11 = c11 * inv; m.m12 = c12 * inv;
                m.m20 = c20 * inv; m.m21 = c21 * inv; m.m22 = c22 * inv;
                m.m03 = -(m.m00 * m03 + m.m01 * m13 + m.m02 * m23);
                m.m13 = -(m.m10 * m03 + m.m11 * m13 + m.m12 * m23);
                m.m23 = -(m.m20 * m03 + m.m21 * m13 + m.m22 * m23);
                return m;
            }
        }
    }
}
