/*
 * Fires one blast the moment the state starts, then holds the state for a short fixed time.
 * OnEnter picks an animation, and only on the authority plays the sound and effect and fires a
 * stunning, burning BlastAttack centered on the body. FixedUpdate then returns to the main state
 * once duration has passed. Nothing is shared between the two beyond fixedAge.
 */
using R2API;
using RoR2;
using UnityEngine;
using EntityStates;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword
{
    // Utility "Thermal Vent": an instant centered blast that knocks back and stuns everything
    // it hits and applies the element's burn.
    public class ThermalVent : BaseSkillState
    {
        public static float duration = 0.3f;
        public static float knockbackForce = 300f;
        /// <summary>
        /// Playback length for the ThermalVent clip only; at 0.667 s it is longer than the 0.3 s
        /// the state lasts.
        /// </summary>
        public static float releaseDuration = 0.667f;

        public override void OnEnter()
        {
            base.OnEnter();

            // Own clip when the rig ships one, ThrowBomb otherwise.
            Animator modelAnimator = GetModelAnimator();
            int layerIndex = modelAnimator ? modelAnimator.GetLayerIndex("Gesture, Override") : -1;
            // When the animator is missing, layerIndex is -1, so the short-circuit skips HasState
            // and the ThrowBomb branch runs.
            if (layerIndex >= 0 && modelAnimator.HasState(layerIndex, Animator.StringToHash("ThermalVent")))
            {
                PlayAnimation("Gesture, Override", "ThermalVent", "ThermalVent.playbackRate", releaseDuration, 0f);
            }
            else
            {
                PlayAnimation("Gesture, Override", "ThrowBomb", "ThrowBomb.playbackRate", duration, 0f);
            }

            // The sound, effect and blast run only on the authority; the true argument transmits
            // the effects so other clients see them.
            if (isAuthority)
            {
                EffectManager.SimpleSoundEffect(FireSwordSkills.thermalVentSoundEvent.index, characterBody.corePosition, true);

                // Falls back to the shared explosion effect when the vent effect is missing.
                EffectManager.SpawnEffect(FireSwordSkills.thermalVentEffect ? FireSwordSkills.thermalVentEffect : FireSwordSkills.explosionEffect,
                    new EffectData
                    {
                        origin = characterBody.corePosition,
                        scale = FireSwordSkills.thermalVentRadius
                    }, true);

                BlastAttack attack = new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    position = characterBody.corePosition,
                    radius = FireSwordSkills.thermalVentRadius,
                    baseDamage = FireSwordSkills.thermalVentDamage * damageStat,
                    procCoefficient = FireSwordSkills.thermalVentProc,
                    crit = RollCrit(),
                    damageType = new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Secondary),
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseForce = knockbackForce,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                };
                // The burn rides on the blast as a modded damage type, so it has to be added
                // before Fire is called.
                DamageAPI.AddModdedDamageType(attack, ElementalistBurn.applyBurnDamageType);
                attack.Fire();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Instant cast: the state ends on a timer.
            if (isAuthority && fixedAge >= duration)
            {
                // With duration at 0.3, the state hands back to main on the first fixed tick at or
                // after 0.3 s from entry.
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Skill priority is a lower bar than the PrioritySkill the leap uses, so this cast
            // gives way more easily.
            return InterruptPriority.Skill;
        }
    }
}
