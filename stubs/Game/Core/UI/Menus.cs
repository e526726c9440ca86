// Stand-in for the game's menus (RoR2.UI.LoadoutPanelController, CharacterSelectController,
// RoR2.UI.LogBook.LogBookController, Entry, EntryStatus): the loadout panel's rows, the character-select skill
// strip and a survivor's logbook status, as data (no drawing); each hookable method runs through its On.* hook.
using System.Collections.Generic;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.UI
{
    public class LoadoutPanelController : MonoBehaviour
    {
        public struct DisplayData
        {
            public UserProfile userProfile;
            public BodyIndex bodyIndex;
        }

        public class Row
        {
            // Named after the row's title token.
            public RectTransform rowPanelTransform;
        }

        public readonly List<Row> rows = new List<Row>();

        public DisplayData currentDisplayData { get; private set; }

        // Shows the body's loadout for the profile.
        public void SetDisplayData(DisplayData displayData)
        {
            currentDisplayData = displayData;
            Rebuild();
        }

        private void Rebuild()
        {
            On.RoR2.UI.LoadoutPanelController.RunRebuild(RebuildBody, this);
        }

        // One row per GenericSkill shown in the loadout, in component order.
        private static void RebuildBody(LoadoutPanelController self)
        {
            foreach (Row row in self.rows)
            {
                Destroy(row.rowPanelTransform.gameObject);
            }
            self.rows.Clear();
            GenericSkill[] skills = BodyCatalog.GetBodyPrefabSkillSlots(self.currentDisplayData.bodyIndex) ?? new GenericSkill[0];
            foreach (GenericSkill skill in skills)
            {
                if (skill.hideInLoadoutSelect)
                {
                    continue;
                }
                // Each row is a bare RectTransform named after its title, whereas the game's
                // loadout rows also hold a button for each variant.
                var rowObject = new GameObject(skill.loadoutTitleToken ?? skill.skillName, typeof(RectTransform));
                rowObject.transform.SetParent(self.transform, false);
                self.rows.Add(new Row { rowPanelTransform = (RectTransform)rowObject.transform });
            }
        }
    }

    public class CharacterSelectController : MonoBehaviour
    {
        public struct BodyInfo
        {
            public BodyIndex bodyIndex;
            public GameObject bodyPrefab;
            public CharacterBody bodyPrefabBodyComponent;
            public SkillLocator skillLocator;
            public GenericSkill[] skillSlots;

            public BodyInfo(BodyIndex bodyIndex)
            {
                this.bodyIndex = bodyIndex;
                bodyPrefab = BodyCatalog.GetBodyPrefab(bodyIndex);
                bodyPrefabBodyComponent = BodyCatalog.GetBodyPrefabBodyComponent(bodyIndex);
                skillLocator = bodyPrefab ? bodyPrefab.GetComponent<SkillLocator>() : null;
                skillSlots = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex);
            }
        }

        public struct StripDisplayData
        {
            public string titleString;
            public string actionName;
        }

        public void BuildSkillStripDisplayData(Loadout loadout, ref BodyInfo bodyInfo, List<StripDisplayData> dest)
        {
            On.RoR2.UI.CharacterSelectController.RunBuildSkillStripDisplayData(BuildSkillStripDisplayDataBody, this, loadout, ref bodyInfo, dest);
        }

        // Fills bodyInfo from its bodyIndex, then adds the enabled passive's row and one row per skill shown in
        // character select, with the loadout's variant.
        private static void BuildSkillStripDisplayDataBody(CharacterSelectController self, Loadout loadout, ref BodyInfo bodyInfo, List<StripDisplayData> dest)
        {
            bodyInfo = new BodyInfo(bodyInfo.bodyIndex);
            if (!bodyInfo.skillLocator || bodyInfo.skillSlots == null)
            {
                return;
            }
            SkillLocator.PassiveSkill passive = bodyInfo.skillLocator.passiveSkill;
            if (passive.enabled)
            {
                dest.Add(new StripDisplayData
                {
                    titleString = Language.GetString(passive.skillNameToken),
                    actionName = ""
                });
            }
            for (int i = 0; i < bodyInfo.skillSlots.Length; i++)
            {
                GenericSkill skill = bodyInfo.skillSlots[i];
                if (skill.hideInCharacterSelect)
                {
                    continue;
                }
                SkillFamily family = skill.skillFamily;
                uint variant = loadout.bodyLoadoutManager.GetSkillVariant(bodyInfo.bodyIndex, i);
                SkillDef def = family && variant < family.variants.Length ? family.variants[variant].skillDef : null;
                dest.Add(new StripDisplayData
                {
                    titleString = def ? Language.GetString(def.skillNameToken) : "",
                    actionName = ActionName(bodyInfo.skillLocator.FindSkillSlot(skill))
                });
            }
        }

        private static string ActionName(SkillSlot slot)
        {
            return slot == SkillSlot.None ? "" : slot + "Skill";
        }
    }
}

namespace RoR2.UI.LogBook
{
    public enum EntryStatus
    {
        None,
        Unimplemented,
        Locked,
        Unencountered,
        Available,
        New
    }

    public class Entry
    {
        public string nameToken;
        public object extraData;
    }

    public class LogBookController : MonoBehaviour
    {
        // One entry per survivor, its extraData the survivor's body.
        public static Entry[] BuildSurvivorEntries()
        {
            var entries = new List<Entry>();
            foreach (SurvivorDef survivor in SurvivorCatalog.allSurvivorDefs)
            {
                CharacterBody body = survivor.bodyPrefab ? survivor.bodyPrefab.GetComponent<CharacterBody>() : null;
                entries.Add(new Entry { nameToken = survivor.displayNameToken, extraData = body });
            }
            return entries.ToArray();
        }

        public static EntryStatus GetSurvivorStatus(ref Entry entry, UserProfile viewerProfile)
        {
            return On.RoR2.UI.LogBook.LogBookController.RunGetSurvivorStatus(GetSurvivorStatusBody, ref entry, viewerProfile);
        }

        // Unencountered until the profile has met the survivor.
        private static EntryStatus GetSurvivorStatusBody(ref Entry entry, UserProfile viewerProfile)
        {
            // This stub never returns Locked or New: a missing body or profile gives
            // Unimplemented, and the encounter set alone picks between Available and
            // Unencountered, whereas the game gives Locked for a survivor the profile has not
            // unlocked.
            if (!(entry.extraData is CharacterBody body) || viewerProfile == null)
            {
                return EntryStatus.Unimplemented;
            }
            return viewerProfile.encounteredBodies.Contains(body.bodyIndex) ? EntryStatus.Available : EntryStatus.Unencountered;
        }
    }
}
