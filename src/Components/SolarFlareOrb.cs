/*
 * Hides a character's model and puts a glowing orb of flame in its place until End runs. Begin
 * adds the component to the body, Hide turns off the model's showing renderers and raises its
 * invisibility count, and Build parents a glow sphere, two orbiting moons, flame emitters and a
 * point light under the body. Update turns each moon's orbit plane every frame. End undoes the
 * hiding, frees the flame emitters to burn out in the world, and destroys the orb and the
 * component; OnDestroy calls it as well, and the ended flag stops the reversal from running twice.
 */
using System.Collections.Generic;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    // Solar Flare's body of flame: the character is hidden inside an orb — three
    // glowing spheres, two moons going around one, flame streaming off all of them.
    // Everything drawn reads ElementalistModel's fire materials, so a tuned flame is tuned here too.
    public class SolarFlareOrb : MonoBehaviour
    {
        private readonly List<Renderer> hidden = new List<Renderer>();
        private readonly List<Transform> orbits = new List<Transform>();
        private readonly List<ParticleSystem> allFlames = new List<ParticleSystem>();
        private RoR2.CharacterModel characterModel;
        private GameObject orb;
        private bool ended;

        // Hides the model and lights the orb on the body; End() reverses both.
        public static SolarFlareOrb Begin(CharacterBody body, Transform model)
        {
            SolarFlareOrb orb = body.gameObject.AddComponent<SolarFlareOrb>();
            orb.Hide(model);
            orb.Build(body);
            return orb;
        }

        private void Hide(Transform model)
        {
            // A missing model skips the hiding, but Begin still builds the orb.
            if (!model)
            {
                return;
            }

            // The invisibility count goes up here and down by one in End, so other effects holding
            // the model invisible keep their own share.
            characterModel = model.GetComponent<RoR2.CharacterModel>();
            if (characterModel)
            {
                characterModel.invisibilityCount++;
            }

            // Only renderers enabled right now are turned off and recorded, so End re-enables
            // exactly these and leaves any that something else had hidden still off.
            foreach (Renderer found in model.GetComponentsInChildren<Renderer>())
            {
                if (found.enabled)
                {
                    found.enabled = false;
                    hidden.Add(found);
                }
            }
        }

        // The orb and its moons move as one — each moon sits on its own tilted
        // orbit plane, which Update turns.
        private void Build(CharacterBody body)
        {
            orb = new GameObject("ElementalistSolarFlareOrb");
            orb.transform.SetParent(body.transform, false);
            // Parenting with worldPositionStays false and then setting the world position puts the
            // orb at the body's core, after which it follows the body.
            orb.transform.position = body.corePosition;

            float orbRadius = FireSwordSkills.solarFlareOrbRadius;
            Sphere(orb.transform, orbRadius);
            Flames(orb.transform, orbRadius,
                FireSwordSkills.solarFlareOrbFlames, FireSwordSkills.solarFlareOrbFlameSize);

            float moonRadius = FireSwordSkills.solarFlareMoonRadius;
            float orbit = FireSwordSkills.solarFlareMoonOrbit;
            for (int i = 0; i < 2; i++)
            {
                GameObject plane = new GameObject("Orbit" + i);
                plane.transform.SetParent(orb.transform, false);
                // For moon 1 the trailing 180° turn sends its (orbit, 0, 0) spot to (−orbit, 0, 0)
                // before the −35° tilt, so it starts half a turn round its own plane.
                plane.transform.localRotation = Quaternion.Euler(i == 0 ? 35f : -35f, i * 90f, 0f)
                                              * Quaternion.Euler(0f, i * 180f, 0f);

                GameObject satellite = new GameObject("Moon");
                satellite.transform.SetParent(plane.transform, false);
                // The moon sits at the orbit distance on the plane's local X, so turning the plane
                // carries it round.
                satellite.transform.localPosition = new Vector3(orbit, 0f, 0f);
                Sphere(satellite.transform, moonRadius);
                Flames(satellite.transform, moonRadius,
                    FireSwordSkills.solarFlareOrbFlames * 0.35f, FireSwordSkills.solarFlareOrbFlameSize * 0.45f);

                orbits.Add(plane.transform);
            }

            GameObject glow = new GameObject("Light");
            glow.transform.SetParent(orb.transform, false);
            Light light = glow.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.55f, 0.18f);
            light.range = 8f;
            light.intensity = FireSwordSkills.solarFlareOrbLight;
        }

        private void Update()
        {
            // Degrees this frame are 360 over the period times deltaTime; a 2 second period turns
            // 180° a second. The 0.05 floor keeps a zero or negative period from dividing by zero
            // or reversing the spin.
            float spin = 360f / Mathf.Max(0.05f, FireSwordSkills.solarFlareMoonPeriod) * Time.deltaTime;
            foreach (Transform plane in orbits)
            {
                if (plane)
                {
                    // Turning about the plane's own up axis keeps each moon inside its tilted
                    // plane.
                    plane.Rotate(Vector3.up, spin, Space.Self);
                }
            }
        }

        private static void Sphere(Transform parent, float radius)
        {
            Material glow = ElementalistModel.ElementGlowMaterial;
            if (!glow)
            {
                return;
            }

            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // Destroy takes effect at the end of the frame, and then the glow sphere has no
            // collider.
            Destroy(sphere.GetComponent<Collider>());
            sphere.name = "Glow";
            sphere.transform.SetParent(parent, false);
            // Unity's primitive sphere is 1 unit across, so scaling by twice the radius gives the
            // requested radius.
            sphere.transform.localScale = Vector3.one * (2f * radius);

            MeshRenderer meshRenderer = sphere.GetComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = glow;
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
        }

        private void Flames(Transform parent, float radius, float rate, float size)
        {
            Material fire = ElementalistModel.FireMaterial;
            // Without the fire material no emitter is made, so nothing joins allFlames for End to
            // free.
            if (!fire)
            {
                return;
            }

            GameObject holder = new GameObject("Flames");
            holder.transform.SetParent(parent, false);

            ParticleSystem flames = holder.AddComponent<ParticleSystem>();
            // Stopped and cleared before setup, as Unity will not change a system's duration while
            // it plays.
            flames.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = flames.main;
            main.loop = true;
            main.duration = 1f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.25f, 0.45f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.3f, 1.2f);
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f, size);
            main.startRotation = new ParticleSystem.MinMaxCurve(0, 360 * Mathf.Deg2Rad);
            main.startColor = Color.white;
            // World space leaves particles where they were emitted, so they trail behind a moving
            // orb and stay put when End unparents them.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 400;

            ParticleSystem.EmissionModule emission = flames.emission;
            emission.rateOverTime = rate;

            ParticleSystem.ShapeModule shape = flames.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            // A thickness of 0.2 emits from the outer fifth of the shell; for radius 1 that is
            // between 0.88 and 1.1 from the centre.
            shape.radius = radius * 1.1f;
            shape.radiusThickness = 0.2f;

            ParticleSystem.SizeOverLifetimeModule shrinking = flames.sizeOverLifetime;
            shrinking.enabled = true;
            // Each flame grows from 0.7 to full size by a quarter of its life, then shrinks to
            // nothing.
            shrinking.size = new ParticleSystem.MinMaxCurve(1f,
                new AnimationCurve(new Keyframe(0f, 0.7f), new Keyframe(0.25f, 1f), new Keyframe(1f, 0f)));

            ParticleSystem.ColorOverLifetimeModule glowing = flames.colorOverLifetime;
            glowing.enabled = true;
            Gradient heat = new Gradient();
            heat.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(1f, 0.92f, 0.5f), 0f),
                    new GradientColorKey(new Color(1f, 0.5f, 0.1f), 0.4f),
                    new GradientColorKey(new Color(0.8f, 0.12f, 0.03f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.1f),
                    new GradientAlphaKey(0.8f, 0.6f), new GradientAlphaKey(0f, 1f)
                });
            glowing.color = new ParticleSystem.MinMaxGradient(heat);

            ParticleSystemRenderer renderer = holder.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = fire;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;

            flames.Play();
            allFlames.Add(flames);
        }

        public void End()
        {
            if (ended)
            {
                return;
            }

            // Set first, because Destroy(this) below leads to OnDestroy calling End again.
            ended = true;
            if (characterModel)
            {
                characterModel.invisibilityCount--;
            }

            foreach (Renderer found in hidden)
            {
                if (found)
                {
                    found.enabled = true;
                }
            }
            hidden.Clear();

            if (orb)
            {
                // The flame particles are freed into the world and burn out on
                // their own.
                foreach (ParticleSystem flames in allFlames)
                {
                    if (flames)
                    {
                        // Detached keeping its world position, it stops emitting and is destroyed
                        // after 1 second, longer than the 0.45 second longest particle life, so
                        // live flames finish.
                        flames.transform.SetParent(null, true);
                        flames.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                        Destroy(flames.gameObject, 1f);
                    }
                }
                // Destroying the orb removes the spheres, moon planes and light with it; the
                // flames were already moved out.
                Destroy(orb);
            }
            Destroy(this);
        }

        private void OnDestroy()
        {
            End();
        }
    }
}
