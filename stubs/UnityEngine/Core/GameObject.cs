// Stand-in for UnityEngine.GameObject: a Transform (always a RectTransform here) and components, active state,
// name, tag, layer; GetComponent* searches; Find by name or path and by tag among active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal SceneData m_Scene;          // meaningful on root objects only
        internal bool m_ActiveSelf = true;
        readonly RectTransform m_Transform;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new RectTransform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            EngineLoop.PlaceNewRoot(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            if (components != null)
                foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any value is stored, with no range check; Unity accepts only layers 0 to 31 and logs an
        /// error for others.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return m_Tag; }
            // Any string is accepted and null or empty becomes Untagged; Unity throws a
            // UnityException for a tag that is not defined in the tag manager.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        // ---- activity ----
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                var p = m_Transform.m_Parent;
                if (p != null) return p.gameObject.activeInHierarchy;
                return m_Scene != null && m_Scene.IsLive;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            EngineLoop.SyncTree(this);
        }

        // ---- components ----
        public Component AddComponent(Type componentType)
        {
            return EngineLoop.AddComponent(this, componentType, true);
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components) if (c is T t) results.Add(t);
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in EngineLoop.Subtree(this, includeInactive))
                foreach (var c in go.m_Components) if (c is T t) return t;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (var go in EngineLoop.Subtree(this, includeInactive))
                foreach (var c in go.m_Components) if (c is T t) results.Add(t);
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            foreach (var go in EngineLoop.Subtree(this, includeInactive))
                foreach (var c in go.m_Components) if (type.IsInstanceOfType(c)) list.Add(c);
            return ToTypedArray(list, type);
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var tr = m_Transform as Transform; tr != null; tr = tr.m_Parent)
            {
                if (!includeInactive && !tr.gameObject.activeInHierarchy) continue;
                foreach (var c in tr.gameObject.m_Components) if (c is T t) return t;
            }
            return default(T);
        }

        internal static Component[] ToTypedArray(List<Component> list, Type type)
        {
            Component[] arr = typeof(Component).IsAssignableFrom(type)
                ? (Component[])Array.CreateInstance(type, list.Count)
                : new Component[list.Count];
            for (int i = 0; i < list.Count; i++) arr[i] = list[i];
            return arr;
        }

        // ---- static finds (loaded scenes and the DontDestroyOnLoad set, active objects only) ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            var segs = new List<string>();
            foreach (var p in parts) if (p.Length > 0) segs.Add(p);
            if (segs.Count == 0) return null;
            foreach (var go in EngineLoop.AllLiveObjects())
            {
                if (!go.activeInHierarchy || go.name != segs[segs.Count - 1]) continue;
                Transform t = go.m_Transform;
                bool ok = true;
                for (int i = segs.Count - 2; i >= 0 && ok; i--)
                {
                    t = t.m_Parent;
                    ok = t != null && t.gameObject.name == segs[i];
                }
                if (ok && rooted && t.m_Parent != null) ok = false;
                if (ok) return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws a
        /// UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in EngineLoop.AllLiveObjects())
                if (go.activeInHierarchy && go.m_Tag == tag) return go;
            return null;
        }
    }
}
