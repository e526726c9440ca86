using ElementalistMod.Modules.BaseStates;
using JetBrains.Annotations;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword
{
    /// <summary>
    /// Stepped skill whose step resets only after comboGraceDuration seconds outside the swing
    /// state. Between swings it also holds or releases the end pose.
    /// </summary>
    public class ComboSkillDef : SteppedSkillDef
    {
        public float comboGraceDuration = 0.5f;

        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
        {
            // This sets a field on the shared def, not per slot. An infinite base grace leaves the
            // step reset entirely to the sinceSwing check below.
            stepGraceDuration = float.PositiveInfinity;
            return new ComboInstanceData();
        }

        public override void OnFixedUpdate([NotNull] GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            var instanceData = skillSlot.skillInstanceData as ComboInstanceData;
            if (instanceData == null) return;

            var stateMachine = skillSlot.stateMachine;
            // Exact type match, so only the state this def activates counts as mid-swing.
            if (stateMachine && stateMachine.state?.GetType() == activationState.stateType)
            {
                // Mid-swing: reset grace so the chain doesn't reset when the
                // swing naturally ends into the rest pose.
                instanceData.sinceSwing = 0f;
                instanceData.released = false;

                // Record whether this swing is the finisher and the rate it
                // plays at.
                if (stateMachine.state is FireSwordCombo combo)
                {
                    instanceData.lastFinal = combo.IsFinal;
                    instanceData.swingRate = combo.SwingRate;
                }
                return;
            }

            // Counts time in any state other than the swing.
            instanceData.sinceSwing += deltaTime;

            // For example, with the 0.5-second grace, a pause longer than 0.5 seconds makes the
            // next press start again from the first swing.
            if (instanceData.sinceSwing > comboGraceDuration)
            {
                instanceData.step = 0;
            }

            // After a finisher, or once released, there is no held pose to
            // manage. Otherwise the pose is released when the combo breaks
            // (grace timeout or sprinting) and kept settled until then.
            if (instanceData.released || instanceData.lastFinal) return;

            // Looked up lazily and cached. If the model has no animator it stays null, and Settle
            // and Release return early on a null animator.
            if (!instanceData.animator)
            {
                var body = skillSlot.characterBody;
                if (body && body.modelLocator && body.modelLocator.modelTransform)
                {
                    instanceData.animator = body.modelLocator.modelTransform.GetComponent<Animator>();
                }
            }

            var characterBody = skillSlot.characterBody;
            // Releases only once. The released flag stops further calls until the next swing
            // clears it.
            if (instanceData.sinceSwing > comboGraceDuration ||
                (characterBody && characterBody.isSprinting))
            {
                instanceData.released = true;
                FireSwordCombo.ReleaseEndPose(instanceData.animator, instanceData.swingRate);
            }
            else
            {
                FireSwordCombo.SettleEndPose(instanceData.animator, instanceData.swingRate);
            }
        }

        /// <summary>
        /// Per-slot combo state, shared with FireSwordCombo through the primary slot.
        /// </summary>
        public class ComboInstanceData : SteppedSkillDef.InstanceData
        {
            public float sinceSwing;

            // True once the held pose was released (combo broken, or a
            // sprint).
            public bool released;

            public Animator animator;

            // Whether the latest swing played was the finisher.
            public bool lastFinal;

            // Playback rate the latest swing played at.
            public float swingRate;
        }
    }

    /// <summary>
    /// swingIndex runs 0 to 2 and indexes every per-swing array, so each array needs at least 3
    /// entries.
    /// </summary>
    public abstract class FireSwordCombo : BaseMeleeAttack
    {
        const string gestureLayer = "Gesture, Override";

        // Pose the finisher holds while it waits, and the normalized time it
        // freezes at.
        const string waitPose = "Slash2";
        const float holdAt = 0.6f;
        float waitTime;
        bool waiting;

        protected abstract float[] DamageCoefficients { get; }
        protected abstract float[] Durations { get; }

        protected virtual float[] ProcCoefficients => new float[] { 1f, 1f, 1f };
        /// <summary>
        /// Swing index 2 is the finisher.
        /// </summary>
        protected bool IsFinalSwing => swingIndex == 2;

        protected virtual string SwingSound => "HenrySwordSwing";
        protected virtual GameObject SwingEffect => ElementalistAssets.swordSwingEffect;
        protected virtual float FinisherWait => 0f;
        protected virtual string FinisherAnimation => null;

        public override void OnEnter()
        {
            hitboxGroupName = "SwordGroup";

            damageType = DamageTypeCombo.GenericPrimary;
            // The primary damage bonus is added flat to the coefficient, not multiplied into it.
            damageCoefficient = DamageCoefficients[swingIndex] + FireSwordSkills.GetPrimaryDamageBonus(characterBody);
            procCoefficient = ProcCoefficients[swingIndex];
            pushForce = IsFinalSwing ? 600f : 300f;
            bonusForce = Vector3.zero;

            // assumes a 1.0f attack speed multiplier
            baseDuration = Durations[swingIndex];

            attackStartPercentTime = IsFinalSwing ? 0.35f : 0.2f;
            attackEndPercentTime = IsFinalSwing ? 0.5f : 0.4f;

            // Swings 1 and 2 hold their end pose before the next swing, so
            // the rest of the state winds down into it; the finisher plays
            // its pose the full length.
            earlyExitPercentTime = IsFinalSwing ? 1.0f : holdAt;

            // The finisher waits before it swings; the wait is added on top
            // of the swing's own duration. When the combo resumes after a
            // pause the wait is skipped.
            float wait = IsFinalSwing ? FinisherWait : 0f;
            // holding is taken before the skip below. So a finisher with a wait uses the 0.2/0.4
            // swing timing even when the wait is skipped, and 0.35/0.5 when it has no wait.
            bool holding = wait > 0f;
            if (wait > 0f && ResumingAfterPause())
                wait = 0f;

            if (holding)
            {
                float swingDuration = Durations[swingIndex];
                baseDuration = wait + swingDuration;

                // With a 0.3-second wait and a 0.6-second swing, baseDuration is 0.9. The hit
                // window is then (0.3+0.12)/0.9 ≈ 0.47 to (0.3+0.24)/0.9 = 0.6.
                attackStartPercentTime = (wait + 0.2f * swingDuration) / baseDuration;
                attackEndPercentTime = (wait + 0.4f * swingDuration) / baseDuration;
            }

            hitStopDuration = IsFinalSwing ? 0.06f : 0.012f;
            attackRecoil = 0.5f;
            hitHopVelocity = 4f;

            swingSoundString = SwingSound;
            hitSoundString = "";
            // Swings 0 and 2 use the left muzzle, swing 1 the right.
            muzzleString = swingIndex % 2 == 0 ? "SwingLeft" : "SwingRight";
            playbackRateParam = "Slash.playbackRate";

            swingEffectPrefab = SwingEffect;
            hitEffectPrefab = ElementalistAssets.swordHitImpactEffect;
            impactSound = ElementalistAssets.swordHitSoundEvent.index;

            // Scaled by attack speed to match stopwatch. For example, a 0.3-second wait at attack
            // speed 1.5 lasts 0.2 seconds.
            waitTime = wait / attackSpeedStat;

            base.OnEnter();
        }

        protected override void PlayAttackAnimation()
        {
            // With no wait, the swing plays over the whole state duration.
            if (waitTime <= 0f)
            {
                PlaySwing(duration);
                return;
            }

            // Hold the wait pose while waiting. Unless the wait pose is
            // already playing towards its hold point, cross straight to the
            // held frame and freeze it; Update re-settles any that slips by.
            waiting = true;
            if (!animator) return;
            int layer = animator.GetLayerIndex(gestureLayer);
            var held = animator.GetCurrentAnimatorStateInfo(layer);
            // A wait pose already heading to its hold point is left to play into it. Any other
            // state jumps straight to the held frame.
            if (!held.IsName(waitPose) || animator.IsInTransition(layer) || held.normalizedTime >= holdAt)
            {
                animator.CrossFade(waitPose, 0.15f, layer, holdAt);
                animator.SetFloat(playbackRateParam, 0f);
            }
        }

        public override void Update()
        {
            base.Update();

            // Re-freezes the wait pose only while the wait lasts.
            if (waiting && animator && stopwatch < waitTime)
                HoldWaitPose();

            // Only swings 1 and 2 settle an end pose; the finisher plays through.
            if (!IsFinalSwing && animator)
                HoldEndPose();
        }

        // True for the combo's closing swing.
        public bool IsFinal => IsFinalSwing;

        // True when time has passed since the last swing of the combo.
        bool ResumingAfterPause()
        {
            // sinceSwing is zeroed on every update spent in the swing state, so a value above 0
            // means the combo sat outside it. Slots without ComboInstanceData never count as
            // resuming.
            var primary = skillLocator ? skillLocator.primary : null;
            return primary && primary.skillInstanceData is ComboSkillDef.ComboInstanceData data
                && data.sinceSwing > 0f;
        }

        // The gesture playback rate of the most recently played swing.
        public float SwingRate { get; private set; }

        // Normalized time at which each held gesture pose freezes; -1 for
        // poses that don't hold.
        static float HoldPoint(string state)
        {
            // Settle only ever passes Slash1 or the wait pose, so -1 is not reached there.
            if (state == "Slash1") return FireSwordSkills.comboHoldSlash1;
            if (state == waitPose) return holdAt;
            return -1f;
        }

        void HoldEndPose()
        {
            // Skipped during the finisher wait and during hit pause.
            if (!waiting && !inHitPause)
                SettleEndPose(animator, SwingRate);
        }

        // Settle the gesture pose on its hold point and freeze it with
        // playbackRate 0. Slash1 slows down as it approaches its hold point.
        public static void SettleEndPose(Animator animator, float swingRate)
        {
            int layer = animator ? animator.GetLayerIndex(gestureLayer) : -1;
            if (layer < 0 || animator.IsInTransition(layer)) return;

            // Already frozen.
            if (animator.GetFloat("Slash.playbackRate") == 0f) return;

            var current = animator.GetCurrentAnimatorStateInfo(layer);
            string state = current.IsName("Slash1") ? "Slash1"
                : current.IsName(waitPose) ? waitPose
                : null;
            if (state == null) return;

            float holdPoint = HoldPoint(state);
            float cur = current.normalizedTime;
            // At or past the hold point, snap back to it and freeze.
            if (cur >= holdPoint)
            {
                animator.Play(state, layer, holdPoint);
                animator.SetFloat("Slash.playbackRate", 0f);
            }
            else if (state == "Slash1" && swingRate > 0f && cur > FireSwordSkills.comboHoldEaseFrom1)
            {
                // For example, with easing from 0.4 to a hold at 0.6, cur 0.5 gives t 0.5 and a
                // rate of swingRate × max(floor, 0.5).
                float t = Mathf.InverseLerp(FireSwordSkills.comboHoldEaseFrom1, holdPoint, cur);
                float strength = Mathf.Max(FireSwordSkills.comboHoldEaseFloor, 1f - t);
                animator.SetFloat("Slash.playbackRate", swingRate * strength);
            }
        }

        // Cut the hold: a frozen pose crossfades out to BufferEmpty; a pose
        // still easing in is brought back up to its swing rate.
        public static void ReleaseEndPose(Animator animator, float swingRate)
        {
            int layer = animator ? animator.GetLayerIndex(gestureLayer) : -1;
            if (layer < 0 || animator.IsInTransition(layer)) return;

            var current = animator.GetCurrentAnimatorStateInfo(layer);
            if (!current.IsName("Slash1") && !current.IsName(waitPose)) return;

            float r = animator.GetFloat("Slash.playbackRate");
            // A frozen pose fades out, and the rate goes back to 1 for the next swing.
            if (r == 0f)
            {
                animator.CrossFadeInFixedTime("BufferEmpty", 0.25f, layer);
                // Back to full rate for the next swing.
                animator.SetFloat("Slash.playbackRate", 1f);
            }
            else if (swingRate > 0f && r < swingRate)
            {
                animator.SetFloat("Slash.playbackRate", swingRate);
            }
        }

        // Keep the wait pose frozen at its hold point while waiting.
        void HoldWaitPose()
        {
            int layer = animator.GetLayerIndex(gestureLayer);
            var current = animator.GetCurrentAnimatorStateInfo(layer);
            // Acts only past holdAt and when not already frozen, so it does not restart the pose
            // every frame.
            if (current.IsName(waitPose) && current.normalizedTime >= holdAt
                && animator.GetFloat(playbackRateParam) != 0f)
            {
                animator.Play(waitPose, layer, holdAt);
                animator.SetFloat(playbackRateParam, 0f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Once the wait elapses, the swing fills the rest of the state.
            if (waiting && stopwatch >= waitTime)
            {
                waiting = false;
                PlaySwing(duration - waitTime);
            }
        }

        void PlaySwing(float time)
        {
            // Swings 0 and 2 play Slash1, swing 1 plays Slash2.
            string state = "Slash" + (1 + swingIndex % 2);
            string rate = playbackRateParam;

            // The final swing plays its own finisher clip on Gesture, Override
            // when the animator has one.
            string finisher = IsFinalSwing ? FinisherAnimation : null;
            int layer = animator && finisher != null ? animator.GetLayerIndex(gestureLayer) : -1;
            // Without the finisher state in the animator, the final swing falls back to its Slash
            // clip.
            if (layer >= 0 && animator.HasState(layer, Animator.StringToHash(finisher)))
            {
                state = finisher;
                rate = finisher + ".playbackRate";
            }

            // The crossfade takes 10% of the play time.
            PlayCrossfade(gestureLayer, state, rate, time, 0.1f * time);
            // Read back after playing. It is 0 with no animator, and ComboSkillDef then skips
            // easing and rate restore.
            SwingRate = animator ? animator.GetFloat(rate) : 0;
        }
    }

    // Burning Blade keeps the classic combo and adds the fire finisher: the
    // last swing is tagged to stack Burn.
    public class BurningBlade : FireSwordCombo
    {
        protected override float[] DamageCoefficients => FireSwordSkills.burningBladeDamage;
        protected override float[] Durations => FireSwordSkills.burningBladeDuration;

        protected override string SwingSound => FireSwordSkills.burningBladeSwingSound;

        protected override GameObject SwingEffect => ElementalistAssets.burningBladeSwingEffect
            ? ElementalistAssets.burningBladeSwingEffect : ElementalistAssets.swordSwingEffect;

        protected override float FinisherWait => FireSwordSkills.burningBladeFinisherWait;

        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            // Only the finisher is tagged. Each target it hits gains one Burn stack from the Burn
            // handler.
            if (IsFinalSwing)
                DamageAPI.AddModdedDamageType(attack, ElementalistBurn.applyBurnDamageType);
        }
    }

    // Fiery Flourish: a three-swing combo whose finisher is a fiery cleave.
    // No damage modifier, so Burn's stacking rides the Stoke the Flames passive.
    public class FieryFlourish : FireSwordCombo
    {
        protected override float[] DamageCoefficients => FireSwordSkills.fieryFlourishDamage;
        protected override float[] Durations => FireSwordSkills.fieryFlourishDuration;
        protected override float[] ProcCoefficients => FireSwordSkills.fieryFlourishProc;

        protected override GameObject SwingEffect => ElementalistAssets.burningBladeSwingEffect
            ? ElementalistAssets.burningBladeSwingEffect : ElementalistAssets.swordSwingEffect;

        protected override float FinisherWait => FireSwordSkills.fieryFlourishFinisherWait;

        protected override string FinisherAnimation => "FlourishCleave";

        protected override void PlaySwingEffect()
        {
            var forward = characterDirection ? characterDirection.forward : transform.forward;
            // The base effect plays on swings 1 and 2, and on the finisher when the upright cleave
            // fails to spawn.
            if (!IsFinalSwing || !ElementalistAssets.SpawnUprightSwing(
                ElementalistAssets.flourishCleaveSwingEffect, characterBody, forward,
                FireSwordSkills.fieryFlourishCleaveEffectHeight,
                FireSwordSkills.fieryFlourishCleaveEffectSide, 0f))
            {
                base.PlaySwingEffect();
            }
        }
    }

    // Blazing Blast: the final swing also fires a projectile along the aim.
    public class BlazingBlast : FireSwordCombo
    {
        protected override float[] DamageCoefficients => FireSwordSkills.blazingBlastDamage;
        protected override float[] Durations => FireSwordSkills.blazingBlastDuration;

        protected override GameObject SwingEffect => ElementalistAssets.burningBladeSwingEffect
            ? ElementalistAssets.burningBladeSwingEffect : ElementalistAssets.swordSwingEffect;

        protected override float FinisherWait => FireSwordSkills.blazingBlastFinisherWait;

        protected override void PlaySwingEffect()
        {
            base.PlaySwingEffect();

            // Fired only by the authority, so one projectile per finisher. Its damage is
            // (coefficient + bonus) × damageStat, with a crit roll separate from the swing's.
            if (IsFinalSwing && isAuthority)
            {
                var aimRay = GetAimRay();
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = FireSwordSkills.blazingBlastProjectile,
                    position = aimRay.origin,
                    rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
                    owner = gameObject,
                    damage = (FireSwordSkills.blazingBlastProjectileDamage
                        + FireSwordSkills.GetPrimaryDamageBonus(characterBody)) * damageStat,
                    force = 200f,
                    crit = RollCrit(),
                    damageTypeOverride = DamageTypeCombo.GenericPrimary,
                });
            }
        }
    }

    // Searing Uppercut: a rising sword swing that stuns and lifts what it
    // hits, while the user hops up and back away from the aim.
    public class SearingUppercut : EntityStates.BaseSkillState
    {
        public static float duration = 0.6f;
        public static float attackEndPercentTime = 0.5f;
        public static float upwardSpeed = 22f;
        public static float backwardSpeed = 4f;
        // Upward force applied to hit targets.
        public static float liftForce = 2200f;

        private OverlapAttack attack;

        public override void OnEnter()
        {
            base.OnEnter();

            var anim = GetModelAnimator();
            int layer = anim ? anim.GetLayerIndex("FullBody, Override") : -1;
            if (layer >= 0 && anim.HasState(layer, Animator.StringToHash("SearingUppercut")))
            {
                PlayAnimation("FullBody, Override", "SearingUppercut", "SearingUppercut.playbackRate", duration);
                PlayCrossfade("Gesture, Override", "BufferEmpty", 0.05f);
            }
            else
            {
                PlayAnimation("FullBody, Override", "Roll", "Roll.playbackRate", duration);
                PlayCrossfade("Gesture, Override", "Slash2", "Slash.playbackRate", duration, 0.05f);
            }

            Util.PlaySound("HenrySwordSwing", gameObject);
            var swingDirection = GetAimRay().direction;
            if (!ElementalistAssets.SpawnUprightSwing(ElementalistAssets.uppercutSwingEffect, characterBody,
                swingDirection, FireSwordSkills.searingUppercutSwingEffectHeight,
                FireSwordSkills.searingUppercutSwingEffectSide,
                FireSwordSkills.searingUppercutSwingEffectAhead))
            {
                EffectManager.SimpleMuzzleFlash(ElementalistAssets.swordSwingEffect, gameObject, "SwingRight", false);
            }

            var damageTypeCombo = DamageTypeCombo.GenericSecondary;
            // Adds a 1-second stun to the secondary damage type.
            damageTypeCombo.damageType |= DamageType.Stun1s;
            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = FireSwordSkills.searingUppercutDamage * damageStat,
                procCoefficient = 1f,
                damageType = damageTypeCombo,
                hitEffectPrefab = ElementalistAssets.swordHitImpactEffect,
                forceVector = Vector3.up * liftForce,
                pushAwayForce = 0f,
                hitBoxGroup = FindHitBoxGroup("SwordGroup"),
                isCrit = RollCrit(),
                impactSound = ElementalistAssets.swordHitSoundEvent.index,
            };

            // Hop up and away from the aim.
            if (isAuthority && characterMotor)
            {
                // Flattened so the hop stays horizontal. Aiming straight up or down leaves a zero
                // vector, which normalizes to zero, giving a purely vertical hop.
                Vector3 away = -GetAimRay().direction;
                away.y = 0f;
                // Ungrounds the motor so the new velocity is not snapped back to the ground.
                characterMotor.Motor.ForceUnground(0.1f);
                characterMotor.velocity = Vector3.up * upwardSpeed + away.normalized * backwardSpeed;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Fires every update for the first 0.3 seconds. The same OverlapAttack is reused, so a
            // target already hit is not hit again.
            if (isAuthority && fixedAge <= duration * attackEndPercentTime)
            {
                attack.Fire();
            }

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
                return;
            }
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}
