// Stand-in for the Unity engine: Object (names, ids, "fake null", Destroy, Find, Instantiate as a prefab copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal string m_name = "";
        internal int m_id = ++s_nextId;
        internal bool m_destroyed;

        public string name
        {
            get { Component c = this as Component; return c != null ? c.gameObject.m_name : m_name; }
            set { Component c = this as Component; if (c != null) c.gameObject.m_name = value; else m_name = value; }
        }

        public int GetInstanceID() { return m_id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return (object)o == null || o.m_destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && m_destroyed; }

        public override int GetHashCode() { return m_id; }

        // Destroy happens at the end of the frame; DestroyImmediate now.
        public static void Destroy(Object obj) { if ((object)obj != null) Engine.s_destroyQueue.Add(obj); }

        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        /// <summary>
        /// DontDestroyOnLoad has an empty body in this stub, so it does nothing; in Unity, the
        /// target object is kept alive when a new scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        // Active scene objects only; the array has the requested element type.
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Engine.s_objects)
            {
                if (go.m_destroyed || go.m_asset || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        internal static void ResetStatics() { s_fields.Clear(); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, false, Vector3.zero, Quaternion.identity); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, true, position, rotation); }

        // A copy of the original's whole GameObject hierarchy, as a prefab instantiation: serialized fields copied,
        // references into the copied hierarchy pointing at the copies. Awake/OnEnable run when the copy is active.
        static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original is GameObject ? (GameObject)original : original is Component ? ((Component)original).gameObject : null;
            if (srcRoot == null)
            {
                // An object that is neither a GameObject nor a component is copied member by
                // member here, so the copy shares any arrays, lists or class instances that the
                // original references. Unity instead copies the object's serialized data into a
                // new instance.
                Object copy = (Object)original.MemberwiseClone();
                copy.ResetIdentity(original.m_name + "(Clone)");
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<Component>();
            GameObject root = CloneObject(srcRoot, null, map, pairs);
            root.m_name = srcRoot.m_name + "(Clone)";
            root.m_transform.m_pos = placed ? position : srcRoot.m_transform.position;
            root.m_transform.m_rot = placed ? rotation : srcRoot.m_transform.rotation;
            for (int i = 0; i < pairs.Count; i += 2) CopyFields(pairs[i], pairs[i + 1], map);
            Engine.s_version++;
            if (root.activeInHierarchy) Engine.Activate(root);
            return map[original];
        }

        void ResetIdentity(string newName)
        {
            m_id = ++s_nextId;
            m_name = newName;
            m_destroyed = false;
        }

        static GameObject CloneObject(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> pairs)
        {
            var go = new GameObject(src.m_name);
            go.m_layer = src.m_layer;
            go.m_tag = src.m_tag;
            go.m_activeSelf = src.m_activeSelf;
            map[src] = go;
            Transform t = go.m_transform, st = src.m_transform;
            t.m_pos = st.m_pos; t.m_rot = st.m_rot; t.m_scale = st.m_scale;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            map[st] = t;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component copy = go.AddComponentRaw(c.GetType());
                map[c] = copy;
                pairs.Add(c); pairs.Add(copy);
            }
            foreach (Transform child in st.m_children.ToArray()) CloneObject(child.gameObject, t, map, pairs);
            return go;
        }

        internal static void Serialize(Component c)
        {
            foreach (FieldInfo f in SerializedFields(c.GetType()))
                f.SetValue(c, CopyValue(f.FieldType, f.GetValue(c), s_noMap, 0));
        }

        static readonly Dictionary<Object, Object> s_noMap = new Dictionary<Object, Object>();

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            Behaviour b = src as Behaviour;
            if (b != null) ((Behaviour)dst).m_enabled = b.m_enabled;
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.FieldType, f.GetValue(src), map, 0));
        }

        // Unity's serialization rules: public or [SerializeField] fields, not static/const/readonly/[NonSerialized],
        // of a serializable type; declared in the type or its base classes.
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] fields;
            if (s_fields.TryGetValue(type, out fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && IsSerializable(f.FieldType))
                        list.Add(f);
            fields = list.ToArray();
            s_fields[type] = fields;
            return fields;
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || IsList(t))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                return (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !IsList(e) && IsSerializable(e);
            }
            if (t.Assembly == typeof(Object).Assembly) return t.IsValueType || t == typeof(AnimationCurve);
            return IsCustomSerializable(t);
        }

        static bool IsCustomSerializable(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !t.IsInterface
                && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly
                && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        static object CopyValue(Type type, object value, Dictionary<Object, Object> map, int depth)
        {
            if (type == typeof(string)) return value ?? "";
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object mapped;
                return value != null && map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            if (type.IsPrimitive || type.IsEnum || !type.IsArray && type.Assembly == typeof(Object).Assembly) return value;
            if (type.IsArray)
            {
                Type e = type.GetElementType();
                Array src = (Array)value;
                Array dst = Array.CreateInstance(e, src == null ? 0 : src.Length);
                for (int i = 0; i < dst.Length; i++) dst.SetValue(CopyValue(e, src.GetValue(i), map, depth), i);
                return dst;
            }
            if (IsList(type))
            {
                Type e = type.GetGenericArguments()[0];
                IList dst = (IList)Activator.CreateInstance(type);
                if (value != null) foreach (object item in (IList)value) dst.Add(CopyValue(e, item, map, depth));
                return dst;
            }
            // A plain [Serializable] class or struct: copied by value (a null class becomes a default instance, as in Unity).
            if (depth > 7) return type.IsValueType ? Activator.CreateInstance(type) : null;
            object copy = NewInstance(type);
            if (value == null) return copy;
            foreach (FieldInfo f in SerializedFields(type)) f.SetValue(copy, CopyValue(f.FieldType, f.GetValue(value), map, depth + 1));
            return copy;
        }

        static object NewInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
