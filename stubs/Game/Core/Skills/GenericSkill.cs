// Stand-in for the game (RoR2.GenericSkill, SkillLocator, SkillSlot): a body's skill slot holding the loadout's
// skill, overrides by priority, stock and cooldown, and running its skill on the named state machine; not the game.
using System;
using System.Collections.Generic;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority
        {
            Default,
            Loadout,
            Upgrade,
            Replacement,
            Contextual,
            Network
        }

        private struct SkillOverride
        {
            public object source;
            public SkillDef skillDef;
            public SkillOverridePriority priority;
        }

        public string skillName;
        public SkillFamily _skillFamily;
        public bool hideInCharacterSelect;
        public bool hideInLoadoutSelect;
        public string loadoutTitleToken;

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; set; }
        public CharacterBody characterBody { get; private set; }
        public EntityStateMachine stateMachine { get; private set; }
        public int stock { get; set; }
        public int maxStock { get; private set; }
        public float rechargeStopwatch { get; set; }
        /// <summary>
        /// This stub uses the skill's base interval as it is, while the game's interval also
        /// applies the body's cooldown reductions from items.
        /// </summary>
        public float finalRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;
        public float cooldownRemaining => stock >= maxStock ? 0f : finalRechargeInterval - rechargeStopwatch;

        private List<SkillOverride> overrides = new List<SkillOverride>();

        private void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            overrides = new List<SkillOverride>();
            // A copy of a prefab comes with the prefab's values; the skill is assigned afresh.
            skillDef = null;
            skillInstanceData = null;
            baseSkill = skillFamily ? skillFamily.defaultSkillDef : null;
            RecalculateSkillDef();
        }

        private void FixedUpdate()
        {
            if (skillDef)
            {
                skillDef.OnFixedUpdate(this, Time.fixedDeltaTime);
            }
        }

        // The loadout's choice for this slot.
        public void SetBaseSkill(SkillDef newBaseSkill)
        {
            baseSkill = newBaseSkill;
            RecalculateSkillDef();
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            if (FindOverride(source, skillDef, priority) < 0)
            {
                overrides.Add(new SkillOverride { source = source, skillDef = skillDef, priority = priority });
                RecalculateSkillDef();
            }
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            int index = FindOverride(source, skillDef, priority);
            if (index >= 0)
            {
                overrides.RemoveAt(index);
                RecalculateSkillDef();
            }
        }

        private int FindOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            return overrides.FindIndex(o => o.source == source && o.skillDef == skillDef && o.priority == priority);
        }

        // The highest-priority override (the earliest among equals), else the base skill.
        private void RecalculateSkillDef()
        {
            SkillDef wanted = baseSkill;
            SkillOverridePriority best = SkillOverridePriority.Default;
            bool found = false;
            foreach (SkillOverride o in overrides)
            {
                if (!found || o.priority > best)
                {
                    wanted = o.skillDef;
                    best = o.priority;
                    found = true;
                }
            }
            AssignSkill(wanted);
        }

        private void AssignSkill(SkillDef newSkillDef)
        {
            if (skillDef == newSkillDef)
            {
                return;
            }
            if (skillDef)
            {
                skillDef.OnUnassigned(this);
            }
            skillInstanceData = null;
            skillDef = newSkillDef;
            stateMachine = skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;
            // This stub's maximum is the skill's base stock alone, while in the game it also adds
            // bonus stock that the body gets from items.
            maxStock = skillDef ? skillDef.baseMaxStock : 0;
            rechargeStopwatch = 0f;
            if (skillDef)
            {
                skillInstanceData = skillDef.OnAssigned(this);
            }
            stock = skillDef && skillDef.fullRestockOnAssign ? maxStock : Math.Min(stock, maxStock);
        }

        // Counts toward the next stock while short of the maximum.
        public void RunRecharge(float dt)
        {
            if (!skillDef || stock >= maxStock)
            {
                rechargeStopwatch = 0f;
                return;
            }
            rechargeStopwatch += dt;
            if (rechargeStopwatch >= finalRechargeInterval)
            {
                rechargeStopwatch -= finalRechargeInterval;
                stock = Math.Min(stock + skillDef.rechargeStock, maxStock);
            }
        }

        public bool IsReady()
        {
            return skillDef && skillDef.IsReady(this);
        }

        public bool CanExecute()
        {
            return skillDef && skillDef.CanExecute(this);
        }

        public bool ExecuteIfReady()
        {
            if (!CanExecute())
            {
                return false;
            }
            skillDef.OnExecute(this);
            return true;
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public string keywordToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        public GenericSkill GetSkill(SkillSlot skillSlot)
        {
            switch (skillSlot)
            {
                case SkillSlot.Primary:
                    return primary;
                case SkillSlot.Secondary:
                    return secondary;
                case SkillSlot.Utility:
                    return utility;
                case SkillSlot.Special:
                    return special;
                default:
                    return null;
            }
        }

        public SkillSlot FindSkillSlot(GenericSkill skillComponent)
        {
            if (!skillComponent)
            {
                return SkillSlot.None;
            }
            if (skillComponent == primary)
            {
                return SkillSlot.Primary;
            }
            if (skillComponent == secondary)
            {
                return SkillSlot.Secondary;
            }
            if (skillComponent == utility)
            {
                return SkillSlot.Utility;
            }
            return skillComponent == special ? SkillSlot.Special : SkillSlot.None;
        }
    }
}
