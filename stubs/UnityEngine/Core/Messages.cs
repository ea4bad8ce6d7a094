// Part of the Unity engine stand-in: finds message methods (Awake, Start, Update, ...) by reflection, on any access
// level, the most-derived declaration first (so `new`/`override` declarations are called once), and calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        // A method with that name and that many parameters, searched from the most-derived type up to (not into) the engine base classes.
        public static MethodInfo FindByName(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out var cached)) return cached;
            }
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length != paramCount) continue;
                    found = m;
                    break;
                }
                if (found != null) break;
            }
            lock (s_Cache) { s_Cache[key] = found; }
            return found;
        }

        // Calls target's message; an exception is logged and swallowed. An IEnumerator result (Start) runs as a coroutine.
        public static void CallOn(Object target, string name, object arg = null, bool withArg = false)
        {
            var m = FindByName(target.GetType(), name, withArg ? 1 : 0);
            if (m != null) Invoke(target, m, withArg ? new[] { arg } : null);
        }

        public static void Invoke(Object target, MethodInfo m, object[] args)
        {
            object result;
            try
            {
                result = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
                return;
            }
            if (result is IEnumerator routine && target is MonoBehaviour mb && !mb.m_Destroyed)
                EngineLoop.StartCoroutine(mb, routine);
        }

        // The per-frame messages of a type, looked up once.
        internal sealed class Frame
        {
            public MethodInfo Start, FixedUpdate, Update, LateUpdate;
        }
        static readonly Dictionary<Type, Frame> s_Frames = new Dictionary<Type, Frame>();

        public static Frame FrameOf(Type t)
        {
            lock (s_Frames)
            {
                if (s_Frames.TryGetValue(t, out var f)) return f;
            }
            var nf = new Frame
            {
                Start = FindByName(t, "Start", 0),
                FixedUpdate = FindByName(t, "FixedUpdate", 0),
                Update = FindByName(t, "Update", 0),
                LateUpdate = FindByName(t, "LateUpdate", 0),
            };
            lock (s_Frames) { s_Frames[t] = nf; }
            return nf;
        }
    }
}
