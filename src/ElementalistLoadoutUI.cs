/*
 * Hides the Elementalist's skill rows that belong to a weapon other than the one picked in the
 * weapon row, in both the loadout panel and the character-select skill strip. Init registers the
 * hooks and must run before either screen is built. Each rebuilt panel is kept in a static list,
 * so a later loadout change can refresh the panels that show that profile. GetChosenWeapon reads
 * the weapon from a loadout and is also used by the lobby animator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElementalistMod.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2.UI;
using R2API;

namespace ElementalistMod.Survivors.Elementalist
{
    public static class ElementalistLoadoutUI
    {
        /// <summary>
        /// Grows on each new panel rebuild; destroyed panels are pruned only when a loadout
        /// changes.
        /// </summary>
        private static readonly List<LoadoutPanelController> panels = new List<LoadoutPanelController>();
        public static void Init()
        {
            On.RoR2.UI.LoadoutPanelController.Rebuild += LoadoutPanelController_Rebuild;
            UserProfile.onLoadoutChangedGlobal += OnLoadoutChanged;
            On.RoR2.UI.CharacterSelectController.BuildSkillStripDisplayData += CharacterSelectController_BuildSkillStripDisplayData;
        }
        private static void CharacterSelectController_BuildSkillStripDisplayData(On.RoR2.UI.CharacterSelectController.orig_BuildSkillStripDisplayData orig, RoR2.UI.CharacterSelectController self, Loadout loadout, ref CharacterSelectController.BodyInfo bodyInfo, List<CharacterSelectController.StripDisplayData> dest)
        {
            // Counting from the pre-call length keeps rowIndex on the entries the original call
            // adds.
            int prefixCount = dest.Count;
            orig(self, loadout, ref bodyInfo, dest);
            if (!ElementalistSurvivor.IsElementalist(bodyInfo.bodyPrefabBodyComponent) || bodyInfo.skillSlots == null)
            {
                return;
            }
            GenericSkill[] skills = bodyInfo.skillSlots;
            ElementalistWeapon weapon = GetChosenWeapon(loadout, bodyInfo.bodyIndex, skills);
            // When the passive is enabled it takes the first added entry, so with two prior
            // entries the first skill row sits at index 3.
            int rowIndex = prefixCount + (bodyInfo.skillLocator.passiveSkill.enabled ? 1 : 0);
            foreach (GenericSkill skill in skills)
            {
                if (skill.hideInCharacterSelect)
                {
                    continue;
                }
                if (rowIndex >= dest.Count)
                {
                    break;
                }
                if (skill.skillName == ElementalistWeapons.weaponRowName)
                {
                    // Removing an entry shifts the next row into this index, so rowIndex is not
                    // advanced; the weapon row never appears in the strip.
                    dest.RemoveAt(rowIndex);
                    continue;
                }
                ElementalistWeapon rowWeapon;
                if (ElementalistWeapons.TryGetRowWeapon(skill.skillName, out rowWeapon))
                {
                    if (rowWeapon != weapon)
                    {
                        dest.RemoveAt(rowIndex);
                        continue;
                    }
                    // The entry is read, changed and stored back so that the edit reaches the list
                    // even if the element is a value type.
                    CharacterSelectController.StripDisplayData row = dest[rowIndex];
                    row.actionName = ActionName(skill.skillName, weapon);
                    dest[rowIndex] = row;
                }
                rowIndex++;
            }
        }

        /// <summary>
        /// Matches the row against each slot's row name for the weapon, e.g. the secondary row name
        /// gives "SecondarySkill"; no match gives an empty string.
        /// </summary>
        private static string ActionName(string rowName, ElementalistWeapon weapon)
        {
            if (rowName == ElementalistWeapons.RowName(weapon, SkillSlot.Primary))
            {
                return "PrimarySkill";
            }
            if (rowName == ElementalistWeapons.RowName(weapon, SkillSlot.Secondary))
            {
                return "SecondarySkill";
            }
            if (rowName == ElementalistWeapons.RowName(weapon, SkillSlot.Utility))
            {
                return "UtilitySkill";
            }
            return "";
        }

        public static ElementalistWeapon GetChosenWeapon(Loadout loadout, BodyIndex bodyIndex, GenericSkill[] skills)
        {
            // The array index doubles as the skill slot index that the loadout stores variants by.
            // With no weapon row, or with a stored variant outside the family, the sword is the
            // default.
            for (int i = 0; i < skills.Length; i++)
            {
                if (skills[i].skillName == ElementalistWeapons.weaponRowName)
                {
                    uint variant = loadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, i);
                    RoR2.Skills.SkillFamily.Variant[] variants = skills[i].skillFamily.variants;
                    if (variant < variants.Length)
                    {
                        return ElementalistWeapons.FromSkillDef(variants[(int)variant].skillDef);
                    }
                }
            }
            return ElementalistWeapon.InfernalSword;
        }

        private static void LoadoutPanelController_Rebuild(On.RoR2.UI.LoadoutPanelController.orig_Rebuild orig, LoadoutPanelController self)
        {
            // The original runs first so that panel.rows exists before any rows are hidden.
            orig(self);
            if (!panels.Contains(self))
            {
                panels.Add(self);
            }
            Refresh(self);
        }

        private static void OnLoadoutChanged(UserProfile userProfile)
        {
            // Destroyed panels compare as false in Unity and are dropped before use.
            panels.RemoveAll((LoadoutPanelController panel) => !panel);
            foreach (LoadoutPanelController panel in panels)
            {
                if (panel.currentDisplayData.userProfile == userProfile)
                {
                    Refresh(panel);
                }
            }
        }

        private static void Refresh(LoadoutPanelController panel)
        {
            BodyIndex bodyIndex = panel.currentDisplayData.bodyIndex;
            CharacterBody body = BodyCatalog.GetBodyPrefabBodyComponent(bodyIndex);
            UserProfile userProfile = panel.currentDisplayData.userProfile;
            if (!ElementalistSurvivor.IsElementalist(body) || userProfile == null)
            {
                return;
            }
            // A fresh loadout receives a copy of the profile's current choices.
            Loadout loadout = new Loadout();
            userProfile.CopyLoadout(loadout);
            GenericSkill[] skills = body.GetComponents<GenericSkill>();
            ElementalistWeapon weapon = GetChosenWeapon(loadout, bodyIndex, skills);
            int rowIndex = 0;
            foreach (GenericSkill skill in skills)
            {
                // Skipping hidden skills keeps rowIndex counting the same rows the panel shows.
                if (skill.hideInLoadoutSelect)
                {
                    continue;
                }
                if (rowIndex >= panel.rows.Count)
                {
                    break;
                }
                bool showRow;
                ElementalistWeapon rowWeapon;
                // Rows tied to no weapon always show; a weapon's row shows only when that weapon
                // is chosen, e.g. an axe row is hidden while the sword is picked.
                showRow = !ElementalistWeapons.TryGetRowWeapon(skill.skillName, out rowWeapon) || rowWeapon == weapon;
                panel.rows[rowIndex].rowPanelTransform.gameObject.SetActive(showRow);
                rowIndex++;
            }
        }
    }
}
