/*
 * Registers the Elementalist as a playable survivor on the SurvivorBase framework. The overrides
 * supply names, base stats and the list of model renderers, and InitializeCharacter builds
 * everything in a fixed order. First, parts go onto the live model and the lobby display. Next,
 * the element and weapon modules fill their static skill arrays. Only after that are state
 * machines, skills, skins and the AI master created. The loadout ends up with one visible weapon
 * row, nine weapon-by-slot rows and a special, while the base primary, secondary and utility slots
 * stay hidden.
 */
using BepInEx.Configuration;
using ElementalistMod.Modules;
using ElementalistMod.Modules.Characters;
using UnityEngine;
using ElementalistMod.Survivors.Elementalist.Components;
using ElementalistMod.Survivors.Elementalist.Elements.Fire;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Axe;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword;
using EntityStates;
using RoR2;
using RoR2.Skills;

namespace ElementalistMod.Survivors.Elementalist {
    public class ElementalistSurvivor : SurvivorBase<ElementalistSurvivor> {
        /// <summary>
        /// True only for a live body whose bodyIndex equals this survivor's prefab body index.
        /// Unity's object truthiness makes a null or destroyed body, a missing instance or a
        /// missing prefab body return false rather than throw. The armor hook in
        /// ElementalistWeapons uses this to leave every other survivor alone.
        /// </summary>
        public static bool IsElementalist(CharacterBody body) => body && CharacterBase<ElementalistSurvivor>.instance != null && CharacterBase<ElementalistSurvivor>.instance.prefabCharacterBody && body.bodyIndex == CharacterBase<ElementalistSurvivor>.instance.prefabCharacterBody.bodyIndex;
        /// <summary>
        /// Every language key for this survivor is this prefix plus a suffix, so
        /// ElementalistTokens, ElementalistWeapons and the skill definitions here must all build
        /// keys from this same constant or lookups miss.
        /// </summary>
        public const string ELEMENTALIST_PREFIX = "CALLAVO_ELEMENTALIST_";
        public override string assetBundleName => "elementalistbundle";

        public override string bodyName => "ElementalistBody";

        public override string masterName => "ElementalistMonsterMaster";
        public override string modelPrefabName => "mdlHenry";
        public override string displayPrefabName => "HenryDisplay";

        public override string survivorTokenPrefix => ELEMENTALIST_PREFIX;

        /// <summary>
        /// A new BodyInfo is built on every read and calls assetBundle.LoadAsset, so assetBundle
        /// must be loaded before this is read. With armor 0, the melee bonus from
        /// ElementalistWeapons is the Elementalist's whole flat armor.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo {
            bodyName = bodyName,
            bodyNameToken = ELEMENTALIST_PREFIX + "NAME",
            subtitleNameToken = ELEMENTALIST_PREFIX + "SUBTITLE",

            characterPortrait = ElementalistIcons.LoadTexture("texElementalistPortrait.png", assetBundle.LoadAsset<Texture>("texHenryIcon")),
            bodyColor = Color.white,
            sortPosition = 100,

            crosshair = Asset.LoadCrosshair("Standard"),
            podPrefab = RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            maxHealth = 110,
            healthRegen = 1.5f,
            armor = 0f,

            damage = 12f,
            crit = 5f,

            moveSpeed = 7f,
            jumpCount = 2
        };

        /// <summary>
        /// Only the parts that need it set a material: glow parts share ElementGlowMaterial and
        /// orange trim parts share SwordOrangeMaterial. The boot and foot entries index
        /// ElementalistModel's name arrays at 0 and 1, so those arrays need at least two entries
        /// each.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => [
            new CustomRendererInfo { childName = "SwordModel", material = Materials.LoadMaterial(assetBundle, "matHenry") },
            new CustomRendererInfo { childName = "GunModel" },
            new CustomRendererInfo { childName = "Model" },
            new CustomRendererInfo { childName = "HeadModel" },

            new CustomRendererInfo { childName = ElementalistModel.bootChildNames[0] },
            new CustomRendererInfo { childName = ElementalistModel.bootChildNames[1] },
            new CustomRendererInfo { childName = "Pteruge" },
            new CustomRendererInfo { childName = "Tabard" },
            new CustomRendererInfo { childName = "Orb" },
            new CustomRendererInfo { childName = "OrbGlow", material = ElementalistModel.ElementGlowMaterial },
            new CustomRendererInfo { childName = "SwordBlade" },
            new CustomRendererInfo { childName = "SwordBladeGlow", material = ElementalistModel.ElementGlowMaterial },
            new CustomRendererInfo { childName = "SwordHandle" },
            new CustomRendererInfo { childName = "SwordHandleOrange", material = ElementalistModel.SwordOrangeMaterial },
            new CustomRendererInfo { childName = "SwordHandleGlow", material = ElementalistModel.ElementGlowMaterial },
            new CustomRendererInfo { childName = "SwordGuard", material = ElementalistModel.SwordOrangeMaterial },
            new CustomRendererInfo { childName = "SwordGuardGlow", material = ElementalistModel.ElementGlowMaterial },
            new CustomRendererInfo { childName = "AxeHandle" },
            new CustomRendererInfo { childName = "AxeHandleOrange", material = ElementalistModel.SwordOrangeMaterial },
            new CustomRendererInfo { childName = "AxeHandleGlow", material = ElementalistModel.ElementGlowMaterial },
            new CustomRendererInfo { childName = "AxeBlade" },
            new CustomRendererInfo { childName = "AxeBladeOrange", material = ElementalistModel.SwordOrangeMaterial },
            new CustomRendererInfo { childName = "AxeBladeGlow", material = ElementalistModel.ElementGlowMaterial },
            new CustomRendererInfo { childName = "CrossbowStock" },
            new CustomRendererInfo { childName = "CrossbowStockOrange", material = ElementalistModel.SwordOrangeMaterial },
            new CustomRendererInfo { childName = "CrossbowStockGlow", material = ElementalistModel.ElementGlowMaterial },
            new CustomRendererInfo { childName = "CrossbowLimbs" },
            new CustomRendererInfo { childName = "CrossbowLimbsOrange", material = ElementalistModel.SwordOrangeMaterial },
            new CustomRendererInfo { childName = "CrossbowLimbsGlow", material = ElementalistModel.ElementGlowMaterial },
            new CustomRendererInfo { childName = "CrossbowBolt" },
            new CustomRendererInfo { childName = "CrossbowBoltOrange", material = ElementalistModel.SwordOrangeMaterial },
            new CustomRendererInfo { childName = "CrossbowBoltGlow", material = ElementalistModel.ElementGlowMaterial },

            new CustomRendererInfo { childName = ElementalistModel.footChildNames[0] },
            new CustomRendererInfo { childName = ElementalistModel.footChildNames[1] },
        ];

        public override UnlockableDef characterUnlockableDef => null;

        public override ItemDisplaysBase itemDisplays { get; } = null;

        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        public override void Initialize() {
            base.Initialize();
        }

        public override void InitializeCharacter() {
            // Runs first, ahead of every step below that uses characterModelObject, displayPrefab,
            // prefabCharacterModel, bodyPrefab or assetBundle.
            base.InitializeCharacter();

            // Components. Glow sits on the live model; the display gets its own copy and reports back its renderer order for tinting.
            ElementalistModel.AddFloatingHead(characterModelObject);
            ElementalistModel.AddFloatingHead(displayPrefab);
            ElementalistModel.AddGroundedBoots(characterModelObject);
            ElementalistModel.AddGroundedBoots(displayPrefab);
            // Only the display prefab gets FollowHips; the live model has no such call.
            ElementalistModel.FollowHips(displayPrefab);
            ElementalistModel.AddPanels(characterModelObject);
            ElementalistModel.AddPanels(displayPrefab);
            ElementalistModel.AddSwordFlames(characterModelObject);
            ElementalistModel.AddSwordFlames(displayPrefab);
            ElementalistModel.AddOrb(characterModelObject);                     // After panels so the ribs/diaphragm can orbit it
            ElementalistModel.AddOrb(displayPrefab);
            ElementalistModel.AddCrossbowMuzzle(characterModelObject);          // Just under the CrossbowBolt, before the animator copies its layout
            CrossbowAim.AddTo(characterModelObject);                            // After AddCrossbowMuzzle, which it builds off
            CrossbowChargeGlow.AddTo(characterModelObject);                     // Its own CrossbowMuzzle flash, only while charging
            ElementalistLobbyAnimator.AddTo(displayPrefab);
            ShoulderJoints.AddTo(characterModelObject);
            ShoulderJoints.AddTo(displayPrefab);
            SwordInFist.AddTo(characterModelObject);                            // After the crossbow muzzle, which rides these hands
            SwordInFist.AddTo(displayPrefab);
            LogbookModel.AddTo(prefabCharacterModel.gameObject);                // After SwordInFist: a 180 deg turn would flip its bone picks
            // Both glow and display-renderer fixing take the CharacterModel, and they come after
            // every part has been added to the model and the display, so the parts they work over
            // already exist.
            ElementalistModel.AddBodyGlow(prefabCharacterModel);
            ElementalistModel.FixDisplayRenderers(displayPrefab, prefabCharacterModel);

            // Elementalist
            ElementalistStates.Init();
            ElementalistTokens.Init();
            ElementalistAssets.Init(assetBundle);
            // Fills weaponSkillDefs and subscribes the melee armor hook. AddWeaponRows reads that
            // array later, so this must stay ahead of InitializeSkills.
            ElementalistWeapons.Init(assetBundle);

            // Element init
            FireElement.Init();

            // Weapon init
            FireSwordSkills.Init(assetBundle);
            FireCrossbowSkills.Init(assetBundle, characterModelObject);       // Needs the model's children to exist
            FireAxeSkills.Init(assetBundle);

            ElementalistLoadoutUI.Init();
            ElementalistPhysics.Init();
            ElementalistDebug.Init();

            InitializeEntityStateMachines();
            // InitializeSkills reads FireSwordSkills, FireAxeSkills and FireCrossbowSkills arrays
            // filled by the Init calls above. Moving it before them would read those arrays before
            // they are filled.
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            // Runs last and attaches ElementalistLoadout to bodyPrefab.
            // ElementalistWeapons.GetWeapon treats any body without that component as holding the
            // InfernalSword.
            AdditionalBodySetup();
        }

        private void AdditionalBodySetup() {
            AddHitboxes();
            bodyPrefab.AddComponent<ElementalistLoadout>();
        }

        public void AddHitboxes() {
            // Melee hitboxes must ride the model + animator to swing, and a sibling source is where the sword child already sits.
            Prefabs.SetupHitBoxGroup(characterModelObject, "SwordGroup", "SwordHitbox");
            var swordHitbox = characterModelObject.GetComponent<ChildLocator>().FindChild("SwordHitbox");
            // If the model has no SwordHitbox child, the aim pivot is skipped and the hitbox stays
            // where SetupHitBoxGroup placed it.
            if (swordHitbox) MeleeAimPivot.Setup(characterModelObject, swordHitbox);

            // The sword keeps its narrow one-bone "SwordHitbox" group above; the axe gets its own wide group.
            FireAxeSkills.CreateWideHitBox(characterModelObject);
        }

        public override void InitializeEntityStateMachines() {
            // The machine names matter: weapon-row skills activate on "Weapon" and the bomb
            // special on "Weapon2", so renaming either machine breaks the skills that name it.
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(EntityStates.GenericCharacterMain), typeof(EntityStates.SpawnTeleporterState));

            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2");
        }

        public override void InitializeSkills() {
            Skills.ClearGenericSkills(bodyPrefab);
            AddPassiveSkill();
            AddHiddenSkillSlots();
            AddWeaponRows();
            AddSpecialSkills();
        }

        private void AddPassiveSkill() {
            // The passive shows through SkillLocator only. Its keywordToken pulls in the
            // Elementalist Burn text registered in ElementalistTokens.
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = ELEMENTALIST_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = ELEMENTALIST_PREFIX + "PASSIVE_DESCRIPTION",
                keywordToken = ELEMENTALIST_PREFIX + "KEYWORD_BURN",
                icon = ElementalistIcons.Load("Fire/texStokeTheFlames.png", assetBundle.LoadAsset<Sprite>("texPassiveIcon")),
            };
        }

        // The base primary/secondary/utility slots stay hidden; the visible loadout is the weapon rows and the special.
        private void AddHiddenSkillSlots() {
            // Each hidden slot still gets a real skill, the first entry of the matching
            // FireSwordSkills array. Those arrays must therefore be filled and non-empty before
            // this runs, or indexing [0] throws.
            GenericSkill primarySlot = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary, true);
            HideSlot(primarySlot);
            Skills.AddPrimarySkills(bodyPrefab, FireSwordSkills.primaries[0]);

            GenericSkill secondarySlot = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary, true);
            HideSlot(secondarySlot);
            Skills.AddSecondarySkills(bodyPrefab, FireSwordSkills.secondaries[0]);

            GenericSkill utilitySlot = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility, true);
            HideSlot(utilitySlot);
            Skills.AddUtilitySkills(bodyPrefab, FireSwordSkills.utilities[0]);
        }

        private static void HideSlot(GenericSkill slot)
        {
            slot.hideInCharacterSelect = true;
            slot.hideInLoadoutSelect = true;
        }

        // Creates the single visible ElementalistWeapon family plus one GenericSkill per member/slot
        // pair (e.g. "ElementalistSmolderingCrossbowPrimary"). Each row's variant list is exactly its weapon's skills.
        private void AddWeaponRows() {
            // The weapon row uses weaponRowName for both its GenericSkill and its family.
            // TryGetRowWeapon returns false for that name, which keeps it apart from the nine
            // per-weapon rows built below.
            GenericSkill weaponSlot = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, ElementalistWeapons.weaponRowName, ElementalistWeapons.weaponRowName, false);
            weaponSlot.loadoutTitleToken = ELEMENTALIST_PREFIX + "WEAPON_ROW";
            foreach (var skillDef in ElementalistWeapons.weaponSkillDefs) {
                // Null entries are skipped, so a weapon whose SkillDef was never created just
                // doesn't appear in the weapon row.
                if (skillDef) Skills.AddSkillsToFamily(weaponSlot.skillFamily, skillDef);
            }

            // Three weapons by three slots gives nine rows. For example, (InfernalSword, Primary)
            // becomes "ElementalistInfernalSwordPrimary", which TryGetRowWeapon maps back to
            // InfernalSword.
            AddWeaponRow(ElementalistWeapon.InfernalSword, SkillSlot.Primary, FireSwordSkills.primaries);
            AddWeaponRow(ElementalistWeapon.InfernalSword, SkillSlot.Secondary, FireSwordSkills.secondaries);
            AddWeaponRow(ElementalistWeapon.InfernalSword, SkillSlot.Utility, FireSwordSkills.utilities);

            AddWeaponRow(ElementalistWeapon.ConflagrantAxe, SkillSlot.Primary, FireAxeSkills.primaries);
            AddWeaponRow(ElementalistWeapon.ConflagrantAxe, SkillSlot.Secondary, FireAxeSkills.secondaries);
            AddWeaponRow(ElementalistWeapon.ConflagrantAxe, SkillSlot.Utility, FireAxeSkills.utilities);

            AddWeaponRow(ElementalistWeapon.SmolderingCrossbow, SkillSlot.Primary, FireCrossbowSkills.primaries);
            AddWeaponRow(ElementalistWeapon.SmolderingCrossbow, SkillSlot.Secondary, FireCrossbowSkills.secondaries);
            AddWeaponRow(ElementalistWeapon.SmolderingCrossbow, SkillSlot.Utility, FireCrossbowSkills.utilities);
        }

        private void AddWeaponRow(ElementalistWeapon weapon, SkillSlot slot, SkillDef[] skills)
        {
            string rowName = ElementalistWeapons.RowName(weapon, slot);
            GenericSkill row = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, rowName, rowName, false);
            // The title token for (ConflagrantAxe, Secondary) ends in
            // "_WEAPON_CONFLAGRANTAXE_ROW_SECONDARY". That key must match one registered in
            // ElementalistWeapons.AddTokens, or the row title shows the raw key.
            row.loadoutTitleToken = ElementalistWeapons.RowTitleToken(weapon, slot);

            Skills.AddSkillsToFamily(row.skillFamily, skills);
        }

        private void AddSpecialSkills() {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special, false);
            // One charge, recharging every 10 seconds. The bomb runs on "Weapon2" at Skill
            // interrupt priority, apart from the "Weapon" machine the weapon-row SkillDefs name.
            // mustKeyPress false lets a held key throw again as soon as the charge returns.
            SkillDef bombSkillDef = Skills.CreateSkillDef(new SkillDefInfo {
                skillName = "ElementalistBomb",
                skillNameToken = ELEMENTALIST_PREFIX + "SPECIAL_BOMB_NAME",
                skillDescriptionToken = ELEMENTALIST_PREFIX + "SPECIAL_BOMB_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texSpecialIcon"),

                activationState = new SerializableEntityStateType(typeof(SkillStates.ThrowBomb)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.Skill,

                baseMaxStock = 1,
                baseRechargeInterval = 10f,

                isCombatSkill = true,
                mustKeyPress = false
            });

            Skills.AddSpecialSkills(bodyPrefab, bombSkillDef);
        }

        public override void InitializeSkins() {
            // Builds one default skin from the model's baseRendererInfos as they stand when this
            // runs. The list holds just that skin and is spread into the controller's array.
            ModelSkinController modelSkinControllerComponent = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
            CharacterModel.RendererInfo[] baseRenderInfos = prefabCharacterModel.baseRendererInfos;
            System.Collections.Generic.List<SkinDef> skins = [];

            SkinDef defaultSkin = Skins.CreateSkinDef("DEFAULT_SKIN", assetBundle.LoadAsset<Sprite>("texMainSkin"), baseRenderInfos, prefabCharacterModel.gameObject, null);

            skins.Add(defaultSkin);
            modelSkinControllerComponent.skins = [.. skins];
        }

        //Character Master is what governs the AI of your character when it is not controlled by a player (artifact of vengeance, goobo)
        public override void InitializeCharacterMaster() {
            // Builds the AI master for bodyPrefab under masterName, used when no player controls
            // the body.
            ElementalistAI.Init(bodyPrefab, masterName);
        }
    }
}
