/*
 * OnEnable builds a looping particle system, once per sword, parented to the sword and emitting
 * from the surface of the sword's MeshRenderer. The flames drift straight up in world space and
 * fade in and out over their life. When swordFlameLight is positive, it also adds a point light at
 * the centre of the mesh bounds. The flames field records that setup has run, so later enables
 * after a deactivation skip it and keep the child objects already built.
 */
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    // Flames over the sword: burning all along the blade, emitted from the
    // sword's own mesh, with an optional light at the blade's middle.
    public class SwordFlames : MonoBehaviour
    {
        /// <summary>
        /// Holds the child with the particle system. It is non-null only after a successful setup,
        /// and OnEnable uses it as its guard.
        /// </summary>
        private GameObject flames;

        private void OnEnable()
        {
            // Once per sword, not once per activation of it: the sword is
            // deactivated and re-enabled, which would otherwise add another
            // set of flames each time.
            if (flames || !ElementalistModel.swordFlames)
            {
                // With swordFlames off nothing is built and flames stays null, so every later
                // enable checks again.
                return;
            }
            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            Material material = ElementalistModel.FireMaterial;
            if (!meshRenderer || !material)
            {
                // A failed lookup also leaves flames null, so this error is logged again on each
                // enable.
                Log.Error("SwordFlames: no sword mesh or no fire material; the sword won't burn");
                return;
            }

            flames = new GameObject("SwordFlames");
            // Same layer as the sword, so layer-based camera culling treats the flames like the
            // sword.
            flames.layer = gameObject.layer;
            // Passing false keeps an identity local transform, so the system sits at the sword's
            // origin.
            flames.transform.SetParent(transform, false);

            ParticleSystem ps = flames.AddComponent<ParticleSystem>();
            // Stopped before it's configured.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = ps.main;
            // Looping with playOnAwake, so the burning carries on for as long as the sword stays
            // active.
            main.loop = true;
            main.playOnAwake = true;
            main.duration = 1f;
            // Lifetimes vary by ±30%, so a swordFlameLife of 1 gives 0.7 to 1.3 s.
            main.startLifetime = new ParticleSystem.MinMaxCurve(
                ElementalistModel.swordFlameLife * 0.7f, ElementalistModel.swordFlameLife * 1.3f);
            main.startSpeed = 0f; // They don't fly off: they burn in place and rise
            main.startSize = new ParticleSystem.MinMaxCurve(
                ElementalistModel.swordFlameSize * 0.6f, ElementalistModel.swordFlameSize * 1.4f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(1f, 0.85f, 0.35f), new Color(1f, 0.5f, 0.1f));
            // World space leaves flames behind as the sword swings, and together with
            // rateOverDistance below they form a trail.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy; // Grows with the sword model
            main.maxParticles = 300;

            ParticleSystem.EmissionModule emission = ps.emission;
            emission.rateOverTime = ElementalistModel.swordFlameRate;
            // Adds flames for each unit the emitter travels, on top of the steady rate.
            emission.rateOverDistance = ElementalistModel.swordFlameTrail;

            // The surface of the sword's own mesh, so the flame hugs the blade.
            ParticleSystem.ShapeModule shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.MeshRenderer;
            shape.meshRenderer = meshRenderer;
            // Emits from points on the mesh's triangles, which spreads the flames over the blade's
            // surface.
            shape.meshShapeType = ParticleSystemMeshShapeType.Triangle;

            ParticleSystem.VelocityOverLifetimeModule velocity = ps.velocityOverLifetime;
            velocity.enabled = true;
            // World-space velocity keeps the rise pointing up however the sword is turned. With x
            // and z at zero, flames move only along y.
            velocity.space = ParticleSystemSimulationSpace.World;
            velocity.x = new ParticleSystem.MinMaxCurve(0f, 0f);
            velocity.y = new ParticleSystem.MinMaxCurve(
                ElementalistModel.swordFlameRise * 0.6f, ElementalistModel.swordFlameRise * 1.2f);
            velocity.z = new ParticleSystem.MinMaxCurve(0f, 0f);

            ParticleSystem.SizeOverLifetimeModule size = ps.sizeOverLifetime;
            size.enabled = true;
            // Flames start at 60% size, swell to full size by 20% of their life, then shrink to
            // nothing.
            size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.6f), new Keyframe(0.2f, 1f), new Keyframe(1f, 0f)));

            ParticleSystem.ColorOverLifetimeModule color = ps.colorOverLifetime;
            color.enabled = true;
            Gradient gradient = new Gradient();
            // Alpha starts at 0 and reaches 1 by 12% of life, so new flames fade in instead of
            // popping. It then drops to 0.8 at 60% and fades out by the end.
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(1f, 0.9f, 0.4f), 0f),
                    new GradientColorKey(new Color(1f, 0.45f, 0.08f), 0.45f),
                    new GradientColorKey(new Color(0.8f, 0.12f, 0.03f), 1f),
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(1f, 0.12f),
                    new GradientAlphaKey(0.8f, 0.6f),
                    new GradientAlphaKey(0f, 1f),
                });
            color.color = new ParticleSystem.MinMaxGradient(gradient);

            ParticleSystemRenderer renderer = flames.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = material;
            // Flames face the camera.
            renderer.renderMode = ParticleSystemRenderMode.Billboard;

            if (ElementalistModel.swordFlameLight > 0f)
            {
                // A light at the middle of the sword's mesh, so it lights the
                // whole blade
                GameObject lightObj = new GameObject("SwordFlamesLight");
                // Parented to the sword, not to the flames object.
                lightObj.transform.SetParent(transform, false);
                MeshFilter mf = GetComponent<MeshFilter>();
                // Falls back to 0.55 units along the sword's local y when the mesh can't be read.
                lightObj.transform.localPosition = mf && mf.sharedMesh
                    ? mf.sharedMesh.bounds.center
                    : new Vector3(0f, 0.55f, 0f);
                Light light = lightObj.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(1f, 0.5f, 0.15f);
                light.range = 2.5f;
                light.intensity = ElementalistModel.swordFlameLight;
            }

            // Restarts the system stopped above, now that its settings are in place.
            ps.Play();
        }
    }
}
