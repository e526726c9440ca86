/*
 * Builds two looping fire particle jets on a character model, one per side, rising from the
 * shoulders. Create finds the chest bone and each side's pair of arm bones by name, derives a
 * shoulder point and a direction that leans up, outward and back, and parents a new object under
 * the chest. Jet then sets up the particle system on that object. Create returns an empty array
 * when the model, the fire material or the chest bone is missing. A side whose arm bones aren't
 * found is skipped, so the result holds zero, one or two spikes.
 */
using System.Collections.Generic;
using System.Linq;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    // Two burning shoulder spikes, parented to the chest bone and aimed up, out to each side
    // and back.
    public static class AuraSpikes
    {
        public static GameObject[] Create(Transform model)
        {
            Material fire = ElementalistModel.FireMaterial;
            if (!model || !fire) return new GameObject[0];
            // Passing true also collects inactive children, so bones under disabled objects are
            // still found. Each FirstOrDefault below takes the first Transform with a matching
            // name.
            Transform[] all = model.GetComponentsInChildren<Transform>(true);
            Transform chest = all.FirstOrDefault(t => t.name == "chest");
            if (!chest)
            {
                Log.Error("Aura spikes: no chest bone");
                return new GameObject[0];
            }

            // The model's up is read once and used two ways: as the lift, and as the plane that
            // the outward and back directions are flattened onto. Both leans are therefore
            // measured against the model's vertical, not the world's.
            Vector3 up = model.up;
            List<GameObject> spikes = new List<GameObject>();
            string[] sides = new string[] { "l", "r" };
            for (int s = 0; s < sides.Length; s++)
            {
                string side = sides[s];
                Transform upper = all.FirstOrDefault(t => t.name == "upper_arm." + side);
                Transform lower = all.FirstOrDefault(t => t.name == "lower_arm." + side);
                if (!upper || !lower) continue;
                // The shoulder point sits at the fraction shoulderAt of the way from the upper arm
                // bone to the lower arm bone. 0 gives the upper bone and 1 gives the lower.
                Vector3 shoulder = Vector3.Lerp(upper.position, lower.position, ShoulderJoints.shoulderAt);
                // Flattening chest-to-shoulder onto the up plane makes the two sides point in
                // opposite horizontal directions. If a shoulder sits straight above the chest,
                // Unity's normalized returns a zero vector and that spike gets no sideways lean.
                Vector3 outward = Vector3.ProjectOnPlane(shoulder - chest.position, up).normalized;
                Vector3 back = -Vector3.ProjectOnPlane(model.forward, up).normalized;
                // Out to the side and back to the rear: the plume stands apart from the roots.
                Vector3 dir = (up + outward * FireSwordSkills.auraSpikeOutward + back * FireSwordSkills.auraSpikeBack).normalized;
                GameObject spike = new GameObject("AuraSpike." + side);
                spike.transform.SetParent(chest, true);
                spike.transform.position = shoulder + up * FireSwordSkills.auraSpikeLift;
                // LookRotation turns the object's local +Z along dir, which is the cone axis that
                // Jet emits along.
                spike.transform.rotation = Quaternion.LookRotation(dir, -outward);   // aura angle, roll from the model
                // Parented under the chest, so its scale stacks on the chest's scale; divide it out
                // back to world size.
                spike.transform.localScale = new Vector3(1f / chest.lossyScale.x, 1f / chest.lossyScale.y, 1f / chest.lossyScale.z);
                // The jet is configured before the spike is added to the result. Because the spike
                // is parented under the chest bone, it is destroyed along with that hierarchy.
                Jet(spike, fire); spikes.Add(spike);
            }
            return spikes.ToArray();
        }

        // One jet of stretched particles filling a narrow cone, tapering from the root to a
        // point at the tip.
        private static void Jet(GameObject go, Material fire)
        {
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // A newly added system may already be playing. Stopping and clearing it first means
            // the modules are set on an idle system, and the Play call at the end starts it fresh.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            float length = FireSwordSkills.auraSpikeLength;
            float life = 0.22f;
            // Speed is picked so a particle covers about the spike length over its life. For
            // example, if auraSpikeLength were 1.1, speed would be 5 m/s. Lifetimes of 0.176–0.242
            // s and speeds of 4.25–5 m/s then give travel of roughly 0.75–1.21 m.
            float speed = length / life;
            var main = ps.main;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.80f, life * 1.10f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.85f, speed);
            main.startSize = new ParticleSystem.MinMaxCurve(FireSwordSkills.auraSpikeWidth * 0.7f, FireSwordSkills.auraSpikeWidth * 1f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.startColor = Color.white;
            // Local simulation keeps emitted particles attached to the moving chest instead of
            // trailing behind in world space.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            // Hierarchy scaling applies the transform scale to the particles, including the
            // inverse chest scale that Create set.
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            // About rate × 0.242 particles are alive at once, so this cap only binds above roughly
            // 1240 particles per second.
            main.maxParticles = 300;
            var em = ps.emission;
            em.rateOverTime = FireSwordSkills.auraSpikeRate;

            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 4f;                                                // +forward is the cone axis
            // A base radius of 15% of the particle width keeps the root of the jet narrow.
            shape.radius = FireSwordSkills.auraSpikeWidth * 0.15f;

            var size = ps.sizeOverLifetime;
            size.enabled = true;
            // Size multiplier over each particle's life: full at birth, 55% at 60% of life, and
            // zero at death.
            size.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 1f), new Keyframe(0.6f, 0.55f), new Keyframe(1f, 0f)));   // taper to the point

            Gradient fade = new Gradient();
            // The colour runs from pale yellow through orange to deep red, and alpha falls to
            // zero. Both multiply the white start colour.
            fade.SetKeys(
                new GradientColorKey[] { new GradientColorKey(new Color(1f, 0.95f, 0.7f), 0f), new GradientColorKey(new Color(1f, 0.55f, 0.12f), 0.35f), new GradientColorKey(new Color(0.85f, 0.15f, 0.03f), 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.9f, 0.6f), new GradientAlphaKey(0f, 1f) });
            var color = ps.colorOverLifetime;
            color.enabled = true;
            color.color = new ParticleSystem.MinMaxGradient(fade);

            var rend = go.GetComponent<ParticleSystemRenderer>();
            rend.sharedMaterial = fire;
            // In Stretch mode each particle is drawn along its velocity, with its length set by
            // lengthScale times its size plus velocityScale times its speed.
            rend.renderMode = ParticleSystemRenderMode.Stretch;
            rend.velocityScale = 0.04f;
            rend.lengthScale = 1.5f;
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            ps.Play();
        }
    }
}
