// Stand-in for Unity's ParticleSystem, its modules (main, emission, shape, colour and size over lifetime), MinMaxCurve,
// MinMaxGradient, Burst and ParticleSystemRenderer: the settings are kept and playing follows the clock; no particle is
// simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemShapeType
    {
        Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12,
        MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18
    }

    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public sealed partial class ParticleSystem : Component
    {
        // ---- values ----

        /// <summary>A number that is a constant, a random pick between two, or a curve (times a multiplier).</summary>
        [Serializable]
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode m_Mode;
            private float m_ConstantMin;
            private float m_ConstantMax;
            private float m_CurveMultiplier;
            private AnimationCurve m_CurveMin;
            private AnimationCurve m_CurveMax;

            public MinMaxCurve(float constant) : this()
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = m_ConstantMax = constant;
                m_CurveMultiplier = 1f;
            }

            public MinMaxCurve(float min, float max) : this()
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
                m_CurveMultiplier = 1f;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
            {
                m_Mode = ParticleSystemCurveMode.Curve;
                m_CurveMultiplier = multiplier;
                m_CurveMax = curve;
            }

            /// <summary>The largest value it can take.</summary>
            internal float Max
            {
                get
                {
                    switch (m_Mode)
                    {
                        case ParticleSystemCurveMode.TwoConstants: return Mathf.Max(m_ConstantMin, m_ConstantMax);
                        case ParticleSystemCurveMode.Curve:
                        case ParticleSystemCurveMode.TwoCurves:
                            float max = 0f;
                            foreach (AnimationCurve c in new[] { m_CurveMin, m_CurveMax })
                                if (c != null)
                                    foreach (Keyframe k in c.keys) max = Mathf.Max(max, k.value);
                            return max * m_CurveMultiplier;
                        default: return m_ConstantMax;
                    }
                }
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A colour that is fixed, a random pick between two, or from a gradient.</summary>
        [Serializable]
        public struct MinMaxGradient
        {
            private ParticleSystemGradientMode m_Mode;
            private Color m_ColorMin;
            private Color m_ColorMax;
            private Gradient m_GradientMax;

            public MinMaxGradient(Color color) : this()
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_ColorMin = m_ColorMax = color;
            }

            public MinMaxGradient(Color min, Color max) : this()
            {
                m_Mode = ParticleSystemGradientMode.TwoColors;
                m_ColorMin = min;
                m_ColorMax = max;
            }

            public MinMaxGradient(Gradient gradient) : this()
            {
                m_Mode = ParticleSystemGradientMode.Gradient;
                m_GradientMax = gradient;
            }

            public Color color { get => m_ColorMax; set => m_ColorMax = value; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        /// <summary>Particles emitted at once at a time of the system's cycle.</summary>
        [Serializable]
        public struct Burst
        {
            private float m_Time;
            private MinMaxCurve m_Count;

            public Burst(float _time, short _count) : this(_time, new MinMaxCurve(_count)) { }

            public Burst(float _time, short _minCount, short _maxCount) : this(_time, new MinMaxCurve(_minCount, _maxCount)) { }

            public Burst(float _time, MinMaxCurve _count)
            {
                m_Time = _time;
                m_Count = _count;
            }

            public float time { get => m_Time; set => m_Time = value; }
            public MinMaxCurve count { get => m_Count; set => m_Count = value; }
        }

        // ---- what the modules keep ----

        [Serializable]
        internal sealed class MainData
        {
            public float Duration = 5f;
            public bool Loop = true;
            public bool PlayOnAwake = true;
            public bool UseUnscaledTime;
            public MinMaxCurve StartLifetime = 5f;
            public MinMaxCurve StartSpeed = 5f;
            public MinMaxCurve StartSize = 1f;
            public MinMaxCurve StartRotation = 0f;
            public MinMaxGradient StartColor = Color.white;
            public MinMaxCurve GravityModifier = 0f;
            public ParticleSystemSimulationSpace SimulationSpace = ParticleSystemSimulationSpace.Local;
            public int MaxParticles = 1000;
        }

        [Serializable]
        internal sealed class EmissionData
        {
            public bool Enabled = true;
            public MinMaxCurve RateOverTime = 10f;
            public MinMaxCurve RateOverDistance = 0f;
            public Burst[] Bursts = Array.Empty<Burst>();
        }

        [Serializable]
        internal sealed class ShapeData
        {
            public bool Enabled = true;
            public ParticleSystemShapeType ShapeType = ParticleSystemShapeType.Cone;
            public float Radius = 1f;
            public float RadiusThickness = 1f;
            public float Angle = 25f;
            public Vector3 Rotation = Vector3.zero;
            public Vector3 Scale = Vector3.one;
        }

        [Serializable]
        internal sealed class ColorOverLifetimeData
        {
            public bool Enabled;
            public MinMaxGradient Color = new MinMaxGradient(UnityEngine.Color.white);
        }

        [Serializable]
        internal sealed class SizeOverLifetimeData
        {
            public bool Enabled;
            public MinMaxCurve Size = new MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 1f));
        }

        private MainData m_Main = new MainData();
        private EmissionData m_Emission = new EmissionData();
        private ShapeData m_Shape = new ShapeData();
        private ColorOverLifetimeData m_ColorOverLifetime = new ColorOverLifetimeData();
        private SizeOverLifetimeData m_SizeOverLifetime = new SizeOverLifetimeData();

        [NonSerialized] private bool m_playing;
        [NonSerialized] private float m_startedAt;
        [NonSerialized] private float m_emitUntil;
        [NonSerialized] private float m_liveUntil;

        // ---- modules: views on the system's settings (setting a copy's property changes the system) ----

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem m_ps;
            internal MainModule(ParticleSystem ps) { m_ps = ps; }
            private MainData D => m_ps.m_Main;

            /// <summary>
            /// Any value is taken at any time, raised to 0.05 at least; Unity logs an error instead
            /// when the duration is set while the system is playing. Here a running play keeps the
            /// end times StartPlaying worked out from the old duration.
            /// </summary>
            public float duration { get => D.Duration; set => D.Duration = Mathf.Max(0.05f, value); }
            public bool loop { get => D.Loop; set => D.Loop = value; }
            public bool playOnAwake { get => D.PlayOnAwake; set => D.PlayOnAwake = value; }
            public bool useUnscaledTime { get => D.UseUnscaledTime; set => D.UseUnscaledTime = value; }
            public MinMaxCurve startLifetime { get => D.StartLifetime; set => D.StartLifetime = value; }
            public MinMaxCurve startSpeed { get => D.StartSpeed; set => D.StartSpeed = value; }
            public MinMaxCurve startSize { get => D.StartSize; set => D.StartSize = value; }
            public MinMaxCurve startRotation { get => D.StartRotation; set => D.StartRotation = value; }
            public MinMaxGradient startColor { get => D.StartColor; set => D.StartColor = value; }
            public MinMaxCurve gravityModifier { get => D.GravityModifier; set => D.GravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => D.SimulationSpace; set => D.SimulationSpace = value; }
            public int maxParticles { get => D.MaxParticles; set => D.MaxParticles = Math.Max(0, value); }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_ps;
            internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
            private EmissionData D => m_ps.m_Emission;

            public bool enabled { get => D.Enabled; set => D.Enabled = value; }
            public MinMaxCurve rateOverTime { get => D.RateOverTime; set => D.RateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => D.RateOverDistance; set => D.RateOverDistance = value; }

            public void SetBursts(Burst[] bursts) => D.Bursts = bursts == null ? Array.Empty<Burst>() : (Burst[])bursts.Clone();
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_ps;
            internal ShapeModule(ParticleSystem ps) { m_ps = ps; }
            private ShapeData D => m_ps.m_Shape;

            public bool enabled { get => D.Enabled; set => D.Enabled = value; }
            public ParticleSystemShapeType shapeType { get => D.ShapeType; set => D.ShapeType = value; }
            public float radius { get => D.Radius; set => D.Radius = Mathf.Max(0f, value); }
            public float radiusThickness { get => D.RadiusThickness; set => D.RadiusThickness = Mathf.Clamp01(value); }
            public float angle { get => D.Angle; set => D.Angle = Mathf.Clamp(value, 0f, 90f); }
            public Vector3 rotation { get => D.Rotation; set => D.Rotation = value; }
            public Vector3 scale { get => D.Scale; set => D.Scale = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
            private ColorOverLifetimeData D => m_ps.m_ColorOverLifetime;

            public bool enabled { get => D.Enabled; set => D.Enabled = value; }
            public MinMaxGradient color { get => D.Color; set => D.Color = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem m_ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
            private SizeOverLifetimeData D => m_ps.m_SizeOverLifetime;

            public bool enabled { get => D.Enabled; set => D.Enabled = value; }
            public MinMaxCurve size { get => D.Size; set => D.Size = value; }
        }

        // ---- playing ----

        private float Now => m_Main.UseUnscaledTime ? Time.unscaledTime : Time.time;

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren)) ps.StartPlaying();
        }

        private void StartPlaying()
        {
            m_playing = true;
            m_startedAt = Now;
            m_emitUntil = m_Main.Loop ? float.MaxValue : m_startedAt + m_Main.Duration;
            m_liveUntil = m_Main.Loop ? float.MaxValue : m_emitUntil + m_Main.StartLifetime.Max;
        }

        /// <summary>Stops emitting; the particles out live on their time unless they are cleared too.</summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                if (!ps.m_playing) continue;
                float now = ps.Now;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    ps.m_playing = false;
                    continue;
                }
                ps.m_emitUntil = Mathf.Min(ps.m_emitUntil, now);
                ps.m_liveUntil = Mathf.Min(ps.m_liveUntil, now + ps.m_Main.StartLifetime.Max);
            }
        }

        private IEnumerable<ParticleSystem> Family(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        /// <summary>A particle system comes with its renderer from the moment it is added, even on an inactive object.</summary>
        internal override void RunAdded()
        {
            if (m_gameObject.GetComponent<ParticleSystemRenderer>() == null) m_gameObject.AddComponent<ParticleSystemRenderer>();
        }

        /// <summary>A particle system always comes with its renderer, and starts when it wakes if set to play on awake.</summary>
        internal override void RunAwakeAndEnable()
        {
            bool first = !m_awoken;
            base.RunAwakeAndEnable();
            // Play on awake starts only on the first wake of this stub; in Unity a play-on-awake
            // system starts again each time its object is activated anew.
            if (!first || m_gameObject == null) return;
            if (m_gameObject.GetComponent<ParticleSystemRenderer>() == null) m_gameObject.AddComponent<ParticleSystemRenderer>();
            if (m_Main.PlayOnAwake) StartPlaying();
        }
    }

    public sealed partial class ParticleSystemRenderer : Renderer
    {
        private ParticleSystemRenderMode m_RenderMode = ParticleSystemRenderMode.Billboard;
        private float m_VelocityScale;
        private float m_LengthScale = 2f;
        private Mesh m_Mesh;

        public ParticleSystemRenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public float velocityScale { get => m_VelocityScale; set => m_VelocityScale = value; }
        public float lengthScale { get => m_LengthScale; set => m_LengthScale = value; }
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }
}
