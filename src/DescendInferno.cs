/*
 * Builds a fire column of particles and an optional point light under a model's chest bone and
 * runs its life. Begin ends any burning column before making a new one, and the new column's start
 * may be held back a few frames for LateUpdate to trigger. End makes each column stop emitting,
 * after which Update dims its light and destroys it.
 */
using System.Linq;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    /// <summary>A fire column with a light on the model's chest bone.
    ///
    /// Starting a new column ends any that still burn; an ended column stops
    /// emitting, fades its light and removes itself.</summary>
    public class DescendInferno : MonoBehaviour
    {
        /// <summary>
        /// Frames still to wait before lighting; it reaches 0 when the column lights, and End sets
        /// -1 on a column that never lit.
        /// </summary>
        int startIn = 2;
        /// <summary>
        /// Negative while burning; from End on, the seconds since the column ended.
        /// </summary>
        float fading = -1f;
        ParticleSystem fire;
        Light glow;

        public static void Begin(Transform modelTransform, int delayFrames = 2)
        {
            // Ending first keeps a single burning column per model, even when no chest bone is
            // found below and nothing new is made.
            End(modelTransform);
            // The fire rides the model's chest bone.
            var host = modelTransform ? modelTransform.GetComponentsInChildren<Transform>(true).FirstOrDefault(
                t => t.name == "chest") : null;
            var material = ElementalistModel.FireMaterial;
            if (!host) return;
            // Parented to the chest, with the particles simulated in world space.
            var go = new GameObject("DescendInferno");
            // Passing false keeps the local position and rotation at zero, so the column sits on
            // the bone's origin.
            go.transform.SetParent(host, false);
            var inferno = go.AddComponent<DescendInferno>();
            inferno.startIn = delayFrames;
            if (material)
            {
                var fire = go.AddComponent<ParticleSystem>();
                // The new system is stopped and cleared before it is configured, and plays only
                // once set up, either here or from LateUpdate.
                fire.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var main = fire.main;
                main.loop = true;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 0.9f);
                main.startSpeed = 0f;
                main.startSize = new ParticleSystem.MinMaxCurve(
                    ElementalistModel.descendFireSize * 0.5f, ElementalistModel.descendFireSize);
                main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                main.startColor = new ParticleSystem.MinMaxGradient(
                    new Color(1.0f, 0.85f, 0.35f), new Color(1.0f, 0.45f, 0.10f));
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                // Shape scaling lets the hierarchy's scale change the emitter sphere but not the
                // particle sizes.
                main.scalingMode = ParticleSystemScalingMode.Shape;
                main.maxParticles = 2000;
                // The system keeps simulating even while it is off screen.
                main.cullingMode = ParticleSystemCullingMode.AlwaysSimulate;
                var emission = fire.emission;
                emission.rateOverTime = ElementalistModel.descendFireRate;
                // Distance-based emission adds flames as the chest moves, leaving a trail in world
                // space.
                emission.rateOverDistance = ElementalistModel.descendFireTrail;
                var shape = fire.shape;
                shape.shapeType = ParticleSystemShapeType.Sphere;
                shape.radius = ElementalistModel.descendFireRadius;
                // The column rises in world space.
                var velocity = fire.velocityOverLifetime;
                velocity.enabled = true;
                velocity.space = ParticleSystemSimulationSpace.World;
                velocity.x = new ParticleSystem.MinMaxCurve(0f, 0f);
                velocity.y = new ParticleSystem.MinMaxCurve(
                    ElementalistModel.descendFireRise * 0.6f, ElementalistModel.descendFireRise * 1.3f);
                velocity.z = new ParticleSystem.MinMaxCurve(0f, 0f);
                var size = fire.sizeOverLifetime;
                size.enabled = true;
                size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                    new Keyframe(0f, 0.7f), new Keyframe(0.25f, 1f), new Keyframe(1f, 0f)));
                // Pale yellow at birth, orange mid-life, red at death; alpha
                // rises within the first tenth and is gone at the end.
                var color = fire.colorOverLifetime;
                color.enabled = true;
                var gradient = new Gradient();
                gradient.SetKeys(
                    new[] {
                        new GradientColorKey(new Color(1f, 0.9f, 0.4f), 0f),
                        new GradientColorKey(new Color(1f, 0.45f, 0.08f), 0.45f),
                        new GradientColorKey(new Color(0.8f, 0.12f, 0.03f), 1f),
                    },
                    new[] {
                        new GradientAlphaKey(0f, 0f),
                        new GradientAlphaKey(1f, 0.1f),
                        new GradientAlphaKey(0.8f, 0.6f),
                        new GradientAlphaKey(0f, 1f),
                    });
                color.color = new ParticleSystem.MinMaxGradient(gradient);
                var renderer = go.GetComponent<ParticleSystemRenderer>();
                renderer.sharedMaterial = material;
                renderer.renderMode = ParticleSystemRenderMode.Billboard;
                inferno.fire = fire;
                if (delayFrames <= 0) fire.Play(true);
            }
            if (ElementalistModel.descendLight > 0f)
            {
                inferno.glow = go.AddComponent<Light>();
                inferno.glow.type = LightType.Point;
                inferno.glow.color = new Color(1f, 0.5f, 0.15f);
                inferno.glow.range = 8f;
                // A delayed column's light starts dark and is brought up when LateUpdate lights
                // the column.
                inferno.glow.intensity = delayFrames <= 0 ? ElementalistModel.descendLight : 0f;
            }
        }

        /// <summary>Any column still burning, fading ones excluded.</summary>
        public static bool Burning(Transform modelTransform)
        {
            // Columns still waiting out their delay count as burning, since only End sets fading.
            return modelTransform && modelTransform.GetComponentsInChildren<DescendInferno>(true)
                .Any(i => i.fading < 0f);
        }

        /// <summary>Ends every column on the model.</summary>
        public static void End(Transform modelTransform)
        {
            if (!modelTransform) return;
            foreach (var inferno in modelTransform.GetComponentsInChildren<DescendInferno>(true))
            {
                if (inferno.fading >= 0f) continue;  // already receding
                inferno.fading = 0f;
                // Setting -1 stops LateUpdate from ever lighting the column, and its light stays
                // at 0 because Update fades only a lit column.
                if (inferno.startIn > 0) inferno.startIn = -1;  // never started
                // Emission stops; the flames already burning die out.
                if (inferno.fire) inferno.fire.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        void LateUpdate()
        {
            // This counts down one frame per LateUpdate, so with delayFrames 2 the column lights
            // on the second call. A column ended first never lights.
            if (startIn > 0 && fading < 0f && --startIn == 0)
            {
                if (fire)
                {
                    // Clear followed by Play starts the emission from an empty system.
                    fire.Clear(true);
                    fire.Play(true);
                }
                if (glow) glow.intensity = ElementalistModel.descendLight;
            }
        }

        void Update()
        {
            if (fading < 0f) return;
            fading += Time.deltaTime;
            // The light fades linearly over half a second: at fading 0.25 it is at half of
            // descendLight, and from 0.5 on it is 0.
            if (glow && startIn == 0)
                glow.intensity = ElementalistModel.descendLight * Mathf.Max(0f, 1f - fading / 0.5f);
            // 1.5 s exceeds the longest particle lifetime of 0.9 s, so flames emitted before End
            // have died out before the object is removed.
            if (fading > 1.5f) Destroy(gameObject);
        }
    }
}
