// Part of the Unity engine stand-in: plays the part of Unity's serializer.
// 1. Fill: a component of a project type (not from the stand-in assembly) gets, for each null public or [SerializeField]
//    field (inherited ones too), what a scene would have set: GameObject -> a new child GameObject named after the field;
//    a stand-in Component type -> a new child with that component; a stand-in asset type -> a blank instance;
//    string -> ""; array / List<T> -> empty; a [Serializable] plain class -> a new instance filled the same way
//    (depth-limited). Fields of the project's own MonoBehaviour / ScriptableObject types stay null.
// 2. Instantiate: copies a GameObject tree with its components; references into the copied tree are remapped to the
//    copies, others kept. Project types copy their serialized fields, stand-in types all their fields; UnityEvents and
//    delegates are not copied (the copy keeps its own).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serializer
    {
        const int MaxDepth = 5;
        const BindingFlags DeclaredInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly StubAssembly = typeof(Object).Assembly;
        static readonly Dictionary<(Type, bool), FieldInfo[]> s_Fields = new Dictionary<(Type, bool), FieldInfo[]>();
        static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>();

        internal static bool IsStandIn(Type t) { return t.Assembly == StubAssembly; }

        static bool IsCoreBase(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(ValueType);
        }

        static bool IsFrameworkType(Type t)
        {
            string ns = t.Namespace ?? "";
            return t.Assembly == typeof(object).Assembly || ns == "System" || ns.StartsWith("System.") || ns.StartsWith("Newtonsoft");
        }

        // serializedOnly: public or [SerializeField], not [NonSerialized]; otherwise every field. Never readonly/const/static.
        static FieldInfo[] Fields(Type type, bool serializedOnly)
        {
            var key = (type, serializedOnly);
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(key, out var cached)) return cached;
            }
            var list = new List<FieldInfo>();
            for (var t = type; t != null && !IsCoreBase(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(DeclaredInstance))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (serializedOnly)
                    {
                        if (f.IsNotSerialized) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    }
                    list.Add(f);
                }
            }
            var arr = list.ToArray();
            lock (s_Fields) { s_Fields[key] = arr; }
            return arr;
        }

        static bool IsUserSerializableClass(Type t)
        {
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !IsFrameworkType(t)
                && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        // ================= Fill =================
        internal static void Fill(Component c)
        {
            if ((object)c == null) return;
            FillFields(c, c.GetType(), c.gameObject, 0);
        }

        // Fills a placeholder asset (a project ScriptableObject): objects it needs are assets too.
        internal static void FillAsset(Object o)
        {
            FillFields(o, o.GetType(), null, 0);
        }

        static void FillFields(object target, Type type, GameObject owner, int depth)
        {
            foreach (var f in Fields(type, true))
            {
                object cur;
                try { cur = f.GetValue(target); } catch { continue; }
                if (cur != null) continue;
                object v = MakeValue(f.FieldType, f.Name, owner, depth);
                if (v != null) f.SetValue(target, v);
            }
        }

        static object MakeValue(Type t, string name, GameObject owner, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0) : null;
            if (IsList(t)) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t)) return MakeObject(t, name, owner);
            if (t.IsClass && !t.IsAbstract && depth < MaxDepth && IsUserSerializableClass(t))
            {
                object o = New(t);
                if (o != null) FillFields(o, t, owner, depth + 1);
                return o;
            }
            return null;
        }

        static Object MakeObject(Type t, string name, GameObject owner)
        {
            if (!IsStandIn(t)) return null;
            if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
            if (t == typeof(GameObject)) return NewChild(name, owner);
            if (typeof(Component).IsAssignableFrom(t))
            {
                var ct = Concrete(t);
                if (ct == null) return null;
                var child = NewChild(name, owner);
                var component = child.GetComponent(ct) ?? child.AddComponent(ct);
                if (component is UI.ScrollRect scroll)
                {
                    // a scroll view placeholder holds its viewport and content, as a scene's would
                    scroll.viewport = (RectTransform)NewChild("Viewport", child).transform;
                    scroll.content = (RectTransform)NewChild("Content", scroll.viewport.gameObject).transform;
                }
                return component;
            }
            var asset = Blank(t);
            if ((object)asset != null) asset.name = name;
            return asset;
        }

        static GameObject NewChild(string name, GameObject owner)
        {
            bool asset = owner == null || IsAsset(owner);
            if (asset) EngineLoop.s_AssetMode++;
            try
            {
                var go = new GameObject(name);
                if (owner != null)
                {
                    go.layer = owner.layer;
                    go.transform.SetParent(owner.transform, false);
                }
                return go;
            }
            finally
            {
                if (asset) EngineLoop.s_AssetMode--;
            }
        }

        static bool IsAsset(GameObject go)
        {
            var s = EngineLoop.SceneOf(go);
            return s != null && s.isAsset;
        }

        // A concrete stand-in type for an abstract component type: same namespace first, then *UGUI (the UI variants the
        // code mostly uses), then the nearest subclass, then by name.
        static Type Concrete(Type t)
        {
            if (!t.IsAbstract && !t.IsInterface) return t;
            lock (s_Concrete)
            {
                if (s_Concrete.TryGetValue(t, out var c)) return c;
            }
            Type best = null;
            try
            {
                best = StubAssembly.GetTypes()
                    .Where(x => !x.IsAbstract && x.IsClass && t.IsAssignableFrom(x) && !x.ContainsGenericParameters)
                    .OrderBy(x => x.Namespace == t.Namespace ? 0 : 1)
                    .ThenBy(x => x.Name.EndsWith("UGUI") ? 0 : 1)
                    .ThenBy(x => Depth(x))
                    .ThenBy(x => x.Name, StringComparer.Ordinal)
                    .FirstOrDefault();
            }
            catch (ReflectionTypeLoadException) { }
            lock (s_Concrete) { s_Concrete[t] = best; }
            return best;
        }

        static int Depth(Type t) { int d = 0; for (; t != null; t = t.BaseType) d++; return d; }

        // A blank instance of an asset type (Sprite, Texture2D, AudioClip, Material, ScriptableObject...), or null.
        internal static Object Blank(Type t)
        {
            if (t.IsAbstract || t.IsInterface || !typeof(Object).IsAssignableFrom(t)) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(t)) return ScriptableObject.CreateInstance(t);
            if (typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject)) return null;
            try { return (Object)Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { }
            catch (TargetInvocationException) { }
            foreach (var ctor in t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                  .OrderBy(c => c.GetParameters().Length))
            {
                var ps = ctor.GetParameters();
                if (!ps.All(p => p.ParameterType.IsPrimitive || p.ParameterType.IsEnum || p.ParameterType == typeof(string))) continue;
                var args = ps.Select(p => p.ParameterType == typeof(int) ? (object)2
                                        : p.ParameterType == typeof(string) ? (object)""
                                        : Activator.CreateInstance(p.ParameterType)).ToArray();
                try { return (Object)ctor.Invoke(args); }
                catch (Exception) { }
            }
            return null;
        }

        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (Exception) { return null; }
        }

        // ================= Instantiate =================
        internal static Object Instantiate(Object original, Transform parent, bool hasParent, bool worldSpace,
                                           Vector3 position, Quaternion rotation, bool hasPose = false)
        {
            if ((object)original == null || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (hasParent && (object)parent != null && parent.m_Destroyed) parent = null;

            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject clone;
            EngineLoop.s_AssetMode++;
            try
            {
                clone = CloneTree(srcGo, map, pairs);
                clone.name = srcGo.name + "(Clone)";
                foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
                // Unity's Instantiate keeps a reference the original left null as null, but here
                // each still-null serialized field of a copied project component is given a
                // placeholder again.
                foreach (var (src, dst) in pairs) if (!IsStandIn(dst.GetType())) Fill(dst);
            }
            finally { EngineLoop.s_AssetMode--; }

            // Place it: under the parent, or as a root of the scene being built / the active scene.
            var ct = clone.transform;
            if (parent != null)
            {
                Vector3 wp = srcGo.transform.position; Quaternion wr = srcGo.transform.rotation; Vector3 ws = srcGo.transform.lossyScale;
                EngineLoop.Reparent(ct, parent);
                if (worldSpace && !hasPose)
                {
                    ct.position = wp; ct.rotation = wr; ct.localScale = Transform.Div(ws, parent.lossyScale);
                }
            }
            else
            {
                EngineLoop.MoveRootTo(clone, EngineLoop.PlacementScene);
            }
            if (hasPose)
            {
                ct.position = position;
                ct.rotation = rotation;
            }
            EngineLoop.SyncTree(clone);
            return original is GameObject ? clone : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name);
            go.tag = src.tag;
            go.layer = src.layer;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyLocalFrom(src.transform);
            foreach (var c in src.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc;
                try { cc = (Component)Activator.CreateInstance(c.GetType(), true); }
                catch (Exception e) { Debug.LogException(e); continue; }
                if (c is Behaviour b) ((Behaviour)cc).SetEnabledSilently(b.enabled);
                EngineLoop.Attach(go, cc);
                map[c] = cc;
                pairs.Add((c, cc));
            }
            foreach (var child in src.transform.m_Children.ToArray())
            {
                if (child.m_Destroyed) continue;
                var cg = CloneTree(child.gameObject, map, pairs);
                EngineLoop.Reparent(cg.transform, go.transform);
            }
            return go;
        }

        static Object CloneAsset(Object original)
        {
            var t = original.GetType();
            Object copy;
            try { copy = (Object)Activator.CreateInstance(t, true); }
            catch (Exception) { copy = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
            CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            var t = src.GetType();
            bool serializedOnly = !IsStandIn(t);
            foreach (var f in Fields(t, serializedOnly))
            {
                object v;
                try { v = f.GetValue(src); } catch { continue; }
                if (TryCopy(v, f.FieldType, serializedOnly, map, 0, out var copy)) f.SetValue(dst, copy);
            }
        }

        // false: leave the copy's own value (what its constructor set).
        static bool TryCopy(object v, Type declared, bool serializedOnly, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = null;
            if (v == null)
            {
                // A null UnityEvent field keeps the copy's own event, as a set one does further
                // down, so persistent listeners on the original are not carried over the way
                // Unity's Instantiate carries them.
                if (typeof(UnityEventBase).IsAssignableFrom(declared)) return false;
                return !serializedOnly || Serializable(declared);
            }
            var t = v.GetType();
            if (v is Object o)
            {
                result = map.TryGetValue(o, out var m) ? m : o;
                return true;
            }
            if (v is string || t.IsPrimitive || t.IsEnum || v is decimal) { result = v; return true; }
            if (v is Delegate || v is UnityEventBase) return false;
            if (serializedOnly && !Serializable(t)) return false;
            if (depth > MaxDepth) return false;
            if (t.IsValueType)
            {
                if (IsStandIn(t) || IsFrameworkType(t)) { result = v; return true; }
                object box = Activator.CreateInstance(t);
                foreach (var f in Fields(t, serializedOnly))
                    if (TryCopy(f.GetValue(v), f.FieldType, serializedOnly, map, depth + 1, out var fv)) f.SetValue(box, fv);
                result = box;
                return true;
            }
            if (t.IsArray)
            {
                var arr = (Array)v;
                if (arr.Rank != 1) { result = arr.Clone(); return true; }
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                    if (TryCopy(arr.GetValue(i), t.GetElementType(), serializedOnly, map, depth + 1, out var ev)) na.SetValue(ev, i);
                result = na;
                return true;
            }
            if (IsList(t))
            {
                var et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v)
                    nl.Add(TryCopy(e, et, serializedOnly, map, depth + 1, out var ev) ? ev : null);
                result = nl;
                return true;
            }
            if (IsUserSerializableClass(t))
            {
                var n = New(t);
                if (n == null) { result = v; return true; }
                foreach (var f in Fields(t, serializedOnly))
                    if (TryCopy(f.GetValue(v), f.FieldType, serializedOnly, map, depth + 1, out var fv)) f.SetValue(n, fv);
                result = n;
                return true;
            }
            if (serializedOnly) return false;
            if (IsFrameworkType(t) && v is IEnumerable) return false;   // dictionaries, sets...: the copy keeps its own
            result = v;
            return true;
        }

        // What Unity would serialize in a project type's field.
        static bool Serializable(Type t)
        {
            if (t == typeof(string) || t.IsPrimitive || t.IsEnum) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            // Nested collections such as int[][] or List<List<int>> count as serializable here and
            // so are copied, while Unity's serializer skips them.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (IsList(t)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsValueType && IsStandIn(t)) return true;
            return !t.IsAbstract && !t.IsInterface && (t.Attributes & TypeAttributes.Serializable) != 0 && !IsFrameworkType(t);
        }
    }
}
