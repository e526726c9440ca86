using System;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace ElementalistMod.Modules
{
    /// <summary>
    /// Builds the body's GenericSkills with their families and the skill defs. Every family and def
    /// made here is registered as content, since the callers register none themselves.
    /// </summary>
    public static class Skills
    {
        public static void ClearGenericSkills(GameObject bodyPrefab)
        {
            // At once rather than at the frame's end, so the skills added next are the only ones.
            foreach (GenericSkill skill in bodyPrefab.GetComponents<GenericSkill>())
            {
                UnityEngine.Object.DestroyImmediate(skill);
            }
        }

        /// <summary>
        /// A skill bound to the SkillLocator's slot, which is where the Add*Skills helpers and
        /// the loadout's overrides find it.
        /// </summary>
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, SkillSlot skillSlot, bool hidden)
        {
            SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
            // Named after the slot: the loadout indexes every GenericSkill by its name.
            GenericSkill skill = CreateGenericSkillWithSkillFamily(targetPrefab, skillSlot.ToString(), targetPrefab.name + skillSlot + "Family", hidden);
            switch (skillSlot)
            {
                case SkillSlot.Primary: skillLocator.primary = skill; break;
                case SkillSlot.Secondary: skillLocator.secondary = skill; break;
                case SkillSlot.Utility: skillLocator.utility = skill; break;
                case SkillSlot.Special: skillLocator.special = skill; break;
            }
            return skill;
        }

        /// <summary>
        /// A named row bound to no slot; rows are matched by skillName, and the family takes
        /// familyName. The family starts with no variants.
        /// </summary>
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, string genericSkillName, string familyName, bool hidden)
        {
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = familyName;
            family.variants = new SkillFamily.Variant[0];
            Content.AddSkillFamily(family);

            GenericSkill skill = targetPrefab.AddComponent<GenericSkill>();
            skill.skillName = genericSkillName;
            skill._skillFamily = family;
            skill.hideInCharacterSelect = hidden;
            skill.hideInLoadoutSelect = hidden;
            return skill;
        }

        public static void AddPrimarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        public static void AddSecondarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        public static void AddUtilitySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        public static void AddSpecialSkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);

        /// <summary>
        /// Appends the defs as variants, in order; the first variant is the family's default.
        /// </summary>
        public static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            foreach (SkillDef skillDef in skillDefs)
            {
                Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
                skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant { skillDef = skillDef };
            }
        }

        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo) => CreateSkillDef<SkillDef>(skillDefInfo);

        public static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();

            skillDef.skillName = skillDefInfo.skillName;
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.keywordTokens = skillDefInfo.keywordTokens;
            skillDef.icon = skillDefInfo.skillIcon;

            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;

            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;

            Content.AddSkillDef(skillDef);
            return skillDef;
        }
    }

    /// <summary>
    /// What a skill def is built from. Unset fields keep a one-stock skill that spends its stock,
    /// so a def given only a cooldown still recharges.
    /// </summary>
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;

        public float baseRechargeInterval;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool mustKeyPress;
        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;

        public SkillDefInfo() { }

        /// <summary>
        /// A primary: no cooldown and no stock spent, so holding the key swings or fires again as
        /// soon as the state lets it. An agile one does not cancel sprinting.
        /// </summary>
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon, SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            requiredStock = 0;
            stockToConsume = 0;
            cancelSprintingOnActivation = !agile;
        }
    }
}
