/*
 * A vault that blasts enemies at the character's feet and launches the character upward. On entry
 * it plays the pose and starts a VaultPose on the body, which ends the pose later because this
 * state lasts only a fixed 0.3 s. Only the authority spawns the explosion effect, fires the blast
 * and sets the velocity. The duration is not scaled by attack speed.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Axe
{
    public class IncineratingVault : BaseSkillState
    {
        public static float duration = 0.3f;
        /// <summary>
        /// VaultPose also reads this speed to judge how fast the character is rising.
        /// </summary>
        public static float upwardSpeed = 30f;
        public static float knockbackForce = 1500f;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("FullBody, Override", "AxeVault", "AxeVault.playbackRate", FireAxeSkills.vaultPoseTime);
            // The pose outlives this short state, so VaultPose decides when to blend it out.
            VaultPose.Begin(characterBody, GetModelAnimator());

            if (isAuthority)
            {
                EffectManager.SpawnEffect(Elements.Fire.Sword.FireSwordSkills.explosionEffect, new EffectData
                {
                    origin = characterBody.footPosition,
                    scale = FireAxeSkills.incineratingVaultRadius
                }, true);
                // With no falloff, every target in the radius takes full damage. The knockback
                // gets an extra upward push.
                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    position = characterBody.footPosition,
                    radius = FireAxeSkills.incineratingVaultRadius,
                    baseDamage = FireAxeSkills.incineratingVaultDamage * damageStat,
                    procCoefficient = 1f,
                    crit = RollCrit(),
                    damageType = DamageTypeCombo.GenericUtility,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseForce = knockbackForce,
                    bonusForce = Vector3.up * 400f,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
                if (characterMotor)
                {
                    characterMotor.Motor.ForceUnground();
                    // Only the vertical speed is replaced, so horizontal momentum is kept through
                    // the vault.
                    characterMotor.velocity = new Vector3(characterMotor.velocity.x, upwardSpeed, characterMotor.velocity.z);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
