/*
 * A dash skill that drives the body along the flattened aim direction and hits whatever it passes
 * through, stopping early on a heavy target. OnEnter plays the pose, adds the armor buff on the
 * server, and builds one OverlapAttack that every tick reuses. Each authority tick steers, sets
 * the velocity and fires that attack. If a hit body is heavy, BounceBack throws the character back
 * and ends the state. The `direction` field links FixedUpdate and BounceBack, so the bounce always
 * goes opposite the last steered heading. OnExit hands the final velocity to MomentumCarry,
 * removes the buff and leaves the pose.
 */
using System.Collections.Generic;
using EntityStates;
using ElementalistMod.Modules;
using ElementalistMod.Modules.BaseStates;
using KinematicCharacterController;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Axe
{
    public class FieryCharge : BaseSkillState
    {
        /// <summary>
        /// Horizontal and vertical parts of the BounceBack velocity.
        /// </summary>
        public static float bounceBackSpeed = 10f;
        public static float bounceUpSpeed = 6f;

        /// <summary>
        /// Reused every tick and cleared before each Fire, so it only holds the current tick's
        /// hits.
        /// </summary>
        private readonly List<HurtBox> hits = new List<HurtBox>();
        private OverlapAttack attack;
        private Vector3 direction;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound("HenryRoll", gameObject);
            PlayCrossfade("FullBody, Override", "AxeCharge", FireAxeSkills.fieryChargePoseTime);

            Animator animator = GetModelAnimator();
            if (animator)
            {
                animator.SetFloat("AxeCharge.playbackRate", FireAxeSkills.fieryChargeRunSpeed);
            }
            if (NetworkServer.active)
            {
                characterBody.AddBuff(FireAxeSkills.fieryChargeArmorBuff);
            }

            // Built once on entry, so crit is rolled once and the whole charge either crits or
            // doesn't. Damage is the skill coefficient times damageStat at entry.
            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = FireAxeSkills.fieryChargeDamage * damageStat,
                procCoefficient = 1f,
                damageType = DamageTypeCombo.GenericUtility,
                hitEffectPrefab = ElementalistAssets.swordHitImpactEffect,
                pushAwayForce = 1000f,
                hitBoxGroup = FindHitBoxGroup("SwordGroup"),
                isCrit = RollCrit(),
                impactSound = ElementalistAssets.swordHitSoundEvent.index
            };
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority steers and attacks. Other instances play the pose and handle the
            // buff.
            if (!isAuthority)
            {
                return;
            }

            // The aim is flattened to the ground plane. If the aim is near vertical, the remainder
            // is tiny: aiming straight down leaves x and z near 0, its sqrMagnitude falls below
            // 0.0001, and the body's forward is used instead.
            direction = inputBank ? inputBank.aimDirection : transform.forward;
            direction.y = 0f;
            direction = direction.sqrMagnitude > 0.0001f ? direction.normalized : transform.forward;
            if (characterDirection)
            {
                characterDirection.forward = new Vector3(direction.x, 0f, direction.z);
            }
            if (characterMotor)
            {
                Vector3 velocity = direction * (moveSpeedStat * FireAxeSkills.fieryChargeSpeedMultiplier);
                // Upward motion is clamped to 0 so the charge can't climb, but falling is kept so
                // gravity still acts. For example, y = 3 becomes 0, while y = -5 stays -5.
                velocity.y = Mathf.Min(characterMotor.velocity.y, 0f);
                characterMotor.velocity = velocity;
            }

            hits.Clear();
            attack.Fire(hits);
            foreach (HurtBox hit in hits)
            {
                // The first heavy target ends the charge. The return skips the end check because
                // BounceBack has already queued the main state.
                if (hit && hit.healthComponent && IsHeavy(hit.healthComponent.body))
                {
                    BounceBack();
                    return;
                }
            }

            // The charge ends at its fixed duration, or earlier on a fresh primary press.
            if (fixedAge >= FireAxeSkills.fieryChargeDuration || (inputBank && inputBank.skill1.justPressed))
            {
                outer.SetNextStateToMain();
            }
        }

        private void LeavePose()
        {
            Animator animator = GetModelAnimator();
            // The layer is -1 when there is no animator or no such layer, and then the pose is
            // left alone.
            int layer = animator ? animator.GetLayerIndex("FullBody, Override") : -1;
            if (layer < 0)
            {
                return;
            }
            // During a transition the destination state is checked, so a charge pose that is still
            // blending in also counts.
            bool charging = animator.IsInTransition(layer)
                ? animator.GetNextAnimatorStateInfo(layer).IsName("AxeCharge")
                : animator.GetCurrentAnimatorStateInfo(layer).IsName("AxeCharge");
            if (charging)
            {
                // The cross-fade happens only while AxeCharge is playing, so a pose the next state
                // has already started is not cut off.
                PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);
            }
        }

        /// <summary>
        /// Mass comes from the character motor, or else the rigidbody, or else 0. A body with
        /// neither is never heavy.
        /// </summary>
        private static bool IsHeavy(CharacterBody body)
        {
            if (!body)
            {
                return false;
            }
            float mass = body.characterMotor ? body.characterMotor.mass : (body.rigidbody ? body.rigidbody.mass : 0f);
            return mass >= FireAxeSkills.HeavyMassThreshold;
        }

        private void BounceBack()
        {
            if (characterMotor)
            {
                // Ungrounding first keeps ground snapping from cancelling the upward part of the
                // bounce.
                characterMotor.Motor.ForceUnground();
                // With direction (1,0,0), the velocity becomes (-10, 6, 0).
                characterMotor.velocity = -direction * bounceBackSpeed + Vector3.up * bounceUpSpeed;
            }
            outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (isAuthority && characterMotor)
            {
                // This reads the velocity at exit, so after a bounce the bounce velocity is what
                // carries on.
                Survivors.Elementalist.Components.MomentumCarry.Begin(characterBody, characterMotor.velocity, Survivors.Elementalist.Components.MomentumCarry.defaultDuration);
            }
            if (NetworkServer.active)
            {
                characterBody.RemoveBuff(FireAxeSkills.fieryChargeArmorBuff);
            }
            LeavePose();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
