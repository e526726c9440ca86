/*
 * Static lists gather what the mod creates during its setup: bodies, masters, projectiles,
 * survivors, skills, state types, buffs, effects and sounds. The Add methods only append. The
 * CreateAndAdd methods first build the definition, store it and return it, so the caller can keep
 * using it. ContentPacks reads every list when the game loads static content, so anything added
 * after that is not in the pack.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace ElementalistMod.Modules
{
    /// <summary>
    /// Collects everything the mod registers while it initialises. ContentPacks hands the lists
    /// to the game when it loads its content, which also assigns every index.
    /// </summary>
    public static class Content
    {
        /// <summary>
        /// Nothing here checks for null or repeats, so an item added twice goes into the content
        /// pack twice.
        /// </summary>
        internal static List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static List<GameObject> masterPrefabs = new List<GameObject>();
        internal static List<GameObject> projectilePrefabs = new List<GameObject>();
        internal static List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static List<SkillDef> skillDefs = new List<SkillDef>();
        internal static List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static List<Type> entityStates = new List<Type>();
        internal static List<BuffDef> buffDefs = new List<BuffDef>();
        internal static List<EffectDef> effectDefs = new List<EffectDef>();
        internal static List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();

        public static void AddBodyPrefab(GameObject bodyPrefab) => bodyPrefabs.Add(bodyPrefab);
        public static void AddMasterPrefab(GameObject masterPrefab) => masterPrefabs.Add(masterPrefab);
        public static void AddProjectilePrefab(GameObject projectilePrefab) => projectilePrefabs.Add(projectilePrefab);
        public static void AddSurvivorDef(SurvivorDef survivorDef) => survivorDefs.Add(survivorDef);
        public static void AddSkillDef(SkillDef skillDef) => skillDefs.Add(skillDef);
        public static void AddSkillFamily(SkillFamily skillFamily) => skillFamilies.Add(skillFamily);
        public static void AddEntityState(Type entityState) => entityStates.Add(entityState);

        public static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            // The prefab goes in as the EffectDef's constructor argument; the def, not the prefab,
            // is what the pack receives.
            EffectDef effectDef = new EffectDef(effectPrefab);
            effectDefs.Add(effectDef);
            return effectDef;
        }

        /// <summary>
        /// Exactly one parameter: it is also passed as a Converter&lt;string, NetworkSoundEventDef&gt;.
        /// </summary>
        public static NetworkSoundEventDef CreateAndAddNetworkSoundEventDef(string eventName)
        {
            NetworkSoundEventDef soundEventDef = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            soundEventDef.eventName = eventName;
            networkSoundEventDefs.Add(soundEventDef);
            return soundEventDef;
        }

        public static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            // canStack decides what AddBuff does on a body that already has the buff: a stackable
            // buff's count goes up by one on each call, and any other stays at 1.
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;
            buffDefs.Add(buffDef);
            return buffDef;
        }
    }
}
