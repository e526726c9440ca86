using System.Linq;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    /// <summary>A fired crossbow bolt: a fire trail with a light flies from
    /// the loaded bolt's tip, and the loaded bolt is hidden until the reload
    /// time has passed.</summary>
    public class CrossbowShot : MonoBehaviour
    {
        /// <summary>Fires from the model's CrossbowBolt child, if it has a
        /// mesh.</summary>
        public static void Spawn(Transform modelTransform)
        {
            var locator = modelTransform ? modelTransform.GetComponentInChildren<ChildLocator>() : null;
            var loaded = locator ? locator.FindChild("CrossbowBolt") : null;
            var filter = loaded ? loaded.GetComponent<MeshFilter>() : null;
            // With no mesh there is no shot, and the loaded bolt stays visible.
            if (!filter || !filter.sharedMesh) return;
            // The shot starts at the tip of the bolt's mesh and flies along
            // the bolt's up axis.
            var bounds = filter.sharedMesh.bounds;
            // Top of the mesh bounds along local y, centred in x and z.
            var tip = loaded.TransformPoint(new Vector3(
                bounds.center.x, bounds.max.y, bounds.center.z));
            var direction = loaded.TransformDirection(Vector3.up).normalized;
            var go = new GameObject("CrossbowShot");
            go.transform.position = tip;
            var shot = go.AddComponent<CrossbowShot>();
            shot.velocity = direction * ElementalistModel.crossbowShotSpeed;
            shot.loaded = loaded;
            // Hidden here; Update shows it again once crossbowReloadSeconds have passed.
            loaded.gameObject.SetActive(false);
            shot.glow = AddFireTrail(go, 0.03f, ElementalistModel.crossbowShotLight);
        }

        /// <summary>Adds a looping world-space fire emitter and, for a
        /// positive light value, a point light; returns the light.</summary>
        public static Light AddFireTrail(GameObject go, float radius, float light)
        {
            var material = ElementalistModel.FireMaterial;
            if (material)
            {
                var fire = go.AddComponent<ParticleSystem>();
                // Stopped and cleared before setup; Play at the end starts it with the final
                // settings.
                fire.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var main = fire.main;
                main.loop = true;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.15f, 0.3f);
                main.startSpeed = 0f;
                main.startSize = new ParticleSystem.MinMaxCurve(0.12f, 0.25f);
                main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                main.startColor = new ParticleSystem.MinMaxGradient(
                    new Color(1.0f, 0.85f, 0.35f), new Color(1.0f, 0.45f, 0.10f));
                // World-space particles stay where they were emitted, so a moving object leaves a
                // trail.
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                main.maxParticles = 400;
                var emission = fire.emission;
                emission.rateOverTime = 60f;
                // Adds 12 particles per unit moved, on top of 60 per second.
                emission.rateOverDistance = 12f;
                var shape = fire.shape;
                shape.shapeType = ParticleSystemShapeType.Sphere;
                shape.radius = radius;
                var size = fire.sizeOverLifetime;
                size.enabled = true;
                // Each particle shrinks from full size to nothing over its life.
                size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                    new Keyframe(0f, 1f), new Keyframe(1f, 0f)));
                var renderer = go.GetComponent<ParticleSystemRenderer>();
                renderer.sharedMaterial = material;
                renderer.renderMode = ParticleSystemRenderMode.Billboard;
                fire.Play();
            }
            // A light value of zero or less gives no light and a null return.
            if (light <= 0f) return null;
            var glow = go.AddComponent<Light>();
            glow.type = LightType.Point;
            glow.color = new Color(1f, 0.5f, 0.15f);
            glow.range = 3f;
            glow.intensity = light;
            return glow;
        }

        Vector3 velocity;
        Transform loaded;
        Light glow;
        float age;

        void Update()
        {
            // The bolt flies for crossbowShotSeconds, then stops moving and stops emitting.
            age += Time.deltaTime;
            if (age < ElementalistModel.crossbowShotSeconds)
                transform.position += velocity * Time.deltaTime;
            else if (GetComponent<ParticleSystem>() is ParticleSystem fire && fire.isEmitting)
                fire.Stop(false, ParticleSystemStopBehavior.StopEmitting);  // live flames burn out
            // The light goes out when the flight ends.
            if (glow && age >= ElementalistModel.crossbowShotSeconds)
                glow.enabled = false;
            // The bolt is shown once and the reference dropped, so this runs only once; a bolt
            // destroyed elsewhere also reads as done.
            if (loaded && age >= ElementalistModel.crossbowReloadSeconds)
            {
                loaded.gameObject.SetActive(true);
                loaded = null;
            }
            // The 0.5 s margin outlasts the 0.3 s longest flame life. If the reload takes longer,
            // the object waits for it.
            if (age > ElementalistModel.crossbowShotSeconds + 0.5f
                && !loaded)  // trail finished, reload filled in
                Object.Destroy(gameObject);
        }
    }
}
