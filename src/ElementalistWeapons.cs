/*
 * Defines the Elementalist's weapon picker. There is one SkillDef per weapon, stored in
 * weaponSkillDefs at the weapon's enum value, plus the naming rules that tie each weapon and slot
 * to a loadout row and a title token. Init registers the language keys, creates the three
 * SkillDefs and hooks R2API's stat recalculation, so an Elementalist holding a melee weapon gains
 * flat armor. GetWeapon reads the current choice from the body's ElementalistLoadout, while
 * FromSkillDef and TryGetRowWeapon map SkillDefs and row names back to a weapon, each falling back
 * to InfernalSword.
 */
using EntityStates;
using ElementalistMod.Survivors.Elementalist.Components;
using R2API;
using RoR2;
using RoR2.Skills;
using System;
using UnityEngine;
using ElementalistMod.Modules;

namespace ElementalistMod.Survivors.Elementalist
{
    // Defines each member of the shared ElementalistWeapon skill family. Each weapon owns its own
    // Primary / Secondary / Utility rows, populated by its element's *Skills files.
    public static class ElementalistWeapons
    {
        public const string weaponRowName = "ElementalistWeapon";
        /// <summary>
        /// This is the base of every weapon name, description and row-title key. AddTokens spells
        /// those keys out in full, so a change here must be mirrored there.
        /// </summary>
        private const string prefix = ElementalistSurvivor.ELEMENTALIST_PREFIX + "WEAPON_";

        // Row names, combining weapon and slot: "ElementalistSmolderingCrossbowPrimary", etc.
        public static string RowName(ElementalistWeapon weapon, SkillSlot slot) => "Elementalist" + weapon.ToString() + slot.ToString();

        /// <summary>
        /// These are the slots each weapon owns a row for, and TryGetRowWeapon recognizes only row
        /// names built from them.
        /// </summary>
        public static readonly SkillSlot[] weaponSlots = new[]
        {
            SkillSlot.Primary,
            SkillSlot.Secondary,
            SkillSlot.Utility,
        };

        /// <summary>
        /// Maps a row name back to its weapon. For example, "ElementalistConflagrantAxeSecondary"
        /// gives ConflagrantAxe and true, while "ElementalistWeapon" or any other name gives
        /// InfernalSword and false.
        /// </summary>
        public static bool TryGetRowWeapon(string rowName, out ElementalistWeapon weapon)
        {
            foreach (ElementalistWeapon candidate in (ElementalistWeapon[])Enum.GetValues(typeof(ElementalistWeapon)))
            {
                foreach (SkillSlot slot in weaponSlots)
                {
                    // Each candidate name comes from RowName and is compared exactly, so a
                    // difference in case or spelling never matches.
                    if (rowName != RowName(candidate, slot)) continue;

                    weapon = candidate;
                    return true;
                }
            }

            weapon = ElementalistWeapon.InfernalSword;
            return false;
        }

        // Weapon definitions, filled in by init methods: infernal sword > conflagrant axe > smoldering crossbow.
        public static SkillDef[] weaponSkillDefs = new SkillDef[3];

        // Melee weapons add flat armor to the body.
        public static float meleeArmor = 20f;

        /// <summary>
        /// Call once. Each call registers the keys again and subscribes another armor handler, and
        /// every extra handler adds meleeArmor again.
        /// </summary>
        public static void Init(AssetBundle assetBundle)
        {
            AddTokens();
            CreateWeaponSkillDefs(assetBundle);
            
            // Runs whenever a body's stats are recalculated. An Elementalist holding the axe, with
            // base armor 0, ends at 20 armor; with the crossbow, or as any other survivor, it
            // gains nothing here.
            RecalculateStatsAPI.GetStatCoefficients += (body, args) =>
            {
                // Swords and axes add flat armor using the body's ArmorAdd stat.
                if (ElementalistSurvivor.IsElementalist(body) && IsMelee(GetWeapon(body)))
                {
                    args.armorAdd += meleeArmor;
                }
            };
        }

        private static void AddTokens()
        {
            // ElementalistSurvivor assigns this key as the weapon slot's loadoutTitleToken.
            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_ROW", "Weapon");

            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_INFERNALSWORD_NAME", "Infernal Sword");
            // meleeArmor is interpolated once, here, so with 20 the text reads "+20 armor".
            // Changing meleeArmor after Init changes the bonus but not this text.
            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_INFERNALSWORD_DESCRIPTION", $"Fight up close with fast, flowing sword combos. Grants <style=cIsUtility>+{meleeArmor} armor</style>.");

            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_CONFLAGRANTAXE_NAME", "Conflagrant Axe");
            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_CONFLAGRANTAXE_DESCRIPTION", $"Fight up close with slow, heavy blows that feed on Burn. Grants <style=cIsUtility>+{meleeArmor} armor</style>.");

            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_SMOLDERINGCROSSBOW_NAME", "Smoldering Crossbow");
            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_SMOLDERINGCROSSBOW_DESCRIPTION", "Fight from range with bolts, traps and mobility.");
            
            // These nine keys must equal what RowTitleToken produces for each weapon and slot, or
            // the rows show raw keys as titles.
            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_INFERNALSWORD_ROW_PRIMARY", "Sword Primary");
            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_INFERNALSWORD_ROW_SECONDARY", "Sword Secondary");
            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_INFERNALSWORD_ROW_UTILITY", "Sword Utility");
            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_CONFLAGRANTAXE_ROW_PRIMARY", "Axe Primary");
            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_CONFLAGRANTAXE_ROW_SECONDARY", "Axe Secondary");
            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_CONFLAGRANTAXE_ROW_UTILITY", "Axe Utility");
            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_SMOLDERINGCROSSBOW_ROW_PRIMARY", "Crossbow Primary");
            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_SMOLDERINGCROSSBOW_ROW_SECONDARY", "Crossbow Secondary");
            Modules.Language.Add("CALLAVO_ELEMENTALIST_WEAPON_SMOLDERINGCROSSBOW_ROW_UTILITY", "Crossbow Utility");
        }

        /// <summary>
        /// (SmolderingCrossbow, Utility) gives
        /// "CALLAVO_ELEMENTALIST_WEAPON_SMOLDERINGCROSSBOW_ROW_UTILITY".
        /// </summary>
        public static string RowTitleToken(ElementalistWeapon weapon, SkillSlot slot) => prefix + weapon.ToString().ToUpperInvariant() + "_ROW_" + slot.ToString().ToUpperInvariant();

        /// <summary>
        /// Each SkillDef goes at its weapon's enum value, which FromSkillDef reverses with
        /// Array.IndexOf. The array has three places, so those values must be 0 to 2.
        /// </summary>
        private static void CreateWeaponSkillDefs(AssetBundle assetBundle)
        {
            weaponSkillDefs[(int)ElementalistWeapon.InfernalSword] = CreateWeaponSkillDef(ElementalistWeapon.InfernalSword, ElementalistIcons.Load("Weapons/texInfernalSword.png", assetBundle.LoadAsset<Sprite>("texPrimaryIcon")));
            weaponSkillDefs[(int)ElementalistWeapon.ConflagrantAxe] = CreateWeaponSkillDef(ElementalistWeapon.ConflagrantAxe, ElementalistIcons.Load("Weapons/texConflagrantAxe.png", assetBundle.LoadAsset<Sprite>("texUtilityIcon")));
            weaponSkillDefs[(int)ElementalistWeapon.SmolderingCrossbow] = CreateWeaponSkillDef(ElementalistWeapon.SmolderingCrossbow, ElementalistIcons.Load("Weapons/texSmolderingCrossbow.png", assetBundle.LoadAsset<Sprite>("texSecondaryIcon")));
        }

        private static SkillDef CreateWeaponSkillDef(ElementalistWeapon weapon, Sprite icon)
        {
            // E.g. "CALLAVO_ELEMENTALIST_WEAPON_CONFLAGRANTAXE", extended with _NAME and
            // _DESCRIPTION to match the keys in AddTokens.
            string token = prefix + weapon.ToString().ToUpperInvariant();

            // skillName is "Elementalist" plus the enum name, such as
            // "ElementalistSmolderingCrossbow". The activation state is Idle, so picking a weapon
            // starts no action by itself.
            return Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "Elementalist" + weapon.ToString(),
                skillNameToken = token + "_NAME",
                skillDescriptionToken = token + "_DESCRIPTION",
                skillIcon = icon,
                activationState = new SerializableEntityStateType(typeof(EntityStates.Idle)),  // Weapon row bookkeeping only; the element itself runs under the real loadout row.
                activationStateMachineName = "Weapon",
                isCombatSkill = false,
            });
        }

        // Reverses CreateWeaponSkillDefs.
        public static ElementalistWeapon FromSkillDef(SkillDef skillDef)
        {
            // A SkillDef not in the array gives -1 and the InfernalSword fallback, so a caller
            // can't tell an unknown def from the sword.
            int index = Array.IndexOf(weaponSkillDefs, skillDef);
            return index < 0 ? ElementalistWeapon.InfernalSword : (ElementalistWeapon)index;
        }

        /// <summary>
        /// Only the sword and axe count as melee, and this gates the armor bonus in Init.
        /// </summary>
        public static bool IsMelee(ElementalistWeapon weapon) => weapon == ElementalistWeapon.InfernalSword || weapon == ElementalistWeapon.ConflagrantAxe;

        public static ElementalistWeapon GetWeapon(CharacterBody body)
        {
            // A null or destroyed body, or one with no ElementalistLoadout, reads as
            // InfernalSword. With IsMelee, that means an Elementalist body lacking the component
            // still gets the melee armor.
            ElementalistLoadout loadout = body ? body.GetComponent<ElementalistLoadout>() : null;
            return loadout ? loadout.weapon : ElementalistWeapon.InfernalSword;
        }
    }
}
