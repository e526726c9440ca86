// Stand-in for the game (RoR2.Skills.SkillDef, SteppedSkillDef, SkillFamily, SkillCatalog):
// a skill's stock, recharge and the state it starts, the stepped combo, the loadout variants; not the game.
using System.Collections.Generic;
using EntityStates;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData
        {
        }

        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool fullRestockOnAssign = true;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;
        public bool canceledFromSprinting;
        public bool isCombatSkill = true;
        public bool mustKeyPress;

        public int skillIndex { get; set; } = -1;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return null;
        }

        public virtual void OnUnassigned(GenericSkill skillSlot)
        {
        }

        // Each fixed step: recharge, and the sprint rules while this skill's state runs.
        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            skillSlot.RunRecharge(deltaTime);
            EntityStateMachine machine = skillSlot.stateMachine;
            CharacterBody body = skillSlot.characterBody;
            if (machine && body && machine.state != null && machine.state.GetType() == activationState.stateType)
            {
                if (forceSprintDuringState)
                {
                    body.isSprinting = true;
                }
                else if (canceledFromSprinting && body.isSprinting)
                {
                    machine.SetNextStateToMain();
                }
            }
        }

        public virtual bool IsReady(GenericSkill skillSlot)
        {
            return skillSlot.stock >= requiredStock;
        }

        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }

        public virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = EntityStateCatalog.InstantiateState(activationState.stateType);
            if (state is ISkillState skillState)
            {
                skillState.activatorSkillSlot = skillSlot;
            }
            return state;
        }

        // Starts the state on the slot's machine and spends the stock.
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            if (cancelSprintingOnActivation && skillSlot.characterBody)
            {
                skillSlot.characterBody.isSprinting = false;
            }
            skillSlot.stock -= stockToConsume;
        }
    }

    // A skill whose state is told its step (0 .. stepCount-1); the step advances on each use and goes back to 0
    // after stepGraceDuration seconds of the skill standing ready unused.
    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter
        {
            void SetStep(int i);
        }

        public class InstanceData : BaseSkillInstanceData
        {
            public int step;
            public float stepResetTimer;
        }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return new InstanceData();
        }

        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            if (!(skillSlot.skillInstanceData is InstanceData data))
            {
                return;
            }
            data.stepResetTimer = CanExecute(skillSlot) ? data.stepResetTimer + deltaTime : 0f;
            if (data.stepResetTimer > stepGraceDuration)
            {
                data.step = 0;
            }
        }

        public override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter && skillSlot.skillInstanceData is InstanceData data)
            {
                setter.SetStep(data.step);
            }
            return state;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (skillSlot.skillInstanceData is InstanceData data)
            {
                data.step++;
                if (data.step >= stepCount)
                {
                    data.step = 0;
                }
                data.stepResetTimer = 0f;
            }
        }
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;

        public int catalogIndex { get; set; } = -1;

        public SkillDef defaultSkillDef => variants.Length > defaultVariantIndex ? variants[defaultVariantIndex].skillDef : null;
    }

    // Every skill def and family of the loaded content, indexed.
    public static class SkillCatalog
    {
        private static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        private static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();

        internal static void Add(SkillDef skillDef)
        {
            if (skillDef && !skillDefs.Contains(skillDef))
            {
                skillDef.skillIndex = skillDefs.Count;
                skillDefs.Add(skillDef);
            }
        }

        internal static void Add(SkillFamily skillFamily)
        {
            if (skillFamily && !skillFamilies.Contains(skillFamily))
            {
                skillFamily.catalogIndex = skillFamilies.Count;
                skillFamilies.Add(skillFamily);
            }
        }

        public static SkillDef GetSkillDef(int skillDefIndex)
        {
            return skillDefIndex >= 0 && skillDefIndex < skillDefs.Count ? skillDefs[skillDefIndex] : null;
        }

        public static int FindSkillIndexByName(string skillName)
        {
            return skillDefs.FindIndex(def => def.skillName == skillName);
        }
    }
}
