// Stand-in for the Unity engine: the host's entry (not Unity API): a scene load and the engine loop,
// with the message dispatch, activation and destruction that the loop and the objects share.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static float frameTime = 0.02f;   // seconds per frame
        public static int exceptionCount;        // exceptions thrown by script messages and coroutines (logged, the loop goes on)

        internal static readonly List<GameObject> s_objects = new List<GameObject>();   // creation order
        internal static readonly List<MonoBehaviour> s_loop = new List<MonoBehaviour>(); // scripts with Start/FixedUpdate/Update/LateUpdate
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<Object> s_destroyQueue = new List<Object>();
        internal static bool s_loading;
        internal static int s_version;   // bumped when objects, components, activity or parents change

        // Objects built inside `build` get no messages until it returns; then Awake and OnEnable, object by object.
        public static void Load(Action build)
        {
            int first = s_objects.Count;
            s_loading = true;
            try { build(); }
            finally { s_loading = false; }
            for (int i = first; i < s_objects.Count; i++)   // stored and read back as a scene is: null arrays, lists and classes become empty ones
                foreach (Component c in s_objects[i].m_components) Object.Serialize(c);
            Application.isPlaying = true;
            Time.s_levelLoadTime = Time.s_time;
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.m_destroyed || go.m_asset || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_awoken && !mb.m_destroyed && go.activeInHierarchy) DoAwake(mb);
                }
            }
        }

        // One frame: Start, fixed steps (FixedUpdate, physics, WaitForFixedUpdate), Update, coroutines, LateUpdate, Destroy queue.
        public static void Frame()
        {
            Application.isPlaying = true;
            ProcessDestroyQueue();
            Input.NextFrame();
            Time.s_frameCount++;
            // Every frame lasts exactly frameTime here, so deltaTime never varies; in Unity it
            // follows the real duration of each frame.
            Time.s_deltaTime = frameTime;
            Time.s_time += frameTime;
            int n = s_loop.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour mb = s_loop[i];
                if (mb.m_enabledSent && !mb.m_started)
                {
                    mb.m_started = true;
                    Call(mb, mb.m_messages.Start);
                }
            }
            double fdt = Time.fixedDeltaTime;
            // Fixed steps catch up to the frame's time with no cap here, while Unity limits the
            // catch-up by Time.maximumDeltaTime. For example, with frameTime 0.05 and a fixed step
            // of 0.02, the first frame runs steps at 0.02 and 0.04, and the second frame runs
            // steps at 0.06, 0.08 and 0.10. The 1e-7 tolerance lets the step at 0.10 run in the
            // same frame despite float drift.
            while (fdt > 0 && Time.s_fixedTime + fdt <= Time.s_time + 1e-7)
            {
                Time.s_fixedTime += fdt;
                Time.s_inFixed = true;
                try
                {
                    RunPass(m => m.FixedUpdate);
                    Physics.Step(Time.fixedDeltaTime);   // the stand-in physics (Physics.cs)
                    RunCoroutines(Coroutine.Wait.FixedUpdate);
                }
                finally { Time.s_inFixed = false; }
            }
            RunPass(m => m.Update);
            RunCoroutines(Coroutine.Wait.NextFrame);
            RunPass(m => m.LateUpdate);
            ProcessDestroyQueue();
        }

        public static void Run(float seconds)
        {
            double end = Time.s_time + seconds;
            while (Time.s_time < end - 1e-6) Frame();
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            double end = Time.s_time + maxSeconds;
            while (true)
            {
                if (done()) return true;
                if (Time.s_time >= end - 1e-6) return false;
                Frame();
            }
        }

        // A new empty world: objects dropped without messages; time, input, resources, coroutines and counters cleared.
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray())   // the scene unloads: OnDisable and OnDestroy, as Unity sends them
                if (go.m_transform.m_parent == null) DestroyNow(go);
            foreach (GameObject go in s_objects)
            {
                go.m_destroyed = true;
                foreach (Component c in go.m_components) c.m_destroyed = true;
            }
            s_objects.Clear();
            s_loop.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            s_loading = false;
            s_version++;
            frameTime = 0.02f;
            exceptionCount = 0;
            Application.isPlaying = false;
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            Random.Reset();
            Object.ResetStatics();
            s_messages.Clear();
            Physics.Reset();                     // the stand-in physics (Physics.cs)
        }

        // Calls `message` on every enabled script of go that defines it, with the argument when it takes one.
        internal static void SendMessage(GameObject go, string message, object arg)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || !mb.m_enabledSent || mb.m_destroyed) continue;
                MethodInfo m = mb.m_messages.Find(message, 1);
                // A message that no enabled script defines is skipped silently here; Unity's
                // SendMessage, by default, logs an error when no receiver is found.
                if (m != null) Call(mb, m, m.GetParameters().Length == 1 ? new object[] { arg } : null);
            }
        }

        // ---- messages

        internal sealed class Messages
        {
            readonly Type m_type;
            readonly Dictionary<string, MethodInfo> m_others = new Dictionary<string, MethodInfo>();
            public readonly MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
            public readonly bool inLoop;

            public Messages(Type type)
            {
                m_type = type;
                Awake = Find("Awake", 0); OnEnable = Find("OnEnable", 0); Start = Find("Start", 0);
                FixedUpdate = Find("FixedUpdate", 0); Update = Find("Update", 0); LateUpdate = Find("LateUpdate", 0);
                OnDisable = Find("OnDisable", 0); OnDestroy = Find("OnDestroy", 0);
                inLoop = Start != null || FixedUpdate != null || Update != null || LateUpdate != null;
            }

            // The most derived method of that name (any access) taking at most maxParams parameters.
            public MethodInfo Find(string name, int maxParams)
            {
                MethodInfo found;
                string key = name + maxParams;
                if (m_others.TryGetValue(key, out found)) return found;
                for (Type t = m_type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= maxParams) { found = m; break; }
                m_others[key] = found;
                return found;
            }
        }

        static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();

        internal static void Register(MonoBehaviour mb)
        {
            Type t = mb.GetType();
            Messages m;
            if (!s_messages.TryGetValue(t, out m)) s_messages[t] = m = new Messages(t);
            mb.m_messages = m;
            if (m.inLoop) s_loop.Add(mb);
        }

        static void Call(MonoBehaviour mb, MethodInfo m, object[] args = null)
        {
            if (m == null) return;
            try { m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception ex) { LogException(ex); }
        }

        internal static void LogException(Exception ex)
        {
            exceptionCount++;
            Console.Error.WriteLine(ex.ToString());
        }

        static void RunPass(Func<Messages, MethodInfo> message)
        {
            int n = s_loop.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour mb = s_loop[i];
                if (!mb.m_enabledSent || !mb.m_started) continue;
                MethodInfo m = message(mb.m_messages);
                if (m != null) Call(mb, m);
            }
        }

        static void RunCoroutines(Coroutine.Wait pass)
        {
            int n = s_coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine c = s_coroutines[i];
                if (c.Ready(pass)) c.Advance();
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_coroutines)
                if (ReferenceEquals(c.m_owner, owner)) c.m_done = true;
        }

        // ---- activation

        internal static void DoAwake(MonoBehaviour mb)
        {
            mb.m_awoken = true;
            Application.isPlaying = true;
            Call(mb, mb.m_messages.Awake);
            if (mb.m_enabled && !mb.m_destroyed && mb.m_go.activeInHierarchy) SendOnEnable(mb);
        }

        internal static void SendOnEnable(MonoBehaviour mb)
        {
            if (mb.m_enabledSent) return;
            mb.m_enabledSent = true;
            Call(mb, mb.m_messages.OnEnable);
        }

        internal static void SendOnDisable(MonoBehaviour mb)
        {
            if (!mb.m_enabledSent) return;
            mb.m_enabledSent = false;
            Call(mb, mb.m_messages.OnDisable);
        }

        static List<GameObject> Hierarchy(GameObject root)
        {
            var list = new List<GameObject>();
            AddHierarchy(root, list);
            return list;
        }

        static void AddHierarchy(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform c in go.m_transform.m_children) AddHierarchy(c.m_go, list);
        }

        // The hierarchy became active: Awake for never-awoken scripts (not inside a Load), OnEnable for enabled ones.
        internal static void Activate(GameObject root)
        {
            if (root.m_asset) return;
            foreach (GameObject go in Hierarchy(root))
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_destroyed || !go.activeInHierarchy) continue;
                    if (!mb.m_awoken) { if (!s_loading) DoAwake(mb); }
                    else if (mb.m_enabled) SendOnEnable(mb);
                }
        }

        // The hierarchy became inactive: OnDisable, and its scripts' coroutines stop.
        internal static void Deactivate(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root))
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null) continue;
                    StopCoroutines(mb);
                    SendOnDisable(mb);
                }
        }

        // Resources.Add: the hierarchy becomes a prefab asset, out of the scene (no messages, not found).
        internal static void MarkAsset(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root))
            {
                go.m_asset = true;
                foreach (Component c in go.m_components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null) { StopCoroutines(mb); mb.m_enabledSent = false; }
                }
            }
            s_version++;
        }

        // ---- destruction

        static void ProcessDestroyQueue()
        {
            while (s_destroyQueue.Count > 0)
            {
                Object o = s_destroyQueue[0];
                s_destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
            s_loop.RemoveAll(mb => mb.m_destroyed);
        }

        // A GameObject goes with its children (OnDisable, then OnDestroy); a component alone; a Transform cannot be destroyed.
        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_destroyed) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                if (go.activeInHierarchy) Deactivate(go);
                List<GameObject> all = Hierarchy(go);
                foreach (GameObject g in all)
                    foreach (Component c in g.m_components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && mb.m_awoken && !mb.m_destroyed) Call(mb, mb.m_messages.OnDestroy);
                    }
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_components) { c.m_destroyed = true; if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c); }
                    g.m_destroyed = true;
                }
                Transform t = go.m_transform;
                if (t.m_parent != null) { t.m_parent.m_children.Remove(t); t.m_parent = null; }
                s_objects.RemoveAll(g => g.m_destroyed);
            }
            else if (comp != null)
            {
                if (comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
                MonoBehaviour mb = comp as MonoBehaviour;
                if (mb != null)
                {
                    StopCoroutines(mb);
                    SendOnDisable(mb);
                    if (mb.m_awoken) Call(mb, mb.m_messages.OnDestroy);
                }
                comp.m_destroyed = true;
                comp.m_go.m_components.Remove(comp);
            }
            else obj.m_destroyed = true;
            s_version++;
        }
    }
}
