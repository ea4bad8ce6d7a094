// Stand-in for UnityEngine.SceneManagement: a scene is loaded by running the builder the host registered for its name
// (EngineLoop.RegisterScene), at the start of the next frame. Single mode drops the other scenes' objects (not the
// DontDestroyOnLoad ones); Additive keeps them.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A Scene keeps only a handle and asks EngineLoop for its data on each access, and handle 0 is
    /// the default, invalid scene. Unlike Unity, Scene has no path, buildIndex or
    /// GetRootGameObjects, and SceneManager has no GetActiveScene, sceneCount or loading by build
    /// index.
    /// </summary>
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;

        internal Scene(SceneData sd) { m_Handle = sd != null ? sd.handle : 0; }

        SceneData Data { get { return m_Handle != 0 ? EngineLoop.SceneByHandle(m_Handle) : null; } }

        public int handle { get { return m_Handle; } }
        public string name { get { var d = Data; return d != null ? d.name : null; } }
        public bool isLoaded { get { var d = Data; return d != null && d.state == SceneData.State.Loaded; } }

        public bool IsValid()
        {
            var d = Data;
            return d != null && d.state != SceneData.State.Unloaded;
        }

        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return m_Handle; }
    }

    public class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static bool SetActiveScene(Scene scene) { return EngineLoop.SetActive(EngineLoop.SceneByHandle(scene.handle)); }

        public static Scene GetSceneByName(string name)
        {
            foreach (var sd in EngineLoop.LoadedScenes)
                if (sd.name == name) return new Scene(sd);
            return default(Scene);
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { EngineLoop.RequestLoad(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return EngineLoop.RequestLoad(sceneName, mode); }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            return EngineLoop.RequestUnload(EngineLoop.SceneByHandle(scene.handle));
        }

        internal static void RaiseSceneLoaded(Scene s, LoadSceneMode mode)
        {
            var h = sceneLoaded;
            if (h == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> d in h.GetInvocationList())
            {
                try { d(s, mode); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void RaiseSceneUnloaded(Scene s)
        {
            var h = sceneUnloaded;
            if (h == null) return;
            foreach (UnityAction<Scene> d in h.GetInvocationList())
            {
                try { d(s); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void RaiseActiveSceneChanged(Scene from, Scene to)
        {
            var h = activeSceneChanged;
            if (h == null) return;
            foreach (UnityAction<Scene, Scene> d in h.GetInvocationList())
            {
                try { d(from, to); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void ClearEvents()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}
