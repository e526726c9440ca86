/*
 * A cleaving attack that explodes once, partway through the swing, at a point ahead of the
 * character. The duration scales down with attack speed. The explosion time is a fixed fraction of
 * that duration, and the `exploded` flag keeps it to one. The swing visual spawns on every
 * instance. Only the authority runs Explode, which spawns the effects and the blast at the impact
 * point.
 */
using EntityStates;
using ElementalistMod.Modules.BaseStates;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Axe
{
    public class MagmaCleft : BaseSkillState
    {
        public static float baseDuration = 0.8f;
        public static float explodePercentTime = 0.4f;
        public static float forwardDistance = 3f;

        private float duration;
        private bool exploded;

        public override void OnEnter()
        {
            base.OnEnter();
            // With attackSpeedStat 2, duration = 0.8 / 2 = 0.4 s and the explosion comes at 0.4 ×
            // 0.4 = 0.16 s.
            duration = baseDuration / attackSpeedStat;
            // Aim mode lasts half a second past the swing.
            StartAimMode(duration + 0.5f, false);
            PlayCrossfade("Gesture, Override", "AxeCleft", "AxeCleft.playbackRate", duration * FireAxeSkills.cleftAnimationLength, 0.05f);
            Util.PlaySound("HenrySwordSwing", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The flag is set before spawning, so later ticks past the threshold skip this block.
            if (!exploded && fixedAge >= duration * explodePercentTime)
            {
                exploded = true;
                ElementalistAssets.SpawnUprightSwing(ElementalistAssets.flourishCleaveSwingEffect, characterBody, GetAimRay().direction, FireAxeSkills.magmaCleftSwingEffectHeight, FireAxeSkills.magmaCleftSwingEffectSide, FireAxeSkills.magmaCleftSwingEffectAhead);
                if (isAuthority)
                {
                    Explode();
                }
            }

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Explode()
        {
            Vector3 forward = GetAimRay().direction;
            // The aim is flattened. If the aim is straight up or down, forward normalizes to zero
            // and the impact lands at the feet.
            forward.y = 0f;
            // The impact point is forwardDistance ahead of the feet along the flattened aim.
            Vector3 impactPoint = characterBody.footPosition + forward.normalized * forwardDistance;

            EffectManager.SpawnEffect(Elements.Fire.Sword.FireSwordSkills.explosionEffect, new EffectData
            {
                origin = impactPoint,
                scale = FireAxeSkills.magmaCleftRadius
            }, true);
            // The extra cleft effect spawns only if it has been assigned.
            if (FireAxeVisuals.magmaCleftEffect)
            {
                EffectManager.SpawnEffect(FireAxeVisuals.magmaCleftEffect, new EffectData
                {
                    origin = impactPoint,
                    rotation = Util.QuaternionSafeLookRotation(forward.normalized)
                }, true);
            }
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = impactPoint,
                radius = FireAxeSkills.magmaCleftRadius,
                baseDamage = FireAxeSkills.magmaCleftDamage * damageStat,
                procCoefficient = 1f,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericSecondary,
                falloffModel = BlastAttack.FalloffModel.None,
                baseForce = 600f,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
