using ElementalistMod.Modules;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    /// <summary>
    /// The AI master that plays the Elementalist when no player does. Its drivers fit the
    /// default loadout, the Infernal Sword: close in and swing, with the other skills as they
    /// come ready.
    /// </summary>
    public static class ElementalistAI
    {
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject master = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), masterName);
            master.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;

            // Commando's drivers go, so only the ones below pick the skills.
            foreach (AISkillDriver driver in master.GetComponents<AISkillDriver>())
            {
                Object.DestroyImmediate(driver);
            }

            // Drivers are tried in order; the first whose conditions hold is used.
            AddDriver(master, "ThrowBomb", SkillSlot.Special, 0f, 30f);
            AddDriver(master, "Secondary", SkillSlot.Secondary, 0f, 10f);
            AddDriver(master, "Utility", SkillSlot.Utility, 8f, 30f);
            AddDriver(master, "Swing", SkillSlot.Primary, 0f, 4f);
            AddDriver(master, "Chase", SkillSlot.None, 0f, float.PositiveInfinity);

            Content.AddMasterPrefab(master);
        }

        private static void AddDriver(GameObject master, string customName, SkillSlot skillSlot, float minDistance, float maxDistance)
        {
            AISkillDriver driver = master.AddComponent<AISkillDriver>();
            driver.customName = customName;
            driver.skillSlot = skillSlot;
            // The skill-less driver only chases; the others wait for their skill and a clear shot.
            bool usesSkill = skillSlot != SkillSlot.None;
            driver.requireSkillReady = usesSkill;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.selectionRequiresTargetLoS = usesSkill;
            driver.activationRequiresAimConfirmation = usesSkill;
            driver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driver.aimType = AISkillDriver.AimType.AtCurrentEnemy;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.buttonPressType = usesSkill ? AISkillDriver.ButtonPressType.Hold : AISkillDriver.ButtonPressType.Abstain;
        }
    }
}
