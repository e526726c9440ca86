/*
 * A blast at the character's feet that also launches the character up and backward, away from the
 * aim. It plays CrossbowBlast when the animator has that state and falls back to Roll otherwise.
 * Aim mode and FaceAim keep the model facing the aim for the pose time. Only the authority spawns
 * the explosion effect, fires the blast and sets the velocity. The state ends after a fixed
 * duration.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow
{
    public class ExplosiveBlast : BaseSkillState
    {
        public static float duration = 0.4f;
        public static float upwardSpeed = 26f;
        public static float backwardSpeed = 32f;
        public static float knockbackForce = 2000f;

        public override void OnEnter()
        {
            base.OnEnter();
            StartAimMode(GetAimRay(), FireCrossbowSkills.explosiveBlastPoseTime, true);
            Survivors.Elementalist.Components.FaceAim.For(characterBody, FireCrossbowSkills.explosiveBlastPoseTime);
            Animator animator = GetModelAnimator();
            int layer = animator ? animator.GetLayerIndex("FullBody, Override") : -1;
            // HasState guards against models that lack CrossbowBlast, which then use the Roll
            // animation at the state's duration.
            if (layer >= 0 && animator.HasState(layer, Animator.StringToHash("CrossbowBlast")))
            {
                PlayCrossfade("FullBody, Override", "CrossbowBlast", "CrossbowBlast.playbackRate", FireCrossbowSkills.explosiveBlastPoseTime, FireCrossbowSkills.explosiveBlastPoseBlendIn);
            }
            else
            {
                PlayAnimation("FullBody, Override", "Roll", "Roll.playbackRate", duration);
            }

            if (isAuthority)
            {
                EffectManager.SpawnEffect(Elements.Fire.Sword.FireSwordSkills.explosionEffect, new EffectData
                {
                    origin = characterBody.footPosition,
                    scale = FireCrossbowSkills.explosiveBlastRadius
                }, true);
                // With no falloff, the damage is uniform across the radius. The knockback gets an
                // upward bonus.
                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    position = characterBody.footPosition,
                    radius = FireCrossbowSkills.explosiveBlastRadius,
                    baseDamage = FireCrossbowSkills.explosiveBlastDamage * damageStat,
                    procCoefficient = 1f,
                    crit = RollCrit(),
                    damageType = DamageTypeCombo.GenericUtility,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseForce = knockbackForce,
                    bonusForce = Vector3.up * 500f,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
                if (characterMotor)
                {
                    // The backward direction is flattened so the launch height comes only from
                    // upwardSpeed.
                    Vector3 back = -GetAimRay().direction;
                    back.y = 0f;
                    characterMotor.Motor.ForceUnground();
                    // Aiming along (0,0,1) gives velocity (0, 26, -32). When aiming straight up or
                    // down, back normalizes to zero and the launch is purely vertical.
                    characterMotor.velocity = Vector3.up * upwardSpeed + back.normalized * backwardSpeed;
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
