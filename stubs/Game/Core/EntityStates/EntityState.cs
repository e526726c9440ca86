// Stand-in for the game (EntityStates.EntityState, BaseState, BaseSkillState, InterruptPriority,
// SerializableEntityStateType): the bases of the mod's skill states with the helpers they call; one player who is
// also the server, so every state is the authority. Not the game.
using System;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }

    public struct SerializableEntityStateType
    {
        public SerializableEntityStateType(Type stateType)
        {
            this.stateType = stateType;
        }

        /// <summary>
        /// This stub holds the Type itself, while the game's struct keeps a serialized type name
        /// and resolves the Type from it when read.
        /// </summary>
        public Type stateType { get; set; }
    }

    // What a skill tells the state it starts, so the state knows which key holds it.
    public interface ISkillState
    {
        GenericSkill activatorSkillSlot { get; set; }
    }

    public class EntityState
    {
        public EntityStateMachine outer;

        public float fixedAge { get; protected set; }
        public float age { get; protected set; }

        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        // One player who is also the server: every machine is the authority.
        protected bool isAuthority => true;
        protected CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        protected SkillLocator skillLocator => outer.GetComponent<SkillLocator>();
        protected ModelLocator modelLocator => outer.GetComponent<ModelLocator>();
        protected HealthComponent healthComponent => outer.GetComponent<HealthComponent>();
        protected Rigidbody rigidbody => outer.GetComponent<Rigidbody>();

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void Update()
        {
            age += Time.deltaTime;
        }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual void OnSerialize(NetworkWriter writer)
        {
        }

        public virtual void OnDeserialize(NetworkReader reader)
        {
        }

        public virtual InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }

        protected Transform GetModelTransform()
        {
            ModelLocator locator = modelLocator;
            return locator ? locator.modelTransform : null;
        }

        protected Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }

        protected TeamIndex GetTeam()
        {
            TeamComponent team = outer.GetComponent<TeamComponent>();
            return team ? team.teamIndex : TeamIndex.None;
        }

        // Plays the state from its start (or fades into it) and sets the rate parameter so the clip fits duration.
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration = 0f)
        {
            if (crossfadeDuration > 0f)
            {
                PlayCrossfade(layerName, animationStateName, playbackRateParam, duration, crossfadeDuration);
                return;
            }
            Animator animator = GetModelAnimator();
            int layer = animator ? animator.GetLayerIndex(layerName) : -1;
            if (layer < 0 || duration <= 0f)
            {
                return;
            }
            animator.Play(animationStateName, layer, 0f);
            SetPlaybackRate(animator, layer, playbackRateParam, duration);
        }

        protected void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            int layer = animator ? animator.GetLayerIndex(layerName) : -1;
            if (layer >= 0)
            {
                animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, layer);
            }
        }

        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            int layer = animator ? animator.GetLayerIndex(layerName) : -1;
            if (layer < 0 || duration <= 0f)
            {
                return;
            }
            animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, layer);
            SetPlaybackRate(animator, layer, playbackRateParam, duration);
        }

        private static void SetPlaybackRate(Animator animator, int layer, string playbackRateParam, float duration)
        {
            if (string.IsNullOrEmpty(playbackRateParam))
            {
                return;
            }
            float length = animator.GetCurrentAnimatorStateInfo(layer).length;
            animator.SetFloat(playbackRateParam, (length > 0f ? length : 1f) / duration);
        }
    }

    public class BaseState : EntityState
    {
        protected float damageStat;
        protected float attackSpeedStat = 1f;
        protected float critStat;
        protected float moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (body)
            {
                damageStat = body.damage;
                attackSpeedStat = body.attackSpeed;
                critStat = body.crit;
                moveSpeedStat = body.moveSpeed;
            }
        }

        protected Ray GetAimRay()
        {
            InputBankTest bank = inputBank;
            return bank ? bank.GetAimRay() : new Ray(transform.position, transform.forward);
        }

        protected void StartAimMode(float duration = 2f, bool snap = false)
        {
            StartAimMode(GetAimRay(), duration, snap);
        }

        // Turns the body to the aim and keeps it aiming for duration.
        protected void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false)
        {
            CharacterDirection direction = characterDirection;
            if (direction && aimRay.direction != Vector3.zero)
            {
                if (snap)
                {
                    direction.forward = aimRay.direction;
                }
                else
                {
                    direction.moveVector = aimRay.direction;
                }
            }
            if (characterBody)
            {
                characterBody.SetAimTimer(duration);
            }
        }

        protected HitBoxGroup FindHitBoxGroup(string groupName)
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponents<HitBoxGroup>().FirstOrDefault(group => group.groupName == groupName) : null;
        }

        protected bool RollCrit()
        {
            return characterBody && Util.CheckRoll(critStat, characterBody.master);
        }

        // Camera kick only; there is no camera.
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
        }
    }

    public class BaseSkillState : BaseState, ISkillState
    {
        public GenericSkill activatorSkillSlot { get; set; }

        // Whether the key of the skill slot that started this state is held.
        protected bool IsKeyDownAuthority()
        {
            SkillLocator locator = skillLocator;
            InputBankTest bank = inputBank;
            if (!locator || !bank)
            {
                return false;
            }
            switch (locator.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary:
                    return bank.skill1.down;
                case SkillSlot.Secondary:
                    return bank.skill2.down;
                case SkillSlot.Utility:
                    return bank.skill3.down;
                case SkillSlot.Special:
                    return bank.skill4.down;
                default:
                    return false;
            }
        }
    }
}
