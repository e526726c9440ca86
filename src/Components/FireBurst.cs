/*
 * Builds and runs a pooled fire-burst effect. Create assembles a prefab with three particle
 * systems (flames, embers and a flash), a point light, a screen shake and the game's effect
 * components, and stores their settings on a FireBurst. When the pool hands a copy out, OnReset
 * calls Begin with the radius taken from the effect data's scale; if no reset arrives, Update does
 * so after three frames. Begin resizes and replays the systems and throws the particles outward by
 * hand. Update then ages the burst, and Refresh fades the light out over time seconds.
 */
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    /// <summary>The flame wave's death: a solid flame dome that races out, dies down, sinks, and goes out on its own.</summary>
    public class FireBurst : MonoBehaviour
    {
        /// <summary>
        /// Radius used when the effect data gives no scale above 0.1, and the divisor for the
        /// particle-count scale in Begin.
        /// </summary>
        public float baseRadius = 3.5f;
        public float time = 0.45f;
        public float lightIntensity = 6f;
        /// <summary>
        /// Flame and ember counts at baseRadius; Begin multiplies them by radius over baseRadius,
        /// capped at maxCountScale.
        /// </summary>
        public int flameCount = 70;
        public int emberCount = 30;
        public float maxCountScale = 4f;

        public ParticleSystem flames;
        public ParticleSystem embers;
        public ParticleSystem flash;

        private const float flameReach = 0.8f;

        /// <summary>
        /// Embers aim past the dome's edge: 1.3 of the radius, reached over twice the time under
        /// the lighter drag.
        /// </summary>
        private const float emberReach = 1.3f;

        private const float flameDrag = 4f;

        private const float emberDrag = 2f;

        /// <summary>
        /// Shared by every burst, so only the first eight Begin calls in a session are logged.
        /// </summary>
        private static int logged;

        private Light glowLight;
        private EffectComponent effectComponent;
        private float age;
        private float radius;
        private bool started;
        /// <summary>
        /// Frames counted by Update while no reset has started the burst.
        /// </summary>
        private int waited;

        private void Awake()
        {
            glowLight = GetComponentInChildren<Light>();
            effectComponent = GetComponent<EffectComponent>();
            if (effectComponent) effectComponent.OnEffectComponentReset += OnReset;
        }

        private void OnDestroy()
        {
            if (effectComponent) effectComponent.OnEffectComponentReset -= OnReset;
        }

        /// <summary>A pooled effect waits until something takes it out of the pool.</summary>
        private void OnEnable()
        {
            // Cleared so a reused copy doesn't count as running, and the light stays dark until
            // Begin.
            started = false;
            waited = 0;
            if (glowLight) glowLight.enabled = false;
        }

        /// <summary>
        /// The effect pool wakes the copy with the spell's radius in its scale; a burst that has only just started is left as it is.
        /// </summary>
        private void OnReset(bool hasData)
        {
            // A second reset within 0.1 s of Begin is ignored, so the particles aren't cleared and
            // thrown twice.
            if (!hasData || started && age < 0.1f) return;
            float scale = effectComponent.effectData != null ? effectComponent.effectData.scale : 0f;
            Begin(scale > 0.1f ? scale : baseRadius);
        }

        private void Begin(float r)
        {
            started = true;
            age = 0f;
            radius = r;
            // Counts grow with the radius but stay between 1 and maxCountScale times: radius 7
            // with base 3.5 gives 2, so 140 flames and 60 embers, while radius 20 gives 4 rather
            // than 5.7.
            float scale = Mathf.Clamp(radius / baseRadius, 1f, maxCountScale);
            SetSize(flames, radius * 0.45f);
            SetSize(flash, radius * 1.2f);
            SetSize(embers, 0.25f * Mathf.Sqrt(scale));
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
            {
                // Clearing first drops anything left from the copy's last use before the systems
                // restart.
                system.Clear(true);
                system.Play(true);
            }

            // Start speed is chosen so the fastest flame covers 0.8 of the radius in `time` under
            // drag 4. Radius 3.5, time 0.45: 2.8 / 0.2087 ≈ 13.4 m/s. flameDrag and emberDrag are
            // the drag set in Create.
            Throw(flames, Mathf.RoundToInt(flameCount * scale), radius * flameReach / Travel(flameDrag, time), 0.15f * radius, 0.85f);
            // With radius 3.5, 4.55 over Travel(2, 0.9) ≈ 0.417 gives about 10.9 m/s; embers start
            // within a tenth of the radius and keep 60 to 100 percent of that speed.
            Throw(embers, Mathf.RoundToInt(emberCount * scale), radius * emberReach / Travel(emberDrag, time * 2f), 0.1f * radius, 0.6f);
            if (logged < 8)
            {
                logged++;
                Log.Info($"Fire burst: {radius:0.#} m radius, {Mathf.RoundToInt(flameCount * scale)} flames {radius * 0.45f:0.#} m across");
            }
            // Sets the light at once, at full intensity, rather than waiting for the next Update.
            Refresh();
        }

        private static float Travel(float drag, float t)
        {
            // Distance covered in t seconds by a particle starting at 1 m/s whose speed decays as
            // e^(-drag·t); dividing a wanted distance by it gives the start speed.
            return (1f - Mathf.Exp(-drag * t)) / drag;
        }

        private void Update()
        {
            if (!started)
            {
                // Fallback when no reset arrives: from the third frame the burst starts with
                // whatever scale the effect data holds, else baseRadius.
                if (++waited > 2)
                {
                    float scale = effectComponent && effectComponent.effectData != null ? effectComponent.effectData.scale : 0f;
                    Begin(scale > 0.1f ? scale : baseRadius);
                }
            }
            age += Time.deltaTime;
            Refresh();
        }

        private void Refresh()
        {
            if (!glowLight) return;
            float f = Mathf.Clamp01(age / time);
            glowLight.range = radius * 2.5f;
            // Quadratic fade: halfway through time the light is at a quarter of its intensity, 1.5
            // with intensity 6; its range follows the radius.
            glowLight.intensity = lightIntensity * (1f - f) * (1f - f);
            glowLight.enabled = f < 1f;
        }

        private static void SetSize(ParticleSystem system, float size)
        {
            if (!system) return;
            ParticleSystem.MainModule main = system.main;
            // Each particle picks its start size between 60 percent of size and size.
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f, size);
        }

        private void Throw(ParticleSystem system, int count, float speed, float start, float slowest)
        {
            if (!system) return;
            for (int i = 0; i < count; i++)
            {
                // Each particle flies straight out from the centre, starting up to start metres
                // along its own direction, so the dome begins as a small ball rather than a point.
                Vector3 dir = Random.onUnitSphere;
                // With applyShapeToPosition off, the emitter's shape doesn't move these hand-set
                // positions.
                system.Emit(new ParticleSystem.EmitParams
                {
                    applyShapeToPosition = false,
                    position = transform.position + dir * Random.Range(0f, start),
                    velocity = dir * speed * Random.Range(slowest, 1f)
                }, 1);
            }
        }

        public static GameObject Create(string name, Material fire, float baseRadius, float time, float lightIntensity, int flameCount, int emberCount, float maxCountScale, string sound)
        {
            GameObject source = new GameObject(name);
            // The empty object is cloned into a prefab and the scene original destroyed.
            GameObject burst = R2API.PrefabAPI.InstantiateClone(source, name, false);
            Object.Destroy(source);
            // The particle caps cover the largest count Begin can ask for plus 20: 70 flames with
            // a scale cap of 4 gives 300.
            int maxFlames = Mathf.CeilToInt(flameCount * maxCountScale) + 20;
            int maxEmbers = Mathf.CeilToInt(emberCount * maxCountScale) + 20;

            Gradient palette = new Gradient();
            palette.SetKeys(new GradientColorKey[]
            {
                new GradientColorKey(new Color(1f, 0.95f, 0.6f), 0f),
                new GradientColorKey(new Color(1f, 0.5f, 0.1f), 0.35f),
                new GradientColorKey(new Color(0.7f, 0.1f, 0.02f), 1f)
            }, new GradientAlphaKey[]
            {
                new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.9f, 0.5f), new GradientAlphaKey(0f, 1f)
            });

            ParticleSystem flames = ThermalVentSphere.Particles(burst, "BurstFlames", fire, time, baseRadius * 0.45f, palette, maxFlames);
            Drag(flames, flameDrag);
            ParticleSystem.SizeOverLifetimeModule size = flames.sizeOverLifetime;
            // Flames start at half size, reach full size 30 percent into their life and shrink to
            // 0.6.
            size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
            new Keyframe(0f, 0.5f), new Keyframe(0.3f, 1f), new Keyframe(1f, 0.6f)));

            ParticleSystem embers = ThermalVentSphere.Particles(burst, "BurstEmbers", fire, time * 2f, 0.25f, palette, maxEmbers);
            Drag(embers, emberDrag);
            ParticleSystem.MainModule emberMain = embers.main;
            // Embers fall under 0.6 gravity as the drag slows them, so they sag after the burst.
            emberMain.gravityModifier = 0.6f;

            Gradient white = new Gradient();
            white.SetKeys(new GradientColorKey[]
            {
                new GradientColorKey(new Color(1f, 0.98f, 0.9f), 0f),
                new GradientColorKey(new Color(1f, 0.6f, 0.15f), 1f)
            }, new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            ParticleSystem flash = ThermalVentSphere.Particles(burst, "BurstFlash", fire, time * 0.4f, baseRadius * 1.2f, white, 10, 6);
            ParticleSystem.SizeOverLifetimeModule flashSize = flash.sizeOverLifetime;
            // The flash grows from 0.3 to 1.2 of its start size over its short life.
            flashSize.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0f, 0.3f), new Keyframe(1f, 1.2f)));

            GameObject glow = new GameObject("BurstLight");
            glow.transform.SetParent(burst.transform, false);
            Light light = glow.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.55f, 0.18f);
            light.shadows = LightShadows.None;
            // Off in the prefab; Refresh switches it on while age is below time.
            light.enabled = false;

            FireBurst component = burst.AddComponent<FireBurst>();
            component.baseRadius = baseRadius;
            component.time = time;
            component.lightIntensity = lightIntensity;
            component.flameCount = flameCount;
            component.emberCount = emberCount;
            component.maxCountScale = maxCountScale;
            component.flames = flames;
            component.embers = embers;
            component.flash = flash;

            ShakeEmitter shake = burst.AddComponent<ShakeEmitter>();
            shake.shakeOnStart = true;
            shake.amplitudeTimeDecay = true;
            shake.duration = 0.3f;
            shake.radius = 30f;
            shake.scaleShakeRadiusWithLocalScale = false;
            shake.wave = new Wave { amplitude = 0.4f, frequency = 30f, cycleOffset = 0f };

            EffectComponent effect = burst.AddComponent<EffectComponent>();
            // The transform is not scaled; Begin reads effectData.scale as the radius instead.
            effect.applyScale = false;
            effect.soundName = sound;
            VFXAttributes attributes = burst.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;
            // Removed half a second after the embers' life of twice time.
            burst.AddComponent<DestroyOnTimer>().duration = time * 2f + 0.5f;

            return burst;
        }

        private static void Drag(ParticleSystem system, float drag)
        {
            ParticleSystem.LimitVelocityOverLifetimeModule limitVelocity = system.limitVelocityOverLifetime;
            limitVelocity.enabled = true;
            // A limit of 1000 m/s is far above the start speeds, so only the drag slows the
            // particles, regardless of their size and speed.
            limitVelocity.limit = new ParticleSystem.MinMaxCurve(1000f);
            limitVelocity.drag = new ParticleSystem.MinMaxCurve(drag);
            limitVelocity.multiplyDragByParticleSize = false;
            limitVelocity.multiplyDragByParticleVelocity = false;
        }
    }
}
