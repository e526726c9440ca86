/*
 * Spawn builds a standalone GameObject at the hit point. It gets a one-shot particle burst only
 * when the fire material exists, and a point light only when axeImpactLight is positive. Update
 * then ages the object each frame, fading the light linearly to zero over flashSeconds and
 * destroying the whole object once age passes lifeSeconds. Spawn returns nothing, so the timed
 * destroy in Update is what removes the object.
 */
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    // A short burst of flames, with a fading point light, where the axe hits.
    // Destroys itself after lifeSeconds.
    public class AxeImpactBurst : MonoBehaviour
    {
        /// <summary>
        /// Stays null when Spawn adds no light, which is why Update checks it before fading.
        /// </summary>
        private Light flash;
        private float age;
        /// <summary>
        /// At an age of 0.165 s the light is at half of axeImpactLight, and from 0.33 s on it is at
        /// zero.
        /// </summary>
        private const float flashSeconds = 0.33f;

        /// <summary>
        /// Longer than any flame can live (at most 0.7 s, all emitted at time 0), so the particles
        /// are gone before the object is destroyed.
        /// </summary>
        private const float lifeSeconds = 2f;

        public static void Spawn(Vector3 at)
        {
            Material fireMaterial = ElementalistModel.FireMaterial;
            GameObject go = new GameObject("AxeImpactBurst");
            go.transform.position = at;
            AxeImpactBurst burst = go.AddComponent<AxeImpactBurst>();

            if (fireMaterial)
            {
                // A quick spray the flames rise and fade out of, drawn as
                // billboards with the fire material.
                ParticleSystem ps = go.AddComponent<ParticleSystem>();
                // Stopped before it's configured.
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                // Non-looping with a 0.1 s duration, the system plays once and emits only the
                // single burst set below.
                ParticleSystem.MainModule main = ps.main;
                main.loop = false;
                main.playOnAwake = false;
                main.duration = 0.1f;
                // Each flame lives a random 0.35 to 0.7 s.
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.35f, 0.7f);
                main.startSpeed = new ParticleSystem.MinMaxCurve(
                    ElementalistModel.axeImpactFlameSpeed * 0.4f, ElementalistModel.axeImpactFlameSpeed);
                main.startSize = new ParticleSystem.MinMaxCurve(
                    ElementalistModel.axeImpactFlameSize * 0.5f, ElementalistModel.axeImpactFlameSize);
                main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                main.startColor = new ParticleSystem.MinMaxGradient(
                    new Color(1f, 0.85f, 0.35f), new Color(1f, 0.45f, 0.1f));
                // Flames rise: they start at the impact and fade out as they climb.
                main.gravityModifier = -0.3f;
                // World space leaves each flame where it was emitted instead of carrying it with
                // the object.
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                main.maxParticles = 200;

                ParticleSystem.EmissionModule emission = ps.emission;
                emission.rateOverTime = 0f;
                // Continuous emission is off and every flame is emitted at once at time 0. The
                // count is cast to short, and maxParticles caps it at 200.
                emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)ElementalistModel.axeImpactFlames) });

                // A cone through the hit, tipped to the vertical.
                ParticleSystem.ShapeModule shape = ps.shape;
                shape.shapeType = ParticleSystemShapeType.Cone;
                shape.angle = 75f;
                shape.radius = 0.15f;
                // -90° about x turns the cone's axis from forward to up, so flames spread up to
                // 75° from the vertical.
                shape.rotation = new Vector3(-90f, 0f, 0f);

                ParticleSystem.SizeOverLifetimeModule size = ps.sizeOverLifetime;
                size.enabled = true;
                // Each flame shrinks linearly to nothing, so halfway through its life it is at
                // half its start size.
                size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                    new Keyframe(0f, 1f), new Keyframe(1f, 0f)));

                ParticleSystem.ColorOverLifetimeModule color = ps.colorOverLifetime;
                color.enabled = true;
                Gradient g = new Gradient();
                g.SetKeys(
                    new[]
                    {
                        new GradientColorKey(new Color(1f, 0.9f, 0.4f), 0f),
                        new GradientColorKey(new Color(1f, 0.4f, 0.08f), 0.5f),
                        new GradientColorKey(new Color(0.7f, 0.1f, 0.03f), 1f),
                    },
                    new[]
                    {
                        new GradientAlphaKey(1f, 0f),
                        new GradientAlphaKey(0.8f, 0.5f),
                        new GradientAlphaKey(0f, 1f),
                    });
                color.color = new ParticleSystem.MinMaxGradient(g);

                // Adding a ParticleSystem also adds this renderer, so it is fetched here rather
                // than added.
                ParticleSystemRenderer renderer = go.GetComponent<ParticleSystemRenderer>();
                renderer.sharedMaterial = fireMaterial;
                renderer.renderMode = ParticleSystemRenderMode.Billboard;

                ps.Play();
            }

            if (ElementalistModel.axeImpactLight > 0f)
            {
                burst.flash = go.AddComponent<Light>();
                burst.flash.type = LightType.Point;
                burst.flash.color = new Color(1f, 0.5f, 0.15f);
                burst.flash.range = 4f;
                burst.flash.intensity = ElementalistModel.axeImpactLight;
                // Moves the whole object so the light sits 0.3 units above the impact point.
                go.transform.position = at + Vector3.up * 0.3f;
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (flash)
            {
                // The fade is linear and clamped at zero. For example, an age of 0.1 gives 1 -
                // 0.1/0.33 ≈ 0.7 of axeImpactLight.
                flash.intensity = ElementalistModel.axeImpactLight * Mathf.Max(0f, 1f - age / flashSeconds);
            }
            if (age > lifeSeconds)
            {
                Destroy(gameObject);
            }
        }
    }
}
