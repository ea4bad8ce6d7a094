// The engine stand-in's driver (not Unity API): the frame loop that the host and the tests run.
// One frame: posted actions; scene loads/unloads; time advance; Start; FixedUpdate; Update; coroutines;
// Tick; LateUpdate; WaitForEndOfFrame coroutines; the destroy queue.
// While HTTP requests are in flight (BeginRequest/EndRequest), Step first waits on the wall clock for their replies
// (at most ~30 s), so the game's clock never outruns the server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        static readonly TimeSpan MaxRequestWait = TimeSpan.FromSeconds(30);
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static readonly object s_Gate = new object();
        static int s_Requests;
        static bool s_InStep;

        // game clock
        internal static double s_Time, s_UnscaledTime;
        internal static float s_DeltaTime, s_UnscaledDeltaTime, s_TimeScale = 1f;
        internal static int s_FrameCount;
        internal static bool s_ScreenChanged;

        /// <summary>Game seconds per frame (default 1/30).</summary>
        public static float FixedStep { get; set; } = 1f / 30f;

        /// <summary>Once a frame, after Update and coroutines, before LateUpdate.</summary>
        public static event Action Tick;

        /// <summary>Thread-safe: runs the action on the loop's thread at the start of the next frame.</summary>
        public static void Post(Action action)
        {
            if (action == null) return;
            s_Posted.Enqueue(action);
            lock (s_Gate) Monitor.PulseAll(s_Gate);
        }

        /// <summary>An HTTP request is in flight (thread-safe). Post the reply's callback before EndRequest.</summary>
        public static void BeginRequest() { Interlocked.Increment(ref s_Requests); }

        public static void EndRequest()
        {
            if (Interlocked.Decrement(ref s_Requests) < 0) Interlocked.Exchange(ref s_Requests, 0);
            lock (s_Gate) Monitor.PulseAll(s_Gate);
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            if (s_InStep) throw new InvalidOperationException("EngineLoop.Step is not reentrant.");
            s_InStep = true;
            try
            {
                WaitForReplies();
                s_FrameCount++;
                RunPosted();
                RunSceneOps();
                if (s_ScreenChanged)
                {
                    s_ScreenChanged = false;
                    BroadcastRunning("OnRectTransformDimensionsChange", null, false);
                }
                s_UnscaledDeltaTime = FixedStep;
                s_DeltaTime = FixedStep * s_TimeScale;
                s_UnscaledTime += s_UnscaledDeltaTime;
                s_Time += s_DeltaTime;

                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                foreach (var mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Running && !mb.m_Started && !mb.m_Destroyed)
                    {
                        mb.m_Started = true;
                        if (mb.m_Frame.Start != null) Messages.Invoke(mb, mb.m_Frame.Start, null);
                    }
                }
                CallOnStarted(f => f.FixedUpdate);
                CallOnStarted(f => f.Update);
                RunCoroutines(false);
                RaiseTick();
                CallOnStarted(f => f.LateUpdate);
                RunCoroutines(true);
                RunDestroyQueue();
            }
            finally
            {
                s_InStep = false;
            }
        }

        /// <summary>Runs frames until that much game time (unscaled) has passed.</summary>
        public static void Run(float seconds)
        {
            if (FixedStep <= 0f) throw new InvalidOperationException("FixedStep must be > 0.");
            double end = s_UnscaledTime + seconds;
            while (s_UnscaledTime < end - 1e-6) Step();
        }

        /// <summary>Host: the builder creates the scene's objects when SceneManager loads that name.</summary>
        public static void RegisterScene(string name, Action builder)
        {
            s_Builders[name] = builder;
        }

        /// <summary>Host: what Resources.Load / AssetBundle.LoadAsset return for that path or asset name (made once, kept).</summary>
        public static void RegisterResource(string path, Func<Object> factory)
        {
            s_Resources[path] = factory;
            s_ResourceCache.Remove(path);
        }

        public static void Broadcast(string message, object arg) { BroadcastRunning(message, arg, true); }

        /// <summary>Tests: drops every object, scene, coroutine, callback and registration, and sets the clock to zero.</summary>
        public static void Reset()
        {
            foreach (var sd in s_AllScenes.Values) DropSilently(sd);
            DropSilently(s_AssetScene);
            DropSilently(s_DdolScene);
            s_AllScenes.Clear();
            s_Scenes.Clear();
            s_Active = s_Loading = null;
            s_SuppressSync = false;
            s_AssetMode = 0;
            s_SceneOps.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_DestroyQueue.Clear();
            s_Builders.Clear();
            s_Resources.Clear();
            s_ResourceCache.Clear();
            while (s_Posted.TryDequeue(out _)) { }
            Interlocked.Exchange(ref s_Requests, 0);
            Tick = null;
            SceneManagement.SceneManager.ClearEvents();
            Application.ClearEvents();
            s_Time = s_UnscaledTime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_TimeScale = 1f;
            s_FrameCount = 0;
            FixedStep = 1f / 30f;
            s_ScreenChanged = false;
            Screen.ResetFromEnvironment();
            PlayerPrefs.DropCache();
        }

        // ---- frame parts ----
        static void WaitForReplies()
        {
            if (Volatile.Read(ref s_Requests) <= 0) return;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            lock (s_Gate)
            {
                while (Volatile.Read(ref s_Requests) > 0 && sw.Elapsed < MaxRequestWait)
                    Monitor.Wait(s_Gate, 20);
            }
            if (Volatile.Read(ref s_Requests) > 0)
            {
                Debug.LogWarning("EngineLoop: no reply after " + MaxRequestWait.TotalSeconds + " s; the clock goes on.");
                Interlocked.Exchange(ref s_Requests, 0);
            }
        }

        static void RunPosted()
        {
            int n = s_Posted.Count;
            for (int i = 0; i < n && s_Posted.TryDequeue(out var a); i++)
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void CallOnStarted(Func<Messages.Frame, System.Reflection.MethodInfo> pick)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                var m = pick(mb.m_Frame);
                if (m != null && mb.m_Running && mb.m_Started && !mb.m_Destroyed) Messages.Invoke(mb, m, null);
            }
        }

        static void BroadcastRunning(string message, object arg, bool withArg)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.m_Running && !mb.m_Destroyed) Messages.CallOn(mb, message, arg, withArg);
        }

        static void RaiseTick()
        {
            var t = Tick;
            if (t == null) return;
            foreach (Action h in t.GetInvocationList())
            {
                try { h(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
