// Stand-in for Unity's ParticleSystem: a plain component that records its settings and play state; no particle is simulated.
namespace UnityEngine
{
    public struct MinMaxCurve
    {
        /// <summary>
        /// The constant is dropped, unlike Unity, whose MinMaxCurve keeps it in its constant
        /// property, so a rate set here cannot be read back.
        /// </summary>
        public MinMaxCurve(float constant) { }

        public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
    }

    public struct MinMaxGradient
    {
        /// <summary>
        /// Both constructors drop their argument, unlike Unity, whose MinMaxGradient keeps the
        /// color or gradient for reading back.
        /// </summary>
        public MinMaxGradient(Color color) : this() { }
        public MinMaxGradient(Gradient gradient) : this() { }

        public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
    }

    public class ParticleSystem : Component
    {
        // Settings behind the modules (Unity's modules are views onto the system).
        float m_Duration = 5f;
        MinMaxGradient m_StartColor = Color.white;
        MinMaxCurve m_RateOverTime = 10f;
        Vector3 m_ShapeScale = Vector3.one;

        // Play state: the game time of Play (shifted by Simulate), or null when stopped.
        float? m_PlayStart;
        bool m_Paused;
        float m_PausedTime;
        bool m_Emitting;

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get { return ps.m_Duration; } set { ps.m_Duration = value; } }
            public MinMaxGradient startColor { get { return ps.m_StartColor; } set { ps.m_StartColor = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get { return ps.m_RateOverTime; } set { ps.m_RateOverTime = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public Vector3 scale { get { return ps.m_ShapeScale; } set { ps.m_ShapeScale = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        // No particle is simulated.
        public int particleCount { get { return 0; } }

        float Elapsed { get { return m_Paused ? m_PausedTime : m_PlayStart.HasValue ? Time.time - m_PlayStart.Value : 0f; } }

        // Playing from Play until Stop (every system here loops).
        public bool isPlaying
        {
            get { return m_PlayStart.HasValue && !m_Paused && m_Emitting; }
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (ps.m_Paused) { ps.m_PlayStart = Time.time - ps.m_PausedTime; ps.m_Paused = false; }
                else if (!ps.isPlaying) ps.m_PlayStart = Time.time;
                ps.m_Emitting = true;
            }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        /// <summary>
        /// The stop behavior is ignored, so StopEmittingAndClear acts like StopEmitting; in Unity
        /// it also removes the live particles.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.m_Emitting = false;
                ps.m_Paused = false;
                ps.m_PlayStart = null;
            }
        }

        public void Clear() { Clear(true); }
        /// <summary>
        /// Does nothing, unlike Unity, where Clear removes every live particle.
        /// </summary>
        public void Clear(bool withChildren) { }

        // Fast-forwards the play time by t seconds (from the start when restart is true); the system is left paused, as in Unity.
        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren, bool restart) { Simulate(t, withChildren, restart, true); }
        /// <summary>
        /// The fixedTimeStep argument is ignored; only the elapsed play time is moved.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (var ps in Systems(withChildren))
            {
                float start = restart || !ps.m_PlayStart.HasValue ? 0f : ps.Elapsed;
                ps.m_PlayStart = Time.time;
                ps.m_Emitting = true;
                ps.m_PausedTime = start + t;
                ps.m_Paused = true;
            }
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }
}
