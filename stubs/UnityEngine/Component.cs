// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (lookup, enabled, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_go;

        public GameObject gameObject { get { return m_go; } }
        public Transform transform { get { return m_go.m_transform; } }
        /// <summary>
        /// Any string is stored here; Unity throws when setting a tag that is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get { return m_go.m_tag; } set { m_go.m_tag = value; } }
        public bool CompareTag(string tag) { return m_go.m_tag == tag; }

        public Component GetComponent(Type type) { return m_go.GetComponent(type); }
        public T GetComponent<T>() { return m_go.GetComponent<T>(); }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_go.m_components)
                if (c is T) list.Add((T)(object)c);
            return list.ToArray();
        }

        // Self first, then the children depth-first; inactive objects left out.
        public T GetComponentInChildren<T>()
        {
            List<T> all = InChildren<T>(m_go, true);
            return all.Count > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return InChildren<T>(m_go, false).ToArray(); }

        internal static List<T> InChildren<T>(GameObject go, bool firstOnly)
        {
            var list = new List<T>();
            if (go.activeInHierarchy) Collect(go, list, firstOnly);
            return list;
        }

        static void Collect<T>(GameObject go, List<T> list, bool firstOnly)
        {
            if (!go.m_activeSelf) return;
            foreach (Component c in go.m_components)
                if (c is T) { list.Add((T)(object)c); if (firstOnly) return; }
            foreach (Transform child in go.m_transform.m_children)
            {
                Collect(child.m_go, list, firstOnly);
                if (firstOnly && list.Count > 0) return;
            }
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        // On an active object, enabling sends OnEnable and disabling OnDisable (scripts only).
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && mb.m_awoken && !m_destroyed && !m_go.m_asset && m_go.activeInHierarchy)
                {
                    if (value) Engine.SendOnEnable(mb); else Engine.SendOnDisable(mb);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal Engine.Messages m_messages;
        internal bool m_awoken, m_enabledSent, m_started;

        // Runs the routine at once up to its first yield; it stops when the object is destroyed or deactivated.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!m_go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Engine.s_coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this);
        }
    }
}
