using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace ElementalistMod.Modules.BaseStates
{
    /// <summary>
    /// The swing every sword and axe attack builds on. Subclasses set the fields below and call
    /// base.OnEnter last; from there one OverlapAttack hits during the window between
    /// attackStartPercentTime and attackEndPercentTime of the duration, which attack speed shortens.
    /// </summary>
    public abstract class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// The combo step, set from the stepped skill def before OnEnter.
        /// </summary>
        public int swingIndex;

        protected string hitboxGroupName;
        protected DamageTypeCombo damageType;
        protected float damageCoefficient;
        protected float procCoefficient;
        protected float pushForce;
        protected Vector3 bonusForce;

        protected float baseDuration;
        protected float attackStartPercentTime;
        protected float attackEndPercentTime;
        /// <summary>
        /// From here on any skill may interrupt the swing, which is how presses chain into combos.
        /// </summary>
        protected float earlyExitPercentTime;

        protected float hitStopDuration;
        protected float attackRecoil;
        protected float hitHopVelocity;

        protected string swingSoundString;
        protected string hitSoundString;
        protected string muzzleString;
        protected string playbackRateParam;
        protected GameObject swingEffectPrefab;
        protected GameObject hitEffectPrefab;
        protected NetworkSoundEventIndex impactSound;

        protected float duration;
        /// <summary>
        /// Seconds spent in the swing, not counting hit stops.
        /// </summary>
        protected float stopwatch;
        protected Animator animator;
        protected bool inHitPause;

        private OverlapAttack attack;
        private bool hasFired;
        private bool hasHopped;
        private float hitPauseTimer;
        private Vector3 storedVelocity;
        private float storedPlaybackRate;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            animator = GetModelAnimator();
            StartAimMode(0.5f + duration, false);

            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                damageType = damageType,
                hitEffectPrefab = hitEffectPrefab,
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                isCrit = RollCrit(),
                impactSound = impactSound
            };
            ModifyOverlapAttack(attack);

            PlayAttackAnimation();
        }

        protected virtual void PlayAttackAnimation()
        {
        }

        /// <summary>
        /// Called once on the built attack, before it first fires.
        /// </summary>
        protected virtual void ModifyOverlapAttack(OverlapAttack overlapAttack)
        {
        }

        protected virtual void PlaySwingEffect()
        {
            if (swingEffectPrefab) EffectManager.SimpleMuzzleFlash(swingEffectPrefab, gameObject, muzzleString, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            hitPauseTimer -= Time.fixedDeltaTime;
            if (inHitPause && hitPauseTimer <= 0f) RemoveHitStop();

            if (inHitPause)
            {
                // Frozen in place, pose and all, until the hit stop ends.
                if (characterMotor) characterMotor.velocity = Vector3.zero;
                if (animator) animator.SetFloat(playbackRateParam, 0f);
            }
            else
            {
                stopwatch += Time.fixedDeltaTime;
            }

            // A window shorter than a step still fires once.
            if (stopwatch >= duration * attackStartPercentTime && (stopwatch <= duration * attackEndPercentTime || !hasFired))
            {
                FireAttack();
            }

            if (stopwatch >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        private void FireAttack()
        {
            // The swing itself plays on every instance; only the authority hits.
            if (!hasFired)
            {
                hasFired = true;
                Util.PlayAttackSpeedSound(swingSoundString, gameObject, attackSpeedStat);
                PlaySwingEffect();
                if (isAuthority) AddRecoil(-1f * attackRecoil, -2f * attackRecoil, -0.5f * attackRecoil, 0.5f * attackRecoil);
            }

            // The attack hits each target once, however often it fires.
            if (isAuthority && attack.Fire())
            {
                OnHitEnemyAuthority();
            }
        }

        private void OnHitEnemyAuthority()
        {
            Util.PlaySound(hitSoundString, gameObject);

            // One hop per swing, to keep the user aloft while swinging in the air.
            if (!hasHopped && characterMotor && !characterMotor.isGrounded && hitHopVelocity > 0f)
            {
                Vector3 velocity = characterMotor.velocity;
                characterMotor.velocity = new Vector3(velocity.x, Mathf.Max(velocity.y, hitHopVelocity), velocity.z);
                hasHopped = true;
            }

            if (!inHitPause && hitStopDuration > 0f)
            {
                storedVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
                storedPlaybackRate = animator ? animator.GetFloat(playbackRateParam) : 1f;
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        private void RemoveHitStop()
        {
            if (characterMotor) characterMotor.velocity = storedVelocity;
            if (animator) animator.SetFloat(playbackRateParam, storedPlaybackRate);
            inHitPause = false;
        }

        public override void OnExit()
        {
            if (inHitPause) RemoveHitStop();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }

        public void SetStep(int i)
        {
            swingIndex = i;
        }

        // Remote copies need the step too: it picks their swing's animation and side.
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(swingIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadInt32();
        }
    }
}
