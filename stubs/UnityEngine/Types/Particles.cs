// Stand-in for Unity's ParticleSystem: a plain component that records its settings and play state; no particle is simulated.
using System;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, Rectangle = 18 }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

    public struct MinMaxCurve
    {
        public ParticleSystemCurveMode mode;
        public float constantMin;
        public float constantMax;

        public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constant; constantMax = constant; }
        public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }

        public float constant { get { return constantMax; } set { constantMin = value; constantMax = value; } }
        public float Evaluate(float time) { return mode == ParticleSystemCurveMode.TwoConstants ? (constantMin + constantMax) * 0.5f : constantMax; }

        public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
    }

    public struct MinMaxGradient
    {
        public ParticleSystemGradientMode mode;
        public Color colorMin;
        public Color colorMax;
        public Gradient gradientMin;
        public Gradient gradientMax;

        public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMin = color; colorMax = color; }
        public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
        public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }

        public Color color { get { return colorMax; } set { colorMin = value; colorMax = value; } }
        public Gradient gradient { get { return gradientMax; } set { gradientMax = value; } }

        public Color Evaluate(float time)
        {
            switch (mode)
            {
                case ParticleSystemGradientMode.Gradient: return gradientMax != null ? gradientMax.Evaluate(time) : Color.white;
                case ParticleSystemGradientMode.TwoColors: return Color.Lerp(colorMin, colorMax, time);
                default: return colorMax;
            }
        }

        public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
    }

    public class ParticleSystem : Component
    {
        // Settings behind the modules (Unity's modules are views onto the system).
        float m_Duration = 5f;
        bool m_Loop = true;
        bool m_PlayOnAwake = true;
        MinMaxCurve m_StartDelay = 0f, m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f, m_StartRotation = 0f;
        MinMaxGradient m_StartColor = Color.white;
        float m_SimulationSpeed = 1f, m_GravityModifier;
        int m_MaxParticles = 1000;
        ParticleSystemSimulationSpace m_SimulationSpace;
        ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;
        bool m_EmissionEnabled = true;
        MinMaxCurve m_RateOverTime = 10f, m_RateOverDistance = 0f;
        bool m_ShapeEnabled = true;
        ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        float m_Radius = 1f, m_Angle = 25f, m_Arc = 360f;
        Vector3 m_ShapePosition, m_ShapeRotation, m_ShapeScale = Vector3.one;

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
            public bool loop { get { return ps.m_Loop; } set { ps.m_Loop = value; } }
            public bool playOnAwake { get { return ps.m_PlayOnAwake; } set { ps.m_PlayOnAwake = value; } }
            public MinMaxCurve startDelay { get { return ps.m_StartDelay; } set { ps.m_StartDelay = value; } }
            public MinMaxCurve startLifetime { get { return ps.m_StartLifetime; } set { ps.m_StartLifetime = value; } }
            public MinMaxCurve startSpeed { get { return ps.m_StartSpeed; } set { ps.m_StartSpeed = value; } }
            public MinMaxCurve startSize { get { return ps.m_StartSize; } set { ps.m_StartSize = value; } }
            public MinMaxCurve startRotation { get { return ps.m_StartRotation; } set { ps.m_StartRotation = value; } }
            public MinMaxGradient startColor { get { return ps.m_StartColor; } set { ps.m_StartColor = value; } }
            public float simulationSpeed { get { return ps.m_SimulationSpeed; } set { ps.m_SimulationSpeed = value; } }
            public float gravityModifierMultiplier { get { return ps.m_GravityModifier; } set { ps.m_GravityModifier = value; } }
            public int maxParticles { get { return ps.m_MaxParticles; } set { ps.m_MaxParticles = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return ps.m_SimulationSpace; } set { ps.m_SimulationSpace = value; } }
            public ParticleSystemScalingMode scalingMode { get { return ps.m_ScalingMode; } set { ps.m_ScalingMode = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.m_EmissionEnabled; } set { ps.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return ps.m_RateOverTime; } set { ps.m_RateOverTime = value; } }
            public MinMaxCurve rateOverDistance { get { return ps.m_RateOverDistance; } set { ps.m_RateOverDistance = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.m_ShapeEnabled; } set { ps.m_ShapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return ps.m_ShapeType; } set { ps.m_ShapeType = value; } }
            public float radius { get { return ps.m_Radius; } set { ps.m_Radius = value; } }
            public float angle { get { return ps.m_Angle; } set { ps.m_Angle = value; } }
            public float arc { get { return ps.m_Arc; } set { ps.m_Arc = value; } }
            public Vector3 position { get { return ps.m_ShapePosition; } set { ps.m_ShapePosition = value; } }
            public Vector3 rotation { get { return ps.m_ShapeRotation; } set { ps.m_ShapeRotation = value; } }
            public Vector3 scale { get { return ps.m_ShapeScale; } set { ps.m_ShapeScale = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        // Obsolete-style shortcuts that Unity still has.
        public Color startColor { get { return m_StartColor.color; } set { m_StartColor = value; } }
        public float startDelay { get { return m_StartDelay.constant; } set { m_StartDelay = value; } }
        public float duration { get { return m_Duration; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }

        // No particle is simulated.
        public int particleCount { get { return 0; } }

        float Elapsed { get { return m_Paused ? m_PausedTime : m_PlayStart.HasValue ? (Time.time - m_PlayStart.Value) * m_SimulationSpeed : 0f; } }

        public float time
        {
            get { return m_PlayStart.HasValue ? (m_Loop && m_Duration > 0f ? Elapsed % m_Duration : Math.Min(Elapsed, m_Duration)) : 0f; }
            set { if (m_PlayStart.HasValue) m_PlayStart = Time.time - value; }
        }

        // Playing from Play until Stop; a system that does not loop ends once its duration and its particles' lifetime have passed.
        public bool isPlaying
        {
            get
            {
                if (!m_PlayStart.HasValue || m_Paused) return false;
                if (!m_Emitting) return false;
                return m_Loop || Elapsed < m_StartDelay.constantMax + m_Duration + m_StartLifetime.constantMax;
            }
        }

        public bool isEmitting { get { return isPlaying && (m_Loop || Elapsed < m_StartDelay.constantMax + m_Duration); } }
        public bool isStopped { get { return !isPlaying && !m_Paused; } }
        public bool isPaused { get { return m_Paused; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (ps.m_Paused) { ps.m_PlayStart = Time.time - ps.m_PausedTime / Math.Max(ps.m_SimulationSpeed, 1e-6f); ps.m_Paused = false; }
                else if (!ps.isPlaying) ps.m_PlayStart = Time.time;
                ps.m_Emitting = true;
            }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.m_Emitting = false;
                ps.m_Paused = false;
                ps.m_PlayStart = null;
            }
        }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
                if (ps.m_PlayStart.HasValue && !ps.m_Paused) { ps.m_PausedTime = ps.Elapsed; ps.m_Paused = true; }
        }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }

        public void Emit(int count) { }

        // Fast-forwards the play time by t seconds (from the start when restart is true); the system is left paused, as in Unity.
        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
        public void Simulate(float t, bool withChildren, bool restart) { Simulate(t, withChildren, restart, true); }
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

        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            foreach (var ps in Systems(withChildren)) if (ps.isPlaying) return true;
            return false;
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }


}
