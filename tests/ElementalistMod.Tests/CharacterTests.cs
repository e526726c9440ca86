/*
 * Checks the Elementalist character end to end in the running game that GameTest provides. Each
 * test respawns the player with a chosen weapon through Respawn. It then drives keys, aim and time
 * through GameHost, Tap and Step. Last, it reads the body, its skill rows, state machines,
 * animator, UI controllers and the game's catalogs. The weapons array fixes the order sword, axe,
 * crossbow, and the row indices in J4 and the expected arrays in J2, J5 and J6 follow that order.
 * The inherited helpers Machine, Model, Spawn, Hits and Capture are used, in order, to look up a
 * machine by name, get the model transform, spawn other masters, collect damage reports during an
 * action and collect log lines during an action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElementalistMod.Survivors.Elementalist;
using ElementalistMod.Survivors.Elementalist.Components;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Axe;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword;
using ElementalistMod.Survivors.Elementalist.SkillStates;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace ElementalistMod.Tests
{
    // The character, its loadout and its screens: J2–J12, J15–J17 (J1 is in SurvivorTests).
    public class CharacterTests : GameTest
    {
        /// <summary>
        /// Every language token of the mod starts with this prefix, and the tests append the rest,
        /// such as "NAME", or "WEAPON_" followed by a weapon name in capitals.
        /// </summary>
        private const string TokenPrefix = "CALLAVO_ELEMENTALIST_";

        /// <summary>
        /// Index 0 is the sword, 1 the axe and 2 the crossbow, which is the block order of the nine
        /// weapon rows in J4 and the order of the expected arrays in J2, J5 and J6.
        /// </summary>
        private static readonly string[] weapons = { "InfernalSword", "ConflagrantAxe", "SmolderingCrossbow" };

        /// <summary>
        /// Returns a weapon's skill families as primaries, secondaries and utilities, in slot
        /// order. Any name other than the sword's or the axe's falls to the crossbow's arrays, so a
        /// misspelt weapon name quietly gets crossbow rows.
        /// </summary>
        private static SkillDef[][] Rows(string weapon) => weapon switch
        {
            "InfernalSword" => new[] { FireSwordSkills.primaries, FireSwordSkills.secondaries, FireSwordSkills.utilities },
            "ConflagrantAxe" => new[] { FireAxeSkills.primaries, FireAxeSkills.secondaries, FireAxeSkills.utilities },
            _ => new[] { FireCrossbowSkills.primaries, FireCrossbowSkills.secondaries, FireCrossbowSkills.utilities },
        };

        // J2: each token answers its text from the game's language, the numbers and armour figure baked in.
        [Fact]
        public void J2_TokensAnswerTheirTexts()
        {
            Respawn("InfernalSword");
            Assert.Equal("Elementalist", Language.GetString(TokenPrefix + "NAME"));
            Assert.Equal("Wielder of Elements", Language.GetString(TokenPrefix + "SUBTITLE"));
            // Counts the markers by splitting the text: a text holding "< ! >" three times splits
            // into four pieces, and four minus one gives 3.
            Assert.Equal(3, Language.GetString(TokenPrefix + "DESCRIPTION").Split("< ! >").Length - 1);
            // Counts the same way as the line above: two occurrences of the date line split the
            // lore into three pieces.
            Assert.Equal(2, Language.GetString(TokenPrefix + "LORE").Split("Date: [Redacted]").Length - 1);
            Assert.Equal("...and so he left, bound to a power he no longer understood.", Language.GetString(TokenPrefix + "OUTRO_FLAVOR"));
            Assert.Equal("...and so he vanished, scattered like ash, rain, dust, and wind.", Language.GetString(TokenPrefix + "OUTRO_FAILURE"));
            Assert.Equal("Stoke the Flames", Language.GetString(TokenPrefix + "PASSIVE_NAME"));
            Assert.Contains("Critical hits", Language.GetString(TokenPrefix + "PASSIVE_DESCRIPTION"));
            Assert.Contains("50% damage</style> per second per stack", Language.GetString(TokenPrefix + "KEYWORD_BURN"));
            Assert.Contains("Heavy", Language.GetString(TokenPrefix + "KEYWORD_HEAVY"));
            Assert.Equal("Bomb", Language.GetString(TokenPrefix + "SPECIAL_BOMB_NAME"));
            // The expected text is built from the skill's own constant, so a coefficient of 2.5
            // makes the test look for "250% damage". Interpolation formats the number with the
            // current culture.
            Assert.Contains($"{100f * ThrowBomb.DamageCoefficient}% damage", Language.GetString(TokenPrefix + "SPECIAL_BOMB_DESCRIPTION"));
            Assert.Equal("Weapon", Language.GetString(TokenPrefix + "WEAPON_ROW"));
            // Each weapon name is upper-cased into its token, so "InfernalSword" is looked up as
            // TokenPrefix + "WEAPON_INFERNALSWORD_NAME".
            Assert.Equal(new[] { "Infernal Sword", "Conflagrant Axe", "Smoldering Crossbow" },
                weapons.Select(w => Language.GetString(TokenPrefix + "WEAPON_" + w.ToUpperInvariant() + "_NAME")));
            // Only the two melee weapons' descriptions mention the armour, which matches the 20,
            // 20, 0 that J6 reads from the bodies.
            Assert.Equal(new[] { true, true, false },
                weapons.Select(w => Language.GetString(TokenPrefix + "WEAPON_" + w.ToUpperInvariant() + "_DESCRIPTION").Contains("+20 armor")));
            Assert.Equal("Crossbow Utility", Language.GetString(TokenPrefix + "WEAPON_SMOLDERINGCROSSBOW_ROW_UTILITY"));
            // Every row's title and every skill's name and description have a text of their own.
            foreach (GenericSkill row in Player.GetComponents<GenericSkill>().Where(row => row.skillName.StartsWith("Elementalist")))
            {
                // The check counts on a token with no text coming back unchanged from
                // Language.GetString. So inequality shows the token has a text of its own.
                Assert.NotEqual(row.loadoutTitleToken, Language.GetString(row.loadoutTitleToken));
                foreach (SkillDef skill in row.skillFamily.variants.Select(v => v.skillDef))
                {
                    Assert.NotEqual(skill.skillNameToken, Language.GetString(skill.skillNameToken));
                    Assert.NotEqual(skill.skillDescriptionToken, Language.GetString(skill.skillDescriptionToken));
                }
            }
        }

        // J3: the machines Body (main GenericCharacterMain, first SpawnTeleporterState), Weapon and Weapon2; the Bomb on
        // Weapon2 runs while a sword swing holds Weapon.
        [Fact]
        public void J3_StateMachinesRunBombBesideASwing()
        {
            CharacterBody body = Respawn("InfernalSword");
            // Components are read in the order they sit on the body, so the expected names also
            // fix the order of the machines. machines[0] must be Body for the next two asserts.
            EntityStateMachine[] machines = body.GetComponents<EntityStateMachine>();
            Assert.Equal(new[] { "Body", "Weapon", "Weapon2" }, machines.Select(m => m.customName));
            Assert.Equal(typeof(EntityStates.GenericCharacterMain), machines[0].mainStateType.stateType);
            Assert.Equal(typeof(EntityStates.SpawnTeleporterState), machines[0].initialStateType.stateType);
            // Both keys are pressed before any time passes, so the bomb on Weapon2 starts while
            // the swing holds Weapon. After 0.05 s each machine must hold its own state, and Body
            // stays in its main state.
            GameHost.Press("primary");
            GameHost.Press("special");
            Step(0.05f);
            // The types are compared exactly, so the Weapon machine must hold the primary skill's
            // activation state itself, not a subclass or a follow-up state.
            Assert.Equal(body.skillLocator.primary.skillDef.activationState.stateType, Machine(body, "Weapon").state.GetType());
            Assert.IsType<ThrowBomb>(Machine(body, "Weapon2").state);
            Assert.IsType<EntityStates.GenericCharacterMain>(Machine(body, "Body").state);
        }

        // J4: 14 rows in order: 3 hidden base slots seeded with the sword's first skills, the weapon row, the nine
        // weapon rows each holding exactly its weapon's three skills, the Special; and the passive.
        [Fact]
        public void J4_SlotLayout()
        {
            CharacterBody body = Respawn("InfernalSword");
            // Rows are read in component order, and the asserts below fix that order: rows 0 to 2
            // are the hidden base slots, 3 is the weapon row, 4 to 12 are the weapon rows and 13
            // is the Special.
            GenericSkill[] rows = body.GetComponents<GenericSkill>();
            var names = new List<string> { "ElementalistWeapon" };
            // Builds the ten expected names weapon by weapon, for example
            // "ElementalistInfernalSwordPrimary", then the sword's Secondary and Utility, then the
            // axe's three. rows.Skip(3).Take(10) picks indices 3 to 12.
            names.AddRange(weapons.SelectMany(w => new[] { "Primary", "Secondary", "Utility" }.Select(slot => "Elementalist" + w + slot)));
            Assert.Equal(14, rows.Length);
            Assert.Equal(names, rows.Skip(3).Take(10).Select(row => row.skillName));
            // A row counts as hidden only when both flags are set. Of the first four rows, only
            // the weapon row at index 3 is visible.
            Assert.Equal(new[] { true, true, true, false }, rows.Take(4).Select(row => row.hideInCharacterSelect && row.hideInLoadoutSelect));
            Assert.Equal(new[] { FireSwordSkills.primaries[0], FireSwordSkills.secondaries[0], FireSwordSkills.utilities[0] }, rows.Take(3).Select(row => row.baseSkill));
            Assert.Equal(ElementalistWeapons.weaponSkillDefs, rows[3].skillFamily.variants.Select(v => v.skillDef));
            Assert.All(ElementalistWeapons.weaponSkillDefs, def =>
            {
                Assert.Equal(typeof(EntityStates.Idle), def.activationState.stateType);
                Assert.Equal("Weapon", def.activationStateMachineName);
                Assert.False(def.isCombatSkill);
            });
            for (int w = 0; w < 3; w++)
            {
                for (int slot = 0; slot < 3; slot++)
                {
                    // Weapon w's slot s sits at 4 + 3 * w + s. So the axe secondary (w = 1, s = 1)
                    // is row 8, and the crossbow utility (w = 2, s = 2) is row 12, the last weapon
                    // row.
                    Assert.Equal(Rows(weapons[w])[slot], rows[4 + 3 * w + slot].skillFamily.variants.Select(v => v.skillDef));
                }
            }
            // Assert.Same needs the same instance, not just an equal name, so the skill locator's
            // special slot must be the last row itself.
            Assert.Same(body.skillLocator.special, rows[13]);
            Assert.Equal("ElementalistBomb", rows[13].skillDef.skillName);
            SkillLocator.PassiveSkill passive = body.skillLocator.passiveSkill;
            Assert.True(passive.enabled);
            Assert.Equal(TokenPrefix + "KEYWORD_BURN", passive.keywordToken);
            Assert.Equal("Stoke the Flames", Language.GetString(passive.skillNameToken));
        }

        // J5: with the crossbow and Flaring Bolt chosen the primary key runs Flaring Bolt and the crossbow arm is up;
        // the axe chosen on respawn swaps all three slots and raises the sword arm.
        [Fact]
        public void J5_ChosenWeaponFillsTheSlotsAndArms()
        {
            // The extra pair names a row and the variant to choose on it, here Flaring Bolt on the
            // crossbow's primary row. The other two crossbow rows keep their first variant.
            CharacterBody body = Respawn("SmolderingCrossbow", ("ElementalistSmolderingCrossbowPrimary", "ElementalistFlaringBolt"));
            Assert.Equal("ElementalistFlaringBolt", body.skillLocator.primary.skillDef.skillName);
            Assert.Equal(new[] { FireCrossbowSkills.secondaries[0], FireCrossbowSkills.utilities[0] }, new[] { body.skillLocator.secondary.skillDef, body.skillLocator.utility.skillDef });
            Assert.Equal(ElementalistWeapon.SmolderingCrossbow, body.GetComponent<ElementalistLoadout>().weapon);
            Animator animator = Model(body).GetComponent<Animator>();
            // The local function captures the animator variable, not its current value. After the
            // reassignment below, it therefore measures the axe body's animator. Layers are looked
            // up by name plus ", Override".
            float Weight(string layer) => animator.GetLayerWeight(animator.GetLayerIndex(layer + ", Override"));
            Assert.Equal(new[] { 0f, 0f, 1f }, new[] { Weight("SwordArm"), Weight("AxeArms"), Weight("CrossbowArm") });
            GameHost.Press("primary");
            Step(0.05f);
            Assert.Equal(body.skillLocator.primary.skillDef.activationState.stateType, Machine(body, "Weapon").state.GetType());
            GameHost.Release("primary");

            body = Respawn("ConflagrantAxe");
            animator = Model(body).GetComponent<Animator>();
            Assert.Equal(new[] { FireAxeSkills.primaries[0], FireAxeSkills.secondaries[0], FireAxeSkills.utilities[0] },
                new[] { body.skillLocator.primary.skillDef, body.skillLocator.secondary.skillDef, body.skillLocator.utility.skillDef });
            // The axe raises the SwordArm layer to full weight, while AxeArms stays at 0.
            Assert.Equal(new[] { 1f, 0f, 0f }, new[] { Weight("SwordArm"), Weight("AxeArms"), Weight("CrossbowArm") });
        }

        // J6: +20 armour with the sword or the axe, none with the crossbow.
        [Fact]
        public void J6_MeleeWeaponsGiveArmour()
        {
            // Each weapon gets its own respawn, and the armour is read straight from that body, in
            // weapon order.
            Assert.Equal(new[] { 20f, 20f, 0f }, weapons.Select(w => Respawn(w).armor));
        }

        // J7: the panel shows the chosen weapon's rows with the weapon and special rows; choosing another weapon
        // updates the open panel; a variant past the weapon row's end reads as the sword.
        [Fact]
        public void J7_LoadoutPanelShowsTheChosenWeaponsRows()
        {
            Respawn("InfernalSword");
            LoadoutPanelController panel = GameHost.OpenLoadoutPanel();
            // Lists only the visible rows and translates each row panel's GameObject name as a
            // token. This is how row titles such as J2's "Crossbow Utility" come back.
            string[] Shown() => panel.rows.Where(row => row.rowPanelTransform.gameObject.activeSelf)
                .Select(row => Language.GetString(row.rowPanelTransform.gameObject.name)).ToArray();
            string[] sword = { "Weapon", "Sword Primary", "Sword Secondary", "Sword Utility", "Special" };
            // Eleven rows fit the fourteen rows of J4 less the three hidden base rows. Five of
            // them are active at any time.
            Assert.Equal(11, panel.rows.Count);
            Assert.Equal(sword, Shown());
            // The panel is not reopened, so the next check shows that it follows the choice while
            // it stays open.
            Assert.True(GameHost.SetSkillVariant("ElementalistWeapon", "ElementalistSmolderingCrossbow"));
            Assert.Equal(new[] { "Weapon", "Crossbow Primary", "Crossbow Secondary", "Crossbow Utility", "Special" }, Shown());

            var loadout = new Loadout();
            GameHost.localUser.userProfile.CopyLoadout(loadout);
            // Slot 3 is the weapon row of J4, which has three variants, numbered 0 to 2. Variant 7
            // is past its end and must show the same rows as the sword.
            loadout.bodyLoadoutManager.SetSkillVariant(Player.bodyIndex, 3, 7u);
            GameHost.localUser.userProfile.SetLoadout(loadout);
            Assert.Equal(sword, Shown());
        }

        // J8: the strip keeps the passive, the chosen weapon's rows named by their action, and the Special; rows
        // already in the list before the call stay.
        [Fact]
        public void J8_SkillStripKeepsTheChosenWeaponsRows()
        {
            Respawn("ConflagrantAxe");
            var strip = GameHost.BuildSkillStrip();
            // For the axe the strip holds the passive's name, the axe's three skill names and Bomb
            // from the Special. The hidden rows and the other weapons' rows are left out.
            Assert.Equal(new[] { "Stoke the Flames", "Igniting Chop", "Blazing Guillotine", "Fiery Charge", "Bomb" }, strip.Select(row => row.titleString));
            // Entries 1 to 3 are tied to the primary, secondary and utility inputs, in slot order.
            Assert.Equal(new[] { "PrimarySkill", "SecondarySkill", "UtilitySkill" }, strip.Skip(1).Take(3).Select(row => row.actionName));

            // The prefilled entry checks that BuildSkillStripDisplayData appends to the list it is
            // given instead of clearing it.
            var before = new CharacterSelectController.StripDisplayData { titleString = "other" };
            var dest = new List<CharacterSelectController.StripDisplayData> { before };
            var bodyInfo = new CharacterSelectController.BodyInfo(Player.bodyIndex);
            // A throwaway controller is made on its own GameObject only to call the builder. It is
            // destroyed straight after, so it does not stay in the scene for later tests.
            var select = new GameObject("CharacterSelect").AddComponent<CharacterSelectController>();
            select.BuildSkillStripDisplayData(GameHost.localUser.userProfile.loadout, ref bodyInfo, dest);
            UnityEngine.Object.Destroy(select.gameObject);
            // The result must be the prefilled "other", followed by the same five titles as the
            // strip built above, in the same order.
            Assert.Equal(new[] { "other" }.Concat(strip.Select(row => row.titleString)), dest.Select(row => row.titleString));
        }

        // J9: one skin controller on the model with the one skin DEFAULT_SKIN over the model's renderers.
        [Fact]
        public void J9_OneDefaultSkin()
        {
            CharacterBody body = Respawn("InfernalSword");
            // Assert.Single checks that there is exactly one controller and returns it for the
            // next checks.
            ModelSkinController skins = Assert.Single(Model(body).GetComponents<ModelSkinController>());
            SkinDef skin = Assert.Single(skins.skins);
            Assert.Equal("DEFAULT_SKIN", skin.name);
            // The skin and the CharacterModel are compared only by count: one renderer info in the
            // skin for each base renderer.
            Assert.Equal(Model(body).GetComponent<CharacterModel>().baseRendererInfos.Length, skin.rendererInfos.Length);
        }

        // J10: the game summons the AI master on the player's side next to a Golem, and its body uses its skills on it.
        [Fact]
        public void J10_AiMasterUsesItsSkillsOnAGolem()
        {
            // The Golem stands 3 units from where the ally is summoned, at (60, 0, 3) against (60,
            // 0, 0), so the fight starts at close range.
            CharacterBody golem = Spawn("GolemMaster", 60f, 0f, 3f);
            CharacterMaster ally = new MasterSummon
            {
                masterPrefab = MasterCatalog.FindMasterPrefab("ElementalistMonsterMaster"),
                position = new Vector3(60f, 0f, 0f),
                teamIndexOverride = TeamIndex.Player,
            }.Perform();
            try
            {
                CharacterBody body = ally.GetBody();
                Assert.Equal("ElementalistBody", BodyCatalog.GetBodyPrefab(body.bodyIndex).name);
                // Hits runs the given action and returns the damage reports made meanwhile. Only
                // hits by the ally's body on this Golem are kept, reduced to their damage sources.
                HashSet<DamageSource> sources = Hits(() => Step(2f)).Where(report => report.attackerBody == body && report.victimBody == golem)
                    .Select(report => report.damageInfo.damageType.damageSource).ToHashSet();
                // xUnit's Subset takes the expected superset first. So primary, secondary and
                // utility must all be among the sources, and other sources may appear as well.
                Assert.Subset(sources, new HashSet<DamageSource> { DamageSource.Primary, DamageSource.Secondary, DamageSource.Utility });
                // The Special is checked by spent stock rather than by a hit. So a bomb that has
                // not landed within the two seconds still counts.
                Assert.True(body.skillLocator.special.stock < body.skillLocator.special.maxStock);
            }
            finally
            {
                // The finally block removes the summoned body and master even when an assertion
                // fails, so they are not left behind for later tests.
                UnityEngine.Object.Destroy(ally.GetBodyObject());
                UnityEngine.Object.Destroy(ally.gameObject);
            }
        }

        // J11: the SwordGroup's box hangs under the aim pivot, which pitches up 30° with a 30° aim; AxeWideGroup's box
        // sits where the sword's does, twice as wide; without a sword box there is no wide group.
        [Fact]
        public void J11_SwordPivotFollowsAimAndAxeGroupIsWide()
        {
            CharacterBody body = Respawn("InfernalSword");
            Transform model = Model(body);
            Transform pivot = model.Find("MeleeAimPivot");
            Transform swordBox = model.GetComponent<ChildLocator>().FindChild("SwordHitbox");
            // The hitbox is found through the model's ChildLocator and must be a direct child of
            // the pivot found by name.
            Assert.Same(pivot, swordBox.parent);
            HitBoxGroup[] groups = model.GetComponents<HitBoxGroup>();
            Assert.Same(swordBox, groups.Single(g => g.groupName == "SwordGroup").hitBoxes.Single().transform);
            Transform wideBox = groups.Single(g => g.groupName == "AxeWideGroup").hitBoxes.Single().transform;
            Assert.Same(pivot, wideBox.parent);
            Assert.Equal(swordBox.localPosition, wideBox.localPosition);
            // Only x is doubled: a sword box scaled (1, 2, 3) gives a wide box of (2, 2, 3).
            Assert.Equal(Vector3.Scale(swordBox.localScale, new Vector3(2f, 1f, 1f)), wideBox.localScale);

            // A unit vector 30° above the horizontal along +z: sin 30° is 0.5 and cos 30° is
            // √0.75, about 0.866.
            var up30 = new Vector3(0f, 0.5f, Mathf.Sqrt(0.75f));
            // Aiming at a point ten units along that direction from the aim origin gives a 30°
            // pitch. After one step, the pivot's local forward must match that vector within
            // 0.001.
            GameHost.SetAim(body.inputBank.aimOrigin + up30 * 10f);
            Step(0.05f);
            Assert.True(Vector3.Distance(up30, pivot.localRotation * Vector3.forward) < 0.001f);
            GameHost.SetAim(body.inputBank.aimOrigin + Vector3.forward * 10f);
            Step(0.05f);
            Assert.True(Vector3.Distance(Vector3.forward, pivot.localRotation * Vector3.forward) < 0.001f);

            // A model without a SwordHitbox gets no wide group, and says why.
            var bare = new GameObject("BareModel");
            bare.AddComponent<ChildLocator>();
            // Capture returns the log lines written during the call. The warning is matched by its
            // ending only, so any prefix the logger adds does not matter.
            Assert.Contains(Capture(() => FireAxeSkills.CreateWideHitBox(bare)), line => line.EndsWith("Missing SwordHitbox, Flaring Rend won't hit anything"));
            Assert.Empty(bare.GetComponents<HitBoxGroup>());
            UnityEngine.Object.Destroy(bare);
        }

        // J12: the Elementalist's jump clears the air-control lock a sail set in the air; a Golem's jump keeps it, and
        // a sail on the ground sets nothing.
        [Fact]
        public void J12_JumpClearsTheAirLockForTheElementalistOnly()
        {
            CharacterBody body = Respawn("InfernalSword");
            CharacterMotor motor = body.characterMotor;
            // Right after the respawn, Sail leaves the lock off, which is the grounded case.
            ElementalistPhysics.Sail(motor);
            Assert.False(motor.disableAirControlUntilCollision);
            // The first jump and a 0.1 s step put the body in the air, where Sail does set the
            // lock.
            Tap("jump");
            Step(0.1f);
            ElementalistPhysics.Sail(motor);
            Assert.True(motor.disableAirControlUntilCollision);
            // This is the second jump, which the body has because J1 shows a maxJumpCount of 2.
            // The lock is read right after the tap, with no step in between.
            Tap("jump");
            Assert.False(motor.disableAirControlUntilCollision);
            Assert.True(motor.velocity.y > 0f);

            CharacterBody golem = Spawn("GolemMaster", 0f, 0f, 40f);
            golem.characterMotor.disableAirControlUntilCollision = true;
            // The Golem's jump goes straight through ApplyJumpVelocity with both multipliers at 1.
            // Its lock must survive, which limits the clearing to the Elementalist.
            EntityStates.GenericCharacterMain.ApplyJumpVelocity(golem.characterMotor, golem, 1f, 1f);
            Assert.True(golem.characterMotor.disableAirControlUntilCollision);
        }

        // J15: icons come from Icons/ beside the plug-in as clamped full-rect sprites pivoted at the centre; a missing
        // file logs and gives the fallback; an unknown vanilla buff logs and gives CloakSpeed's icon.
        [Fact]
        public void J15_IconsFromThePluginFolderWithFallbacks()
        {
            Sprite icon = SkillCatalog.GetSkillDef(SkillCatalog.FindSkillIndexByName("ElementalistFlaringBolt")).icon;
            // The icon's texture is 4 pixels wide. The rect from 0 to 4 on both axes shows the
            // sprite covers the whole texture, and the pivot (0.5, 0.5) is its centre in
            // normalised units.
            Assert.Equal(4, icon.texture.width);
            Assert.Equal(TextureWrapMode.Clamp, icon.texture.wrapMode);
            Assert.Equal(new Rect(0f, 0f, 4f, 4f), icon.rect);
            Assert.Equal(new Vector2(0.5f, 0.5f), icon.pivot);

            Sprite fallback = icon;
            Sprite loaded = null;
            // The expected path follows the logged one: the skill name "NoSuchSkill" becomes
            // "texNoSuchSkill.png" under Icons/Fire in the test's base directory.
            string path = System.IO.Path.Combine(AppContext.BaseDirectory, "Icons", "Fire", "texNoSuchSkill.png");
            Assert.Contains(Capture(() => loaded = ElementalistIcons.FireSkill("NoSuchSkill", fallback)), line => line.EndsWith("Missing icon " + path));
            // Assert.Same needs the same instance, so the fallback sprite itself comes back, not a
            // copy.
            Assert.Same(fallback, loaded);
            // Load gives null for a file that does not exist. No log line is checked for this
            // case.
            Assert.Null(ElementalistIcons.Load("texNoSuch.png"));
            string[] lines = Capture(() => loaded = ElementalistIcons.Buff("NoSuchBuff", "NoSuchVanillaBuff"));
            Assert.Contains(lines, line => line.EndsWith("Missing vanilla buff NoSuchVanillaBuff, using CloakSpeed's icon instead"));
            // The fallback is CloakSpeed's own icon sprite, loaded through LegacyResourcesAPI.
            Assert.Same(LegacyResourcesAPI.Load<BuffDef>("BuffDefs/CloakSpeed").iconSprite, loaded);
        }

        // J16: the three extra banks are asked for once, at the run's start, and not again by crossbow shots.
        [Fact]
        public void J16_ExtraSoundBanksAskedForOnce()
        {
            Respawn("SmolderingCrossbow");
            Tap("primary");
            Step(1f);
            // Equality with exactly these three names, in this order, means that neither the shot
            // nor the second of stepping requested any bank again.
            Assert.Equal(new[] { "char_Merc", "char_Mage", "char_Commando" }, AkBankManager.requestedBanks);
        }

        // J17: the mod's buffs, projectiles, effects, states, sounds, body, survivor, master and skills are in the
        // game's catalogs with indices.
        [Fact]
        public void J17_ContentIsInTheCatalogs()
        {
            string[] buffs = { "ElementalistBurn", "ElementalistSolarFlare", "ElementalistSolarFlareEmpower", "ElementalistBlazingCharge",
                "ElementalistSuperheatedExecutioner", "ElementalistDeflagrated", "ElementalistBlisteringBolts", "ElementalistOverheatedSystems" };
            Assert.All(buffs, name => Assert.NotEqual(BuffIndex.None, BuffCatalog.FindBuffIndex(name)));
            var projectiles = new List<string>();
            // Indices are read from 0 up to the first one that gives no prefab. The test uses
            // UnityEngine.Object's conversion to bool for this.
            for (int i = 0; ProjectileCatalog.GetProjectilePrefab(i); i++)
            {
                projectiles.Add(ProjectileCatalog.GetProjectilePrefab(i).name);
            }
            // Nine projectile prefabs carry the Elementalist prefix, and the next two lines name
            // two of them.
            Assert.Equal(9, projectiles.Count(name => name.StartsWith("Elementalist")));
            Assert.Contains("ElementalistBombProjectile", projectiles);
            Assert.Contains("ElementalistPyrobolt", projectiles);
            var effects = new List<string>();
            // Effects are walked the same way, casting the counter to EffectIndex until a def
            // comes back null.
            for (int i = 0; EffectCatalog.GetEffectDef((EffectIndex)i) != null; i++)
            {
                effects.Add(EffectCatalog.GetEffectDef((EffectIndex)i).prefab.name);
            }
            Assert.Contains("ElementalistInscriptionEffect", effects);
            Assert.Contains("ElementalistFireBurst", effects);
            Assert.Contains("ElementalistMagmaCleftEffect", effects);
            Assert.Contains("ElementalistEmbeddedBolt", effects);
            // Counts the types in the mod's assembly that the state catalog knows, treating a
            // negative index as not registered. 29 is the expected number of registered states.
            Assert.Equal(29, typeof(ThrowBomb).Assembly.GetTypes().Count(type => EntityStateCatalog.GetStateIndex(type) >= 0));
            // Collects the slam sounds and three single sounds. Only defs with a valid index
            // count, and Distinct counts a def listed twice only once, so five registered indices
            // are expected.
            NetworkSoundEventDef[] sounds = FireSwordSkills.ignitedInscriptionSlamSoundEvents.Concat(new[] { ElementalistAssets.swordHitSoundEvent,
                FireSwordSkills.thermalVentSoundEvent, ElementalistAssets.bombProjectilePrefab.GetComponent<ProjectileImpactExplosion>().lifetimeExpiredSound }).ToArray();
            Assert.Equal(5, sounds.Select(def => def.index).Where(index => index != NetworkSoundEventIndex.Invalid).Distinct().Count());
            GameObject body = BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex("ElementalistBody"));
            Assert.NotNull(SurvivorCatalog.FindSurvivorDefFromBody(body));
            // The monster master must point at the same body prefab as the body catalog's entry,
            // not a copy.
            Assert.Same(body, MasterCatalog.FindMasterPrefab("ElementalistMonsterMaster").GetComponent<CharacterMaster>().bodyPrefab);
            // Every variant of every row must be the catalog's own instance at its skillIndex.
            // This shows that each skill def was registered and given its index.
            Assert.All(body.GetComponents<GenericSkill>().SelectMany(row => row.skillFamily.variants),
                v => Assert.Same(v.skillDef, SkillCatalog.GetSkillDef(v.skillDef.skillIndex)));
        }
    }
}
