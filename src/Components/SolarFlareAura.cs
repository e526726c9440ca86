using ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    /// <summary>
    /// The fiery aura of Solar Flare, also worn by Overheated Systems and Superheated Executioner:
    /// burning spikes off the shoulders and flames rising round the body. It runs on every
    /// instance and lasts while the body has the buff it was begun with; begun without one, it
    /// lasts as long as the empower window Solar Flare grants as it leaves it.
    /// </summary>
    public class SolarFlareAura : MonoBehaviour
    {
        /// <summary>
        /// Buffs reach other players a little after the aura starts, so it waits this long for
        /// the buff before going out for lack of it.
        /// </summary>
        public static float buffGrace = 0.5f;
        public static float flameRate = 40f;
        public static float flameLife = 0.5f;

        private CharacterBody body;
        private BuffDef buff;
        private GameObject[] spikes;
        private ParticleSystem flames;
        private float age;
        private bool ended;

        /// <summary>
        /// A second call for the same buff restarts the running aura instead of adding another.
        /// </summary>
        public static SolarFlareAura Begin(CharacterBody body, Transform model, float particleSize, BuffDef buff)
        {
            if (!body) return null;
            foreach (SolarFlareAura running in body.GetComponents<SolarFlareAura>())
            {
                if (running.buff == buff && !running.ended)
                {
                    running.age = 0f;
                    return running;
                }
            }

            SolarFlareAura aura = body.gameObject.AddComponent<SolarFlareAura>();
            aura.body = body;
            aura.buff = buff;
            aura.spikes = AuraSpikes.Create(model);
            aura.flames = aura.Flames(model ? model : body.transform, particleSize);
            return aura;
        }

        // Flames of particleSize rising off the body; without the fire material there are none.
        private ParticleSystem Flames(Transform holder, float particleSize)
        {
            Material fire = ElementalistModel.FireMaterial;
            if (!fire) return null;

            Gradient heat = new Gradient();
            heat.SetKeys(
                new[] { new GradientColorKey(new Color(1f, 0.92f, 0.5f), 0f), new GradientColorKey(new Color(1f, 0.5f, 0.1f), 0.4f), new GradientColorKey(new Color(0.8f, 0.12f, 0.03f), 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.6f, 0.2f), new GradientAlphaKey(0f, 1f) });
            ParticleSystem system = ThermalVentSphere.Particles(holder.gameObject, "SolarFlareAuraFlames", fire, flameLife, particleSize, heat, Mathf.CeilToInt(flameRate * flameLife) + 10, 0, flameRate);
            // Round the body's middle, drifting up.
            system.transform.position = body.corePosition;
            ParticleSystem.ShapeModule shape = system.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = body.radius;
            ParticleSystem.MainModule main = system.main;
            main.startSpeed = 1.5f;
            // Added to a live body, so it would not start by itself.
            system.Play();
            return system;
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            bool lasts = buff
                ? age < buffGrace || body.HasBuff(buff)
                : age < FireSwordSkills.solarFlareEmpowerDuration;
            if (!lasts) End();
        }

        private void End()
        {
            if (ended) return;
            ended = true;
            foreach (GameObject spike in spikes)
            {
                if (spike) Destroy(spike);
            }
            if (flames)
            {
                // Flames already rising burn out where they are.
                flames.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                Destroy(flames.gameObject, flameLife);
            }
            Destroy(this);
        }

        // The body may go first, taking the aura with it.
        private void OnDestroy()
        {
            End();
        }
    }
}
