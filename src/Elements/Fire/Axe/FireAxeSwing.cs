/*
 * Shared setup for the axe melee swings built on BaseMeleeAttack. OnEnter copies the overridable
 * properties into the base attack's fields and then calls base.OnEnter, which is why every field
 * is set first. Concrete swings supply damage and duration and may change proc, damage type,
 * hitbox group or animation, or add modded damage types through ModifyOverlapAttack. Primary
 * swings add the sword primary bonus to damage. Secondary swings skip it and become freely
 * interruptible after the early-exit point. Swing side and default animation alternate with
 * swingIndex parity.
 */
using ElementalistMod.Modules.BaseStates;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Axe
{
    public abstract class FireAxeSwing : BaseMeleeAttack
    {
        /// <summary>
        /// Every concrete swing must supply these two. The rest have defaults.
        /// </summary>
        protected abstract float DamageCoefficient { get; }
        protected abstract float BaseDuration { get; }
        protected virtual float ProcCoefficient { get { return 1f; } }
        protected virtual DamageTypeCombo DamageType { get { return DamageTypeCombo.GenericPrimary; } }
        protected virtual string HitBoxGroupName { get { return "SwordGroup"; } }
        protected virtual bool IsPrimary { get { return true; } }

        public override void OnEnter()
        {
            hitboxGroupName = HitBoxGroupName;
            damageType = DamageType;
            // Only primaries get the bonus. For example, a coefficient of 2 plus a bonus of 0.5
            // gives 2.5, while a secondary stays at 2.
            damageCoefficient = DamageCoefficient + (IsPrimary ? Elements.Fire.Sword.FireSwordSkills.GetPrimaryDamageBonus(characterBody) : 0f);
            procCoefficient = ProcCoefficient;
            pushForce = 600f;
            bonusForce = Vector3.zero;

            baseDuration = BaseDuration;

            // These are fractions of the swing duration. FireAxeSecondarySwing reads
            // earlyExitPercentTime to decide when the swing can be interrupted.
            attackStartPercentTime = 0.35f;
            attackEndPercentTime = 0.5f;
            earlyExitPercentTime = 0.75f;
            hitStopDuration = 0.08f;
            attackRecoil = 1f;
            hitHopVelocity = 9f;

            swingSoundString = "HenrySwordSwing";
            hitSoundString = "";
            // Even swingIndex uses SwingLeft and odd uses SwingRight. The same parity picks
            // AxeSwing1 or AxeSwing2 below.
            muzzleString = swingIndex % 2 == 0 ? "SwingLeft" : "SwingRight";
            // The parameter name is built from AnimationState, so a subclass that overrides the
            // state also gets a matching parameter, such as "AxeGuillotine.playbackRate".
            playbackRateParam = AnimationState + ".playbackRate";
            swingEffectPrefab = ElementalistAssets.swordSwingEffect;
            hitEffectPrefab = ElementalistAssets.swordHitImpactEffect;
            impactSound = ElementalistAssets.swordHitSoundEvent.index;
            // base.OnEnter must come last because it uses the fields set above.
            base.OnEnter();
        }

        protected virtual string AnimationState { get { return swingIndex % 2 == 0 ? "AxeSwing1" : "AxeSwing2"; } }
        protected virtual float AnimationLength { get { return swingIndex % 2 == 0 ? FireAxeSkills.swing1AnimationLength : FireAxeSkills.swing2AnimationLength; } }

        protected override void PlayAttackAnimation()
        {
            // The crossfade length is duration times AnimationLength and the blend is a tenth of
            // duration. With duration 1 and AnimationLength 0.8, that is 0.8 s with a 0.1 s blend.
            PlayCrossfade("Gesture, Override", AnimationState, playbackRateParam, duration * AnimationLength, 0.1f * duration);
        }
    }

    #region Primary Swings

    /// <summary>
    /// A primary swing that tags its OverlapAttack with the igniting chop damage type.
    /// </summary>
    public class IgnitingChop : FireAxeSwing
    {
        protected override float DamageCoefficient { get { return FireAxeSkills.ignitingChopDamage; } }
        protected override float BaseDuration { get { return FireAxeSkills.ignitingChopDuration; } }
        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            R2API.DamageAPI.AddModdedDamageType(attack, FireAxeSkills.ignitingChopDamageType);
        }
    }

    public class BlisteringCleave : FireAxeSwing
    {
        /// <summary>
        /// The minimum-damage value is used as the base coefficient, before the primary bonus.
        /// </summary>
        protected override float DamageCoefficient { get { return FireAxeSkills.blisteringCleaveMinDamage; } }
        protected override float BaseDuration { get { return FireAxeSkills.blisteringCleaveDuration; } }
        protected override float ProcCoefficient { get { return FireAxeSkills.blisteringCleaveProc; } }
        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            R2API.DamageAPI.AddModdedDamageType(attack, FireAxeSkills.blisteringCleaveDamageType);
        }
    }

    public class FlaringRend : FireAxeSwing
    {
        protected override float DamageCoefficient { get { return FireAxeSkills.flaringRendDamage; } }
        protected override float BaseDuration { get { return FireAxeSkills.flaringRendDuration; } }
        /// <summary>
        /// Uses the wider hitbox group instead of the default SwordGroup.
        /// </summary>
        protected override string HitBoxGroupName { get { return "AxeWideGroup"; } }
        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            R2API.DamageAPI.AddModdedDamageType(attack, FireAxeSkills.flaringRendDamageType);
        }
    }

    #endregion

    #region Secondary Swings

    /// <summary>
    /// Secondaries leave out the primary damage bonus and change how they can be interrupted.
    /// </summary>
    public abstract class FireAxeSecondarySwing : FireAxeSwing
    {
        protected override bool IsPrimary { get { return false; } }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // Before the early-exit point only PrioritySkill or higher can interrupt, and after it
            // anything can. With duration 1.2 and 0.75, the cut-off is at 0.9 s.
            return stopwatch < duration * earlyExitPercentTime ? EntityStates.InterruptPriority.PrioritySkill : EntityStates.InterruptPriority.Any;
        }
    }

    public class BlazingGuillotine : FireAxeSecondarySwing
    {
        protected override float DamageCoefficient { get { return FireAxeSkills.blazingGuillotineDamage; } }
        /// <summary>
        /// A fixed base duration rather than a FireAxeSkills value.
        /// </summary>
        protected override float BaseDuration { get { return 1.2f; } }
        protected override float ProcCoefficient { get { return FireAxeSkills.blazingGuillotineProc; } }
        /// <summary>
        /// Adds cripple on hit and marks the damage source as Secondary.
        /// </summary>
        protected override DamageTypeCombo DamageType { get { return new DamageTypeCombo(RoR2.DamageType.CrippleOnHit, DamageTypeExtended.Generic, DamageSource.Secondary); } }
        protected override string AnimationState { get { return "AxeGuillotine"; } }
        protected override float AnimationLength { get { return FireAxeSkills.guillotineAnimationLength; } }
        protected override void PlaySwingEffect()
        {
            Vector3 effectDirection = characterDirection ? characterDirection.forward : transform.forward;
            // If the upright swing effect cannot be spawned, the standard swing effect is used
            // instead.
            if (!ElementalistAssets.SpawnUprightSwing(ElementalistAssets.flourishCleaveSwingEffect, characterBody, effectDirection, FireAxeSkills.blazingGuillotineEffectHeight, FireAxeSkills.blazingGuillotineEffectSide, FireAxeSkills.blazingGuillotineEffectAhead))
            {
                base.PlaySwingEffect();
            }
        }
    }

    public class DeflagratingStrike : FireAxeSecondarySwing
    {
        protected override float DamageCoefficient { get { return FireAxeSkills.deflagratingStrikeDamage; } }
        protected override float BaseDuration { get { return 0.8f; } }
        /// <summary>
        /// Overrides the primary default so the damage counts as secondary.
        /// </summary>
        protected override DamageTypeCombo DamageType { get { return DamageTypeCombo.GenericSecondary; } }
        protected override string AnimationState { get { return "AxeRisingSlice"; } }
        protected override float AnimationLength { get { return FireAxeSkills.risingSliceAnimationLength; } }
        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            R2API.DamageAPI.AddModdedDamageType(attack, FireAxeSkills.deflagratingStrikeDamageType);
        }
    }

    #endregion
}
