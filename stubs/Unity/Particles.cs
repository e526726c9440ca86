// Stand-in for the Unity engine (UnityEngine.ParticleSystem, its modules, ParticleSystemRenderer): a data
// holder whose module structs write through to their system, and which keeps a particle count and a
// playing state, for the mod's calls; no particle is simulated; not the engine.
//
// Play sets playing and emitting; Stop clears both (StopEmittingAndClear also the count); Clear empties
// the count; Emit adds to it, up to main.maxParticles. A system with main.playOnAwake plays when its
// GameObject first runs. withChildren takes in the systems below this one.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ParticleSystemCullingMode { Automatic, PauseAndCatchup, Pause, AlwaysSimulate }

    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public enum ParticleSystemMeshShapeType { Vertex, Edge, Triangle }

    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }

    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, MeshRenderer = 13, SkinnedMeshRenderer = 14 }

    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public enum ParticleSystemSortMode { None, Distance, OldestInFront, YoungestInFront }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public enum ParticleSystemAnimationType { WholeSheet, SingleRow }

    public enum ParticleSystemAnimationMode { Grid, Sprites }

    public enum ParticleSystemAnimationRowMode { Custom, Random, MeshIndex }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        // Module settings by "module.property"; unset ones answer Unity's defaults.
        readonly Dictionary<string, object> settings = new Dictionary<string, object>();
        [NonSerialized] int count;
        [NonSerialized] bool playing, emitting;

        internal T Get<T>(string module, T fallback, [CallerMemberName] string property = null) =>
            settings.TryGetValue(module + "." + property, out object v) ? (T)v : fallback;

        internal void Set<T>(string module, T value, [CallerMemberName] string property = null) =>
            settings[module + "." + property] = value;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);

        public bool isPlaying => playing;
        public bool isEmitting => emitting;
        public int particleCount => count;

        IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.playing = ps.emitting = true;
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playing = ps.emitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.count = 0;
            }
        }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.count = 0;
        }

        public void Emit(int count) => this.count = Math.Min(this.count + Math.Max(count, 0), main.maxParticles);
        /// <summary>
        /// The EmitParams are ignored here and only the count is added. Unity instead applies the
        /// given position, velocity and start size to the particles it emits.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => Emit(count);

        internal override void Sync()
        {
            if (awoken || GameObject.suspended > 0 || !owner.running) return;
            awoken = true;
            if (main.playOnAwake) Play(false);
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this()
            {
                constantMax = constant;
            }

            public MinMaxCurve(float min, float max) : this()
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
            {
                mode = ParticleSystemCurveMode.Curve;
                curveMultiplier = multiplier;
                curveMax = curve;
            }

            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curveMax { get; set; }

            // What a module's ...Multiplier reads and writes: the curve's multiplier, or the constant
            // (both constants scaled together).
            internal float scalar
            {
                get => mode is ParticleSystemCurveMode.Curve or ParticleSystemCurveMode.TwoCurves ? curveMultiplier : constantMax;
                set
                {
                    if (mode is ParticleSystemCurveMode.Curve or ParticleSystemCurveMode.TwoCurves) curveMultiplier = value;
                    else
                    {
                        if (mode == ParticleSystemCurveMode.TwoConstants) constantMin = constantMax != 0f ? constantMin * value / constantMax : value;
                        constantMax = value;
                    }
                }
            }

            internal MinMaxCurve WithScalar(float value)
            {
                MinMaxCurve c = this;
                c.scalar = value;
                return c;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this()
            {
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max) : this()
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
            }

            public MinMaxGradient(Gradient gradient) : this()
            {
                mode = ParticleSystemGradientMode.Gradient;
                gradientMax = gradient;
            }

            public ParticleSystemGradientMode mode { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Color color { get => colorMax; set => colorMax = value; }
            public Gradient gradientMax { get; set; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Burst
        {
            public Burst(float _time, short _count) : this()
            {
                time = _time;
                count = _count;
                cycleCount = 1;
            }

            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public int cycleCount { get; set; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public bool applyShapeToPosition { get; set; }
        }

        public struct MainModule
        {
            const string M = "main";
            readonly ParticleSystem ps;

            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public float duration { get => ps.Get(M, 5f); set => ps.Set(M, value); }
            public bool loop { get => ps.Get(M, true); set => ps.Set(M, value); }
            public int maxParticles { get => ps.Get(M, 1000); set => ps.Set(M, value); }
            public bool playOnAwake { get => ps.Get(M, true); set => ps.Set(M, value); }
            public ParticleSystemCullingMode cullingMode { get => ps.Get(M, ParticleSystemCullingMode.Automatic); set => ps.Set(M, value); }
            public ParticleSystemScalingMode scalingMode { get => ps.Get(M, ParticleSystemScalingMode.Local); set => ps.Set(M, value); }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.Get(M, ParticleSystemSimulationSpace.Local); set => ps.Set(M, value); }
            public MinMaxGradient startColor { get => ps.Get(M, new MinMaxGradient(Color.white)); set => ps.Set(M, value); }
            public MinMaxCurve startDelay { get => ps.Get(M, new MinMaxCurve(0f)); set => ps.Set(M, value); }
            public MinMaxCurve startLifetime { get => ps.Get(M, new MinMaxCurve(5f)); set => ps.Set(M, value); }
            public MinMaxCurve startRotation { get => ps.Get(M, new MinMaxCurve(0f)); set => ps.Set(M, value); }
            public MinMaxCurve startSpeed { get => ps.Get(M, new MinMaxCurve(5f)); set => ps.Set(M, value); }
            public MinMaxCurve gravityModifier { get => ps.Get(M, new MinMaxCurve(0f)); set => ps.Set(M, value); }
            public bool startSize3D { get => ps.Get(M, false); set => ps.Set(M, value); }
            public MinMaxCurve startSize { get => ps.Get(M, new MinMaxCurve(1f)); set => ps.Set(M, value); }
            public MinMaxCurve startSizeX { get => ps.Get(M, new MinMaxCurve(1f)); set => ps.Set(M, value); }
            public MinMaxCurve startSizeY { get => ps.Get(M, new MinMaxCurve(1f)); set => ps.Set(M, value); }
            public MinMaxCurve startSizeZ { get => ps.Get(M, new MinMaxCurve(1f)); set => ps.Set(M, value); }
            public float startSizeMultiplier { get => startSize.scalar; set => startSize = startSize.WithScalar(value); }
            public float startSizeXMultiplier { get => startSizeX.scalar; set => startSizeX = startSizeX.WithScalar(value); }
            public float startSizeYMultiplier { get => startSizeY.scalar; set => startSizeY = startSizeY.WithScalar(value); }
            public float startSizeZMultiplier { get => startSizeZ.scalar; set => startSizeZ = startSizeZ.WithScalar(value); }
        }

        public struct EmissionModule
        {
            const string M = "emission";
            readonly ParticleSystem ps;

            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

            public MinMaxCurve rateOverTime { get => ps.Get(M, new MinMaxCurve(10f)); set => ps.Set(M, value); }
            public MinMaxCurve rateOverDistance { get => ps.Get(M, new MinMaxCurve(0f)); set => ps.Set(M, value); }
            public int burstCount => ps.Get(M, new Burst[0], "bursts").Length;
            public void SetBursts(Burst[] bursts) => ps.Set(M, (Burst[])bursts.Clone(), "bursts");
        }

        public struct ShapeModule
        {
            const string M = "shape";
            readonly ParticleSystem ps;

            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.Get(M, true); set => ps.Set(M, value); }
            public ParticleSystemShapeType shapeType { get => ps.Get(M, ParticleSystemShapeType.Cone); set => ps.Set(M, value); }
            public float angle { get => ps.Get(M, 25f); set => ps.Set(M, value); }
            public float radius { get => ps.Get(M, 1f); set => ps.Set(M, value); }
            public float radiusThickness { get => ps.Get(M, 1f); set => ps.Set(M, value); }
            public float randomDirectionAmount { get => ps.Get(M, 0f); set => ps.Set(M, value); }
            public Vector3 position { get => ps.Get(M, Vector3.zero); set => ps.Set(M, value); }
            public Vector3 rotation { get => ps.Get(M, Vector3.zero); set => ps.Set(M, value); }
            public Vector3 scale { get => ps.Get(M, Vector3.one); set => ps.Set(M, value); }
            public Mesh mesh { get => ps.Get<Mesh>(M, null); set => ps.Set(M, value); }
            public MeshRenderer meshRenderer { get => ps.Get<MeshRenderer>(M, null); set => ps.Set(M, value); }
            public ParticleSystemMeshShapeType meshShapeType { get => ps.Get(M, ParticleSystemMeshShapeType.Vertex); set => ps.Set(M, value); }
        }

        public struct ColorOverLifetimeModule
        {
            const string M = "colorOverLifetime";
            readonly ParticleSystem ps;

            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.Get(M, false); set => ps.Set(M, value); }
            public MinMaxGradient color { get => ps.Get(M, new MinMaxGradient(Color.white)); set => ps.Set(M, value); }
        }

        public struct SizeOverLifetimeModule
        {
            const string M = "sizeOverLifetime";
            readonly ParticleSystem ps;

            internal SizeOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.Get(M, false); set => ps.Set(M, value); }
            public MinMaxCurve size { get => ps.Get(M, new MinMaxCurve(1f)); set => ps.Set(M, value); }
        }

        public struct VelocityOverLifetimeModule
        {
            const string M = "velocityOverLifetime";
            readonly ParticleSystem ps;

            internal VelocityOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.Get(M, false); set => ps.Set(M, value); }
            public ParticleSystemSimulationSpace space { get => ps.Get(M, ParticleSystemSimulationSpace.Local); set => ps.Set(M, value); }
            public MinMaxCurve x { get => ps.Get(M, new MinMaxCurve(0f)); set => ps.Set(M, value); }
            public MinMaxCurve y { get => ps.Get(M, new MinMaxCurve(0f)); set => ps.Set(M, value); }
            public MinMaxCurve z { get => ps.Get(M, new MinMaxCurve(0f)); set => ps.Set(M, value); }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            const string M = "limitVelocityOverLifetime";
            readonly ParticleSystem ps;

            internal LimitVelocityOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.Get(M, false); set => ps.Set(M, value); }
            public MinMaxCurve limit { get => ps.Get(M, new MinMaxCurve(1f)); set => ps.Set(M, value); }
            public MinMaxCurve drag { get => ps.Get(M, new MinMaxCurve(0f)); set => ps.Set(M, value); }
            public bool multiplyDragByParticleSize { get => ps.Get(M, true); set => ps.Set(M, value); }
            public bool multiplyDragByParticleVelocity { get => ps.Get(M, false); set => ps.Set(M, value); }
        }

        public struct NoiseModule
        {
            const string M = "noise";
            readonly ParticleSystem ps;

            internal NoiseModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.Get(M, false); set => ps.Set(M, value); }
            public bool damping { get => ps.Get(M, true); set => ps.Set(M, value); }
            public float frequency { get => ps.Get(M, 0.5f); set => ps.Set(M, value); }
            public MinMaxCurve scrollSpeed { get => ps.Get(M, new MinMaxCurve(0f)); set => ps.Set(M, value); }
            public MinMaxCurve strength { get => ps.Get(M, new MinMaxCurve(1f)); set => ps.Set(M, value); }
        }

        public struct RotationOverLifetimeModule
        {
            const string M = "rotationOverLifetime";
            readonly ParticleSystem ps;

            internal RotationOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.Get(M, false); set => ps.Set(M, value); }
            public MinMaxCurve z { get => ps.Get(M, new MinMaxCurve(0f)); set => ps.Set(M, value); }
        }

        public struct TextureSheetAnimationModule
        {
            const string M = "textureSheetAnimation";
            readonly ParticleSystem ps;

            internal TextureSheetAnimationModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.Get(M, false); set => ps.Set(M, value); }
            public ParticleSystemAnimationMode mode { get => ps.Get(M, ParticleSystemAnimationMode.Grid); set => ps.Set(M, value); }
            public ParticleSystemAnimationType animation { get => ps.Get(M, ParticleSystemAnimationType.WholeSheet); set => ps.Set(M, value); }
            public ParticleSystemAnimationRowMode rowMode { get => ps.Get(M, ParticleSystemAnimationRowMode.Custom); set => ps.Set(M, value); }
            public int numTilesX { get => ps.Get(M, 1); set => ps.Set(M, value); }
            public int numTilesY { get => ps.Get(M, 1); set => ps.Set(M, value); }
            public int rowIndex { get => ps.Get(M, 0); set => ps.Set(M, value); }
            public int cycleCount { get => ps.Get(M, 1); set => ps.Set(M, value); }
            public MinMaxCurve frameOverTime { get => ps.Get(M, new MinMaxCurve(1f, Linear)); set => ps.Set(M, value); }
            public MinMaxCurve startFrame { get => ps.Get(M, new MinMaxCurve(0f)); set => ps.Set(M, value); }
            public float frameOverTimeMultiplier { get => frameOverTime.scalar; set => frameOverTime = frameOverTime.WithScalar(value); }
            public float startFrameMultiplier { get => startFrame.scalar; set => startFrame = startFrame.WithScalar(value); }

            static AnimationCurve Linear => new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public ParticleSystemSortMode sortMode { get; set; }
        public Mesh mesh { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
    }
}
