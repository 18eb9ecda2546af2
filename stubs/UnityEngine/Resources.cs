// Stand-in for the Unity engine: Resources, a registry of assets by path that the host fills (Resources.Add, not Unity API).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction { }

    public static class Resources
    {
        static readonly List<KeyValuePair<string, Object>> s_assets = new List<KeyValuePair<string, Object>>();

        // Host side: registers an asset under a path ("Cars/Car1"). A GameObject (or a component's object) becomes
        // a prefab: out of the scene, no messages, not found by Find; Instantiate makes scene copies of it.
        public static void Add(string path, Object asset)
        {
            s_assets.Add(new KeyValuePair<string, Object>(path.Trim('/'), asset));
            GameObject go = asset is GameObject ? (GameObject)asset : asset is Component ? ((Component)asset).gameObject : null;
            if (go != null && !go.m_asset) Engine.MarkAsset(go);
        }

        public static Object Load(string path)
        {
            path = path.Trim('/');
            foreach (var a in s_assets)
                if (a.Key == path && a.Value) return a.Value;
            return null;
        }

        // The assets of that type at the path or under it (an empty array when there are none).
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = path.Trim('/');
            var found = new List<Object>();
            foreach (var a in s_assets)
                if ((path.Length == 0 || a.Key == path || a.Key.StartsWith(path + "/")) && a.Value && systemTypeInstance.IsInstanceOfType(a.Value))
                    found.Add(a.Value);
            Array result = Array.CreateInstance(systemTypeInstance, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        internal static void Reset() { s_assets.Clear(); }
    }
}
