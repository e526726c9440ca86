/*
 * A component that holds the vault pose after IncineratingVault ends, then blends it out and
 * removes itself. Begin gives each body one fresh instance, replacing any older one. Update raises
 * the floating die in step with the upward speed. FixedUpdate keeps the pose for at least
 * PoseMinTime. After that, it keeps the pose while the character is airborne and rising faster
 * than vaultPoseUntilSpeed, up to vaultPoseMaxTime. OnDestroy resets the lift.
 */
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Axe
{
    public class VaultPose : MonoBehaviour
    {
        private RoR2.CharacterBody body;
        private Animator animator;
        private FloatingD20 d20;
        private float age;

        public static void Begin(RoR2.CharacterBody body, Animator animator)
        {
            if (!body || !animator)
            {
                return;
            }
            VaultPose existing = body.GetComponent<VaultPose>();
            if (existing)
            {
                // Removing the old instance leaves only one pose tracker per body.
                Destroy(existing);
            }
            VaultPose pose = body.gameObject.AddComponent<VaultPose>();
            pose.body = body;
            pose.animator = animator;
            pose.d20 = animator.GetComponentInChildren<FloatingD20>();
        }

        private void Update()
        {
            RoR2.CharacterMotor motor = body ? body.characterMotor : null;
            if (d20 && motor)
            {
                // The rise is upward speed over launch speed, clamped to 0..1. For example, 15 /
                // 30 gives 0.5, and falling gives 0.
                float rise = Mathf.Clamp01(motor.velocity.y / IncineratingVault.upwardSpeed);
                d20.extraLiftRadii = FireAxeSkills.vaultHeadLift / 0.155f * rise;
            }
        }

        private void OnDestroy()
        {
            if (d20)
            {
                d20.extraLiftRadii = 0f;
            }
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            RoR2.CharacterMotor motor = body ? body.characterMotor : null;
            bool risingAirborne = motor && !motor.isGrounded && motor.velocity.y > FireAxeSkills.vaultPoseUntilSpeed;
            // Returning early keeps the pose. With a minimum of 0.25, the pose is always held at
            // least 0.25 s, and longer only while rising, up to the maximum time.
            if (age < PoseMinTime || (risingAirborne && age < FireAxeSkills.vaultPoseMaxTime))
            {
                return;
            }
            const string layerName = "FullBody, Override";
            int layerIndex = animator ? animator.GetLayerIndex(layerName) : -1;
            // The cross-fade happens only when AxeVault is the current, settled state, so another
            // animation that has already taken the layer is not interrupted.
            if (layerIndex >= 0 && !animator.IsInTransition(layerIndex)
                && animator.GetCurrentAnimatorStateInfo(layerIndex).IsName("AxeVault"))
            {
                animator.CrossFadeInFixedTime("BufferEmpty", 0.25f, layerIndex);
            }
            // The component removes itself after one check past the hold time, whether or not it
            // cross-faded.
            Destroy(this);
        }

        private const float PoseMinTime = 0.25f;
    }
}
