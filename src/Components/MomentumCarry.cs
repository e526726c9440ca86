using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    /// <summary>
    /// An impulse carried past the skill that made it: the body keeps at least the carried horizontal speed along its direction,
    /// decaying to nothing over the duration.
    /// </summary>
    public class MomentumCarry : MonoBehaviour
    {
        public static float defaultDuration = 0.5f;

        private CharacterMotor motor;
        private Vector3 direction;
        private float speed;
        private float duration;
        private float age;

        /// <summary>
        /// A direction and a magnitude, taken from the horizontal part of the velocity the skill ended with.
        /// </summary>
        public static void Begin(CharacterBody body, Vector3 velocity, float duration)
        {
            Vector3 flat = new Vector3(velocity.x, 0, velocity.z);
            // Horizontal speeds under 0.1 m/s and durations of zero or less are ignored.
            if (!body || !body.characterMotor || flat.sqrMagnitude < 0.01f || duration <= 0f) return;
            MomentumCarry component = body.GetComponent<MomentumCarry>();
            // One component per body: a new impulse replaces the old one and restarts the window.
            if (!component) component = body.gameObject.AddComponent<MomentumCarry>();
            component.motor = body.characterMotor;
            component.direction = flat.normalized;
            component.speed = flat.magnitude;
            component.duration = duration;
            component.age = 0f;
            component.enabled = true;
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (!motor || age >= duration)
            {
                // Only disabled, so the next Begin reuses the component.
                enabled = false;
                return;
            }
            // Straight-line decay from the carried speed down to zero at the end of the window, only ever adding forward speed on top
            // of what the body already has.
            float target = speed * (1f - age / duration);
            Vector3 velocity = motor.velocity;
            float along = Vector3.Dot(velocity, direction);
            // Only the part along the direction is raised; sideways and vertical speed are left
            // alone, and the body is never slowed.
            if (along < target) motor.velocity = velocity + direction * (target - along);
        }
    }
}
