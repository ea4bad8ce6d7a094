// Part of the Unity engine stand-in: where objects live (one root list per scene, a DontDestroyOnLoad set and an
// asset set that is never run), activation (Awake/OnEnable/OnDisable), destruction, searches, scene loading.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        internal enum State { Loading, Loaded, Unloaded }
        internal int handle;
        internal string name;
        internal State state;
        internal bool isAsset, isDontDestroy;
        internal readonly List<Transform> roots = new List<Transform>();
        internal bool IsLive { get { return !isAsset && state != State.Unloaded; } }
    }

    public static partial class EngineLoop
    {
        static readonly Dictionary<int, SceneData> s_AllScenes = new Dictionary<int, SceneData>();
        static readonly List<SceneData> s_Scenes = new List<SceneData>();       // loading or loaded, load order
        static SceneData s_Active, s_Loading, s_DdolScene, s_AssetScene;
        static int s_NextHandle;
        internal static int s_AssetMode;          // > 0: new GameObjects are assets (prefabs, resources)
        static bool s_SuppressSync;                // while a scene builder runs: Awake/OnEnable wait for its end
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<(Object obj, double at)> s_DestroyQueue = new List<(Object, double)>();

        sealed class SceneOp
        {
            public SceneData scene;
            public LoadSceneMode mode;
            public AsyncOperation op;
            public bool unload;
        }
        static readonly List<SceneOp> s_SceneOps = new List<SceneOp>();

        // ---- scenes' bookkeeping ----
        static SceneData NewScene(string name, SceneData.State state)
        {
            var sd = new SceneData { handle = ++s_NextHandle, name = name, state = state };
            s_AllScenes[sd.handle] = sd;
            return sd;
        }

        static SceneData AssetScene
        {
            get { return s_AssetScene ?? (s_AssetScene = new SceneData { handle = -1, name = "", isAsset = true, state = SceneData.State.Loaded }); }
        }
        static SceneData DdolScene
        {
            get
            {
                if (s_DdolScene == null)
                {
                    s_DdolScene = NewScene("DontDestroyOnLoad", SceneData.State.Loaded);
                    s_DdolScene.isDontDestroy = true;
                }
                return s_DdolScene;
            }
        }

        internal static SceneData ActiveOrDefault()
        {
            if (s_Active == null || s_Active.state == SceneData.State.Unloaded)
            {
                s_Active = null;
                foreach (var s in s_Scenes) if (s.state == SceneData.State.Loaded) { s_Active = s; break; }
                if (s_Active == null)
                {
                    s_Active = NewScene("Untitled", SceneData.State.Loaded);
                    s_Scenes.Add(s_Active);
                }
            }
            return s_Active;
        }

        internal static SceneData SceneByHandle(int handle)
        {
            SceneData sd;
            return s_AllScenes.TryGetValue(handle, out sd) ? sd : null;
        }
        internal static List<SceneData> LoadedScenes { get { return s_Scenes; } }

        internal static void PlaceNewRoot(GameObject go)
        {
            var s = s_AssetMode > 0 ? AssetScene : (s_Loading ?? ActiveOrDefault());
            s.roots.Add(go.transform);
            go.m_Scene = s;
        }

        internal static SceneData SceneOf(GameObject go)
        {
            return go.transform.root.gameObject.m_Scene;
        }

        internal static void Reparent(Transform t, Transform p)
        {
            var go = t.gameObject;
            var old = SceneOf(go);
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else if (old != null) old.roots.Remove(t);
            t.m_Parent = p;
            if (p != null)
            {
                p.m_Children.Add(t);
                go.m_Scene = null;
            }
            else
            {
                var s = old != null && old.state != SceneData.State.Unloaded ? old : (s_Loading ?? ActiveOrDefault());
                s.roots.Add(t);
                go.m_Scene = s;
            }
        }

        internal static void MoveRootTo(GameObject go, SceneData s)
        {
            var old = go.m_Scene;
            if (old != null) old.roots.Remove(go.transform);
            s.roots.Add(go.transform);
            go.m_Scene = s;
        }

        internal static SceneData PlacementScene { get { return s_Loading ?? ActiveOrDefault(); } }

        internal static List<Transform> SiblingList(Transform t)
        {
            if (t.m_Parent != null) return t.m_Parent.m_Children;
            var s = t.gameObject.m_Scene;
            return s != null ? s.roots : new List<Transform>();
        }

        // ---- walking ----
        internal static List<GameObject> Subtree(GameObject root, bool includeInactive)
        {
            var list = new List<GameObject>();
            if (includeInactive || root.activeInHierarchy) Collect(root.transform, includeInactive, list);
            return list;
        }

        static void Collect(Transform t, bool includeInactive, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (var c in t.m_Children)
                if (includeInactive || c.gameObject.m_ActiveSelf) Collect(c, includeInactive, list);
        }

        // Every object of the loaded scenes and of the DontDestroyOnLoad set, scene by scene, depth first.
        internal static IEnumerable<GameObject> AllLiveObjects()
        {
            var scenes = new List<SceneData>(s_Scenes);
            if (s_DdolScene != null) scenes.Add(s_DdolScene);
            foreach (var sd in scenes)
            {
                if (!sd.IsLive) continue;
                foreach (var r in sd.roots.ToArray())
                    foreach (var go in Subtree(r.gameObject, true))
                        yield return go;
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (type == null) yield break;
            bool wantGo = type.IsAssignableFrom(typeof(GameObject)) && type != typeof(Object);
            foreach (var go in AllLiveObjects())
            {
                // An object being destroyed is no longer found (Unity deactivates it first).
                if (!go.activeInHierarchy || go.m_Destroyed || go.m_Dying) continue;
                if (type == typeof(GameObject) || wantGo) { yield return go; continue; }
                foreach (var c in go.m_Components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed && !c.m_Dying) yield return c;
            }
        }

        // ---- components and messages ----
        internal static Component AddComponent(GameObject go, Type t, bool fill)
        {
            if (t == null) throw new ArgumentNullException("componentType");
            if (go.m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(t)) return go.transform;
            if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent asking for invalid type " + t.FullName);
                return null;
            }
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0, fill);
            // No DisallowMultipleComponent check is made here, so a second copy of such a type is
            // added like any other; Unity refuses it and logs an error.
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(t, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            Attach(go, c);
            if (fill && !Serializer.IsStandIn(t)) Serializer.Fill(c);
            if (c is MonoBehaviour mb) SyncBehaviour(mb);
            return c;
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb)
            {
                mb.m_Frame = Messages.FrameOf(mb.GetType());
                s_Behaviours.Add(mb);
            }
            try { c.OnEngineAttach(); }
            catch (Exception e) { Debug.LogException(e, c); }
        }

        internal static void SyncTree(GameObject go)
        {
            if (s_SuppressSync || go.m_Destroyed) return;
            var mbs = new List<MonoBehaviour>();
            foreach (var o in Subtree(go, true))
                foreach (var c in o.m_Components)
                    if (c is MonoBehaviour mb) mbs.Add(mb);
            foreach (var mb in mbs) SyncBehaviour(mb);
        }

        // Brings one behaviour in line with its object's activity and its enabled flag.
        internal static void SyncBehaviour(MonoBehaviour mb)
        {
            if (s_SuppressSync || mb.m_Destroyed || mb.m_Dying) return;
            var go = mb.m_GameObject;
            bool active = go.activeInHierarchy;
            if (active && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.CallOn(mb, "Awake");
                if (mb.m_Destroyed || mb.m_Dying) return;
                active = go.activeInHierarchy;
            }
            bool run = active && mb.enabled;
            if (run && !mb.m_Running)
            {
                mb.m_Running = true;
                Messages.CallOn(mb, "OnEnable");
            }
            else if (!run && mb.m_Running)
            {
                mb.m_Running = false;
                Messages.CallOn(mb, "OnDisable");
            }
            if (!active && !mb.m_Destroyed && !mb.m_Dying && mb.m_CoroutineCount > 0 && !go.activeInHierarchy)
                StopCoroutines(mb, c => true);
        }

        static void SyncAllLive()
        {
            var scenes = new List<SceneData>(s_Scenes);
            if (s_DdolScene != null) scenes.Add(s_DdolScene);
            foreach (var sd in scenes)
                foreach (var r in sd.roots.ToArray()) SyncTree(r.gameObject);
        }

        // ---- destruction ----
        internal static void QueueDestroy(Object obj, float t)
        {
            s_DestroyQueue.Add((obj, s_Time + Math.Max(0f, t)));
        }

        static void RunDestroyQueue()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var due = new List<Object>();
                for (int i = 0; i < s_DestroyQueue.Count; i++)
                {
                    if (s_DestroyQueue[i].at <= s_Time + 1e-6)
                    {
                        due.Add(s_DestroyQueue[i].obj);
                        s_DestroyQueue.RemoveAt(i--);
                    }
                }
                if (due.Count == 0) return;
                foreach (var o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed || obj.m_Dying) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            var objs = Subtree(go, true);
            var mbs = new List<MonoBehaviour>();
            foreach (var o in objs)
            {
                o.m_Dying = true;
                foreach (var c in o.m_Components)
                {
                    c.m_Dying = true;
                    if (c is MonoBehaviour mb) mbs.Add(mb);
                }
            }
            foreach (var mb in mbs)
                if (mb.m_Running) { mb.m_Running = false; Messages.CallOn(mb, "OnDisable"); }
            foreach (var mb in mbs)
                if (mb.m_Awoken) Messages.CallOn(mb, "OnDestroy");
            var t = go.transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else if (go.m_Scene != null) go.m_Scene.roots.Remove(t);
            foreach (var o in objs)
            {
                o.m_Destroyed = true;
                foreach (var c in o.m_Components) c.m_Destroyed = true;
            }
            foreach (var mb in mbs) StopCoroutines(mb, c => true);
        }

        /// <summary>
        /// Other components that name this one in RequireComponent do not stop its removal here;
        /// Unity refuses to destroy a component that another one on the object depends on and logs
        /// an error.
        /// </summary>
        static void DestroyComponent(Component c)
        {
            c.m_Dying = true;
            if (c is MonoBehaviour mb)
            {
                if (mb.m_Running) { mb.m_Running = false; Messages.CallOn(mb, "OnDisable"); }
                if (mb.m_Awoken) Messages.CallOn(mb, "OnDestroy");
                StopCoroutines(mb, x => true);
            }
            c.m_GameObject?.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        // Reset: gone without messages.
        static void DropSilently(SceneData sd)
        {
            if (sd == null) return;
            foreach (var r in sd.roots)
                foreach (var o in Subtree(r.gameObject, true))
                {
                    o.m_Destroyed = true;
                    foreach (var c in o.m_Components) c.m_Destroyed = true;
                }
            sd.roots.Clear();
            sd.state = SceneData.State.Unloaded;
            if (sd == s_AssetScene) s_AssetScene = null;
            if (sd == s_DdolScene) s_DdolScene = null;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (go.m_Scene != null && go.m_Scene.isAsset) return;
            MoveRootTo(go, DdolScene);
        }

        // ---- scene loading (SceneManager's work, run at the start of a frame) ----
        internal static AsyncOperation RequestLoad(string name, LoadSceneMode mode)
        {
            if (name == null || !s_Builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var sd = NewScene(name, SceneData.State.Loading);
            s_Scenes.Add(sd);
            var op = new AsyncOperation();
            s_SceneOps.Add(new SceneOp { scene = sd, mode = mode, op = op });
            return op;
        }

        internal static AsyncOperation RequestUnload(SceneData sd)
        {
            if (sd == null || sd.isDontDestroy || sd.state == SceneData.State.Unloaded)
                throw new ArgumentException("Scene to unload is invalid");
            int loaded = 0;
            foreach (var s in s_Scenes) if (s.state == SceneData.State.Loaded) loaded++;
            if (loaded <= 1 && sd.state == SceneData.State.Loaded)
            {
                Debug.LogError("Unloading the last loaded scene " + sd.name + " is not supported.");
                return null;
            }
            var op = new AsyncOperation();
            s_SceneOps.Add(new SceneOp { scene = sd, op = op, unload = true });
            return op;
        }

        static void RunSceneOps()
        {
            while (s_SceneOps.Count > 0)
            {
                var so = s_SceneOps[0];
                if (!so.unload && !so.op.allowSceneActivation) return;
                s_SceneOps.RemoveAt(0);
                if (so.unload) DoUnload(so); else DoLoad(so);
            }
        }

        static void DoLoad(SceneOp so)
        {
            var sd = so.scene;
            if (sd.state == SceneData.State.Unloaded) { so.op.Complete(); return; }
            var oldActive = s_Active;
            if (so.mode == LoadSceneMode.Single)
            {
                s_Active = sd;
                foreach (var other in s_Scenes.ToArray())
                    if (other != sd) UnloadScene(other);
            }
            var prevLoading = s_Loading;
            bool prevSuppress = s_SuppressSync;
            s_Loading = sd;
            s_SuppressSync = true;
            try { s_Builders[sd.name]?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                s_Loading = prevLoading;
                s_SuppressSync = prevSuppress;
            }
            sd.state = SceneData.State.Loaded;
            SyncAllLive();
            if (so.mode == LoadSceneMode.Single && oldActive != sd)
                SceneManager.RaiseActiveSceneChanged(new Scene(oldActive), new Scene(sd));
            SceneManager.RaiseSceneLoaded(new Scene(sd), so.mode);
            so.op.Complete();
        }

        static void DoUnload(SceneOp so)
        {
            var sd = so.scene;
            if (sd.state != SceneData.State.Unloaded)
            {
                bool wasActive = sd == s_Active;
                UnloadScene(sd);
                if (wasActive)
                {
                    s_Active = null;
                    foreach (var s in s_Scenes) if (s.state == SceneData.State.Loaded) { s_Active = s; break; }
                    SceneManager.RaiseActiveSceneChanged(new Scene(sd), new Scene(s_Active));
                }
            }
            so.op.Complete();
        }

        static void UnloadScene(SceneData sd)
        {
            foreach (var r in sd.roots.ToArray()) DestroyNow(r.gameObject);
            sd.roots.Clear();
            sd.state = SceneData.State.Unloaded;
            s_Scenes.Remove(sd);
            SceneManager.RaiseSceneUnloaded(new Scene(sd));
        }

        internal static bool SetActive(SceneData sd)
        {
            if (sd == null || sd.state != SceneData.State.Loaded || sd.isDontDestroy)
                throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + (sd != null ? sd.name : "") + "' is not loaded and therefore cannot be set active");
            if (sd == s_Active) return true;
            var old = s_Active;
            s_Active = sd;
            SceneManager.RaiseActiveSceneChanged(new Scene(old), new Scene(sd));
            return true;
        }
    }
}
