using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    /// <summary>
    /// Thermal Vent's burst: a glowing ring that races out along the ground to the vent's radius,
    /// throwing flames off its edge under a flash of light. Also the particle-system helper the
    /// mod's fire effects are built from.
    /// </summary>
    public static class ThermalVentSphere
    {
        // How long each flame thrown off the ring lives.
        private const float flameLife = 0.4f;

        /// <summary>
        /// The effect prefab. It is spawned with the radius as its EffectData scale, and removes
        /// itself once the last flame has died.
        /// </summary>
        public static GameObject Create(Material fire, Material wave, float radius, float waveTime, float light, float thickness, float height, float glow, Color color, float flames, float flameSize)
        {
            GameObject source = new GameObject("ElementalistThermalVentEffect");
            GameObject effect = PrefabAPI.InstantiateClone(source, "ElementalistThermalVentEffect", false);
            Object.Destroy(source);

            // The mesh is made per spawned copy, since its shape follows that copy's radius.
            GameObject ring = new GameObject("Wave");
            ring.transform.SetParent(effect.transform, false);
            ring.AddComponent<MeshFilter>();
            MeshRenderer ringRenderer = ring.AddComponent<MeshRenderer>();
            ringRenderer.sharedMaterial = wave;
            ringRenderer.shadowCastingMode = ShadowCastingMode.Off;

            Gradient palette = new Gradient();
            palette.SetKeys(
                new[] { new GradientColorKey(new Color(1f, 0.92f, 0.5f), 0f), new GradientColorKey(color, 0.4f), new GradientColorKey(new Color(0.8f, 0.12f, 0.03f), 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.1f), new GradientAlphaKey(0.8f, 0.6f), new GradientAlphaKey(0f, 1f) });
            // Room for every flame the ring throws while it travels, all still alive at its end.
            int maxFlames = Mathf.CeilToInt(flames * waveTime) + 20;
            ParticleSystem flameSystem = Particles(effect, "WaveFlames", fire, flameLife, flameSize, palette, maxFlames);

            GameObject lightObject = new GameObject("Light");
            lightObject.transform.SetParent(effect.transform, false);
            Light flash = lightObject.AddComponent<Light>();
            flash.type = LightType.Point;
            flash.color = color;
            flash.shadows = LightShadows.None;

            Wave burst = effect.AddComponent<Wave>();
            burst.radius = radius;
            burst.waveTime = waveTime;
            burst.lightIntensity = light;
            burst.thickness = thickness;
            burst.height = height;
            burst.glow = glow;
            burst.flameRate = flames;
            burst.ring = ringRenderer;
            burst.flames = flameSystem;
            burst.flash = flash;

            // The scale is read as the radius, not applied to the transform.
            effect.AddComponent<EffectComponent>().applyScale = false;
            VFXAttributes attributes = effect.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;
            effect.AddComponent<DestroyOnTimer>().duration = waveTime + flameLife + 0.5f;
            return effect;
        }

        /// <summary>
        /// A particle system on a new child of parent, simulated in world space so what is emitted
        /// stays where it was put. It emits nothing by itself but burst particles when it plays and
        /// rate a second while it plays; everything else comes from Emit. Size and colour over
        /// lifetime are on, the colour following colorOverLifetime.
        /// </summary>
        public static ParticleSystem Particles(GameObject parent, string name, Material material, float lifetime, float startSize, Gradient colorOverLifetime, int maxParticles, int burst = 0, float rate = 0f)
        {
            GameObject holder = new GameObject(name);
            holder.transform.SetParent(parent.transform, false);
            ParticleSystem system = holder.AddComponent<ParticleSystem>();
            // A new system may already be playing, and its duration can't change while it does.
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = system.main;
            main.loop = rate > 0f;
            main.duration = lifetime;
            main.playOnAwake = true;
            main.startLifetime = lifetime;
            main.startSpeed = 0f;
            main.startSize = startSize;
            main.startColor = Color.white;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = maxParticles;

            ParticleSystem.EmissionModule emission = system.emission;
            emission.rateOverTime = rate;
            if (burst > 0) emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)burst) });

            // Emitted particles go where the caller puts them, or at the holder.
            ParticleSystem.ShapeModule shape = system.shape;
            shape.enabled = false;

            ParticleSystem.SizeOverLifetimeModule size = system.sizeOverLifetime;
            size.enabled = true;

            ParticleSystem.ColorOverLifetimeModule color = system.colorOverLifetime;
            color.enabled = true;
            color.color = new ParticleSystem.MinMaxGradient(colorOverLifetime);

            ParticleSystemRenderer renderer = holder.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = material;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            return system;
        }

        /// <summary>
        /// Runs one spawned burst: the ring eases out to the radius over waveTime, fading as it
        /// goes, while flames are thrown up and out off its edge and the light dies down.
        /// </summary>
        public class Wave : MonoBehaviour
        {
            private const int stations = 48;
            private static readonly int emPower = Shader.PropertyToID("_EmPower");

            public float radius = 15f;
            public float waveTime = 0.35f;
            public float lightIntensity = 8f;
            public float thickness = 0.9f;
            public float height = 0.3f;
            public float glow = 4f;
            public float flameRate = 2500f;
            public MeshRenderer ring;
            public ParticleSystem flames;
            public Light flash;

            private Mesh mesh;
            private readonly Vector3[] vertices = new Vector3[stations * 4];
            private MaterialPropertyBlock block;
            private float spawnRadius;
            private float age;
            private float flameDebt;

            private void Start()
            {
                EffectComponent effectComponent = GetComponent<EffectComponent>();
                float scale = effectComponent && effectComponent.effectData != null ? effectComponent.effectData.scale : 0f;
                spawnRadius = scale > 0f ? scale : radius;

                mesh = new Mesh { name = "ElementalistThermalVentWave" };
                Shape(0f);
                mesh.vertices = vertices;
                mesh.triangles = Triangles();
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                ring.GetComponent<MeshFilter>().sharedMesh = mesh;
                block = new MaterialPropertyBlock();
            }

            private void Update()
            {
                age += Time.deltaTime;
                float k = Mathf.Clamp01(age / waveTime);
                // Fast at first, slowing as it reaches the radius.
                float reach = spawnRadius * (1f - (1f - k) * (1f - k));

                ring.enabled = k < 1f;
                if (k < 1f)
                {
                    Shape(reach);
                    mesh.vertices = vertices;
                    mesh.RecalculateBounds();
                    block.SetFloat(emPower, glow * (1f - k));
                    ring.SetPropertyBlock(block);

                    // Fractions carry over, so low rates still emit.
                    flameDebt += flameRate * Time.deltaTime;
                    int count = (int)flameDebt;
                    flameDebt -= count;
                    for (int i = 0; i < count; i++)
                    {
                        float angle = Random.Range(0f, 2f * Mathf.PI);
                        Vector3 outward = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
                        flames.Emit(new ParticleSystem.EmitParams
                        {
                            applyShapeToPosition = false,
                            position = transform.position + outward * reach + Vector3.up * Random.Range(0f, height),
                            velocity = outward * Random.Range(1f, 4f) + Vector3.up * Random.Range(1f, 3f)
                        }, 1);
                    }
                }

                flash.range = Mathf.Max(1f, reach * 1.5f);
                flash.intensity = lightIntensity * (1f - k) * (1f - k);
                flash.enabled = k < 1f;
            }

            // Each station around the ring is a diamond: inner and outer edge on the ground
            // plane, top and bottom halfway between, thickness wide and height tall.
            private void Shape(float reach)
            {
                for (int i = 0; i < stations; i++)
                {
                    float angle = 2f * Mathf.PI * i / stations;
                    Vector3 outward = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
                    Vector3 outer = outward * reach;
                    Vector3 inner = outward * Mathf.Max(0f, reach - thickness);
                    Vector3 middle = (outer + inner) * 0.5f;
                    vertices[i * 4] = outer;
                    vertices[i * 4 + 1] = middle + Vector3.up * (0.5f * height);
                    vertices[i * 4 + 2] = inner;
                    vertices[i * 4 + 3] = middle - Vector3.up * (0.5f * height);
                }
            }

            // Four quads between each station and the next, closing round to the first.
            private static int[] Triangles()
            {
                int[] triangles = new int[stations * 4 * 6];
                int n = 0;
                for (int i = 0; i < stations; i++)
                {
                    int next = (i + 1) % stations;
                    for (int k = 0; k < 4; k++)
                    {
                        int a = i * 4 + k, b = i * 4 + (k + 1) % 4, c = next * 4 + k, d = next * 4 + (k + 1) % 4;
                        triangles[n++] = a;
                        triangles[n++] = c;
                        triangles[n++] = b;
                        triangles[n++] = b;
                        triangles[n++] = c;
                        triangles[n++] = d;
                    }
                }
                return triangles;
            }
        }
    }
}
