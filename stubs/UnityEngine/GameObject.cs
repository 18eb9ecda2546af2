// Stand-in for the Unity engine: GameObject (components, active state, layer, tag, Find, primitives).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Cube = 3 }

    public sealed class GameObject : Object
    {
        internal readonly Transform m_transform;
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_asset;          // a prefab registered with Resources.Add: out of the scene
        internal int m_layer;
        internal string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            m_name = name;
            m_transform = (Transform)AddComponentRaw(typeof(Transform));
            Engine.s_objects.Add(this);
            Engine.s_version++;
        }

        public Transform transform { get { return m_transform; } }
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and reports an error
        /// otherwise.
        /// </summary>
        public int layer { get { return m_layer; } set { m_layer = value; } }
        /// <summary>
        /// Any string is stored here; Unity throws when setting a tag that is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get { return m_tag; } set { m_tag = value; } }
        public bool CompareTag(string tag) { return m_tag == tag; }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_go.m_activeSelf) return false;
                return true;
            }
        }

        // Activation runs Awake on never-awoken components and OnEnable; deactivation OnDisable and stops coroutines.
        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            Engine.s_version++;
            bool now = activeInHierarchy;
            if (was && !now) Engine.Deactivate(this);
            else if (!was && now) Engine.Activate(this);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T) return (T)(object)c;
            return default(T);
        }

        /// <summary>
        /// Internal here, while Unity's GameObject.GetComponent(Type) is public.
        /// </summary>
        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return Component.InChildren<T>(this, false).ToArray(); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // Adds the components it requires first ([RequireComponent]); outside Engine.Load an active object's new
        // component gets Awake and OnEnable at once.
        public Component AddComponent(Type componentType)
        {
            foreach (CustomAttributeData a in componentType.GetCustomAttributesData())
                if (a.AttributeType == typeof(RequireComponent))
                    foreach (CustomAttributeTypedArgument arg in a.ConstructorArguments)
                    {
                        Type required = arg.Value as Type;
                        if (required != null && GetComponent(required) == null) AddComponent(required);
                    }
            Component c = AddComponentRaw(componentType);
            Engine.s_version++;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !Engine.s_loading && !m_asset && activeInHierarchy) Engine.DoAwake(mb);
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("AddComponent: " + type + " is not a component type.");
            if (type == typeof(Transform) && m_transform != null) return m_transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_go = this;
            m_components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) Engine.Register(mb);
            return c;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }

        // The first active object with this name (or a "a/b" path from a root object).
        public static GameObject Find(string name)
        {
            // The leading slash is trimmed away, so "/a" matches an object named a at any depth
            // here; in Unity a leading slash restricts the search to root objects.
            string first = name.TrimStart('/'), rest = null;
            int slash = first.IndexOf('/');
            if (slash >= 0) { rest = first.Substring(slash + 1); first = first.Substring(0, slash); }
            foreach (GameObject go in Engine.s_objects)
            {
                if (go.m_destroyed || go.m_asset || go.m_name != first || (rest != null && go.m_transform.m_parent != null)) continue;
                GameObject found = go;
                if (rest != null) { Transform t = go.m_transform.Find(rest); found = t != null ? t.m_go : null; }
                if (found != null && found.activeInHierarchy) return found;
            }
            return null;
        }
    }
}
