// Stand-in for the Unity engine: meshes, renderers, materials, lights and particles. Inert except the bounds.
using System;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];
        internal Bounds bounds;

        // Like Unity, the arrays are copied in and out; setting the vertices recomputes the bounds.
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public int[] triangles { get { return (int[])tris.Clone(); } set { tris = (int[])value.Clone(); } }
        /// <summary>
        /// This is null until set in this stub, where Unity returns an empty array for a mesh
        /// without vertex colors.
        /// </summary>
        public Color[] colors { get; set; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// The copy leaves colors null, while Unity's own mesh copy keeps the source's vertex
        /// colors.
        /// </summary>
        internal Mesh Copy() { return new Mesh { name = name, verts = verts, tris = tris, bounds = bounds }; }
    }

    public class MeshFilter : Component
    {
        [SerializeField] internal Mesh sharedMesh;
        bool owned;

        // Like Unity, reading `mesh` gives this filter its own copy of a shared mesh.
        public Mesh mesh
        {
            get { if (sharedMesh != null && !owned) { sharedMesh = sharedMesh.Copy(); owned = true; } return sharedMesh; }
            set { sharedMesh = value; owned = false; }
        }
    }

    public class Renderer : Component
    {
        bool owned;
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public Material[] sharedMaterials { get; set; } = new Material[0];

        // Like Unity, reading `materials` or `material` gives this renderer its own copies of the shared materials.
        public Material[] materials
        {
            get { if (!owned) { sharedMaterials = Array.ConvertAll(sharedMaterials, m => m ? Instantiate(m) : m); owned = true; } return sharedMaterials; }
            set { sharedMaterials = value; }
        }
        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }

        // World AABB of the MeshFilter's mesh bounds on this object; without a mesh, an empty box at the position.
        public Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                if (f == null || f.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                return Collider.WorldBounds(transform, f.sharedMesh.bounds.center, f.sharedMesh.bounds.size);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object { }

    public class Material : Object
    {
        Shader sh;
        public Color color { get; set; }
        public Shader shader { get { return sh ?? (sh = new Shader { name = "Standard" }); } set { sh = value; } }
        /// <summary>
        /// Only "_Color" is kept, as color, and any other name is dropped, whereas Unity stores a
        /// colour under any property name.
        /// </summary>
        public void SetColor(string name, Color value) { if (name == "_Color") color = value; }
        /// <summary>
        /// Empty body: the value is dropped, whereas Unity stores it on the material.
        /// </summary>
        public void SetFloat(string name, float value) { }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture { }

    public enum LightType { Point = 2 }

    public class Light : Behaviour
    {
        [field: SerializeField] public Color color { get; set; }
        [field: SerializeField] public float intensity { get; set; } = 1f;
        [field: SerializeField] public float range { get; set; } = 10f;
        [field: SerializeField] public LightType type { get; set; }
    }

    public class LensFlare : Behaviour { }

    public class ParticleSystem : Component
    {
        internal float startSize = 1f;
        public bool isPlaying { get; private set; }
        public bool isStopped { get { return !isPlaying; } }
        public MainModule main { get { return new MainModule(this); } }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// Empty body: no particles are made, whereas Unity emits that many at once.
        /// </summary>
        public void Emit(int count) { }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve startSize { set { system.startSize = value.constant; } }
        }

        public struct MinMaxCurve
        {
            internal float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
        }
    }
}
