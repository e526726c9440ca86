/*
 * Builds the fire axe kit: Init makes the buffs and their stat hook, sets up visuals, reserves
 * four modded damage types with two damage hooks, adds the text tokens, registers nine entity
 * states and fills the three skill arrays. Hit effects come at two points. The TakeDamageProcess
 * hook rescales damage before the game applies it. The server damage-dealt event adds burn or
 * weakening after the hit lands. The tuning fields at the bottom feed both the hooks and the
 * description text. CreateWideHitBox is separate and must be called with a model whose
 * ChildLocator has a SwordHitbox child.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using ElementalistMod.Modules;
using UnityEngine;
using UnityEngine.Networking;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Axe
{
    public static class FireAxeSkills
    {
        /// <summary>
        /// Name given to the HitBoxGroup made by CreateWideHitBox; any code that looks up the wide
        /// hitbox by group name must use this exact string.
        /// </summary>
        public const string wideHitBoxGroupName = "AxeWideGroup";

        /// <summary>
        /// Null until CreateSkillDefs runs inside Init, then each array holds three defs in the
        /// order they are built there.
        /// </summary>
        public static SkillDef[] primaries;
        public static SkillDef[] secondaries;
        public static SkillDef[] utilities;

        /// <summary>
        /// Set by CreateBuffs and read by the stat hook and by HealthComponent_TakeDamageProcess,
        /// so they must exist before any body can carry them.
        /// </summary>
        public static BuffDef fieryChargeArmorBuff;
        public static BuffDef executionerBuff;
        public static BuffDef deflagratedBuff;

        /// <summary>
        /// Reserved in CreateDamageTypes; the first two are read before damage is applied, the last
        /// two after it is dealt.
        /// </summary>
        public static DamageAPI.ModdedDamageType ignitingChopDamageType;
        public static DamageAPI.ModdedDamageType blisteringCleaveDamageType;
        public static DamageAPI.ModdedDamageType flaringRendDamageType;
        public static DamageAPI.ModdedDamageType deflagratingStrikeDamageType;

        /// <summary>
        /// Shared by AddTokens and both skill def builders, which add "_NAME" and "_DESCRIPTION" to
        /// it, so token keys and skill defs match only while all three use this prefix.
        /// </summary>
        private const string prefix = "CALLAVO_ELEMENTALIST_FIRE_AXE_";

        // The game's own mass threshold, or the fallback before it has loaded.
        public static float HeavyMassThreshold
        {
            get
            {
                // Any value of zero or less counts as not loaded yet and gives the 300 fallback.
                return EntityStates.Toolbot.ToolbotDash.massThresholdForKnockback > 0f
                    ? EntityStates.Toolbot.ToolbotDash.massThresholdForKnockback
                    : fieryChargeFallbackHeavyMass;
            }
        }

        /// <summary>
        /// Each call adds the stat hook and both damage hooks again and reserves new damage types,
        /// so Init must run only once.
        /// </summary>
        public static void Init(AssetBundle assetBundle)
        {
            CreateBuffs();
            FireAxeVisuals.Init();
            CreateDamageTypes();
            AddTokens();
            RegisterStates();
            CreateSkillDefs(assetBundle);
        }

        // Copies the sword hitbox, widened, into its own group for Flaring Rend.
        public static void CreateWideHitBox(GameObject model)
        {
            // FindChild gives a missing Transform when the name is absent, which the next check
            // catches.
            Transform swordHitbox = model.GetComponent<ChildLocator>().FindChild("SwordHitbox");
            if (!swordHitbox)
            {
                // Returns with no group added, so nothing registers under wideHitBoxGroupName.
                Log.Error("Missing SwordHitbox, Flaring Rend won't hit anything");
                return;
            }

            GameObject wideHitbox = new GameObject("AxeWideHitbox");
            wideHitbox.layer = LayerIndex.projectile.intVal;
            // Parented to the sword hitbox's own parent and given its local pose, so it follows
            // the same bone and starts as an exact copy.
            wideHitbox.transform.SetParent(swordHitbox.parent, false);
            wideHitbox.transform.localPosition = swordHitbox.localPosition;
            wideHitbox.transform.localRotation = swordHitbox.localRotation;
            // Only the X scale grows. A sword scale of (1, 1, 2) times the 2 multiplier gives (2,
            // 1, 2).
            wideHitbox.transform.localScale = Vector3.Scale(swordHitbox.localScale, new Vector3(flaringRendWidthMultiplier, 1f, 1f));

            // The group goes on the model root and holds just the one new hitbox.
            HitBoxGroup hitBoxGroup = model.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = wideHitBoxGroupName;
            hitBoxGroup.hitBoxes = new HitBox[] { wideHitbox.AddComponent<HitBox>() };
        }

        private static void CreateBuffs()
        {
            fieryChargeArmorBuff = Modules.Content.CreateAndAddBuff("ElementalistBlazingCharge", ElementalistIcons.Buff("FieryCharge", "ArmorBoost"), new Color(1f, 0.5f, 0.1f), false, false);
            executionerBuff = Modules.Content.CreateAndAddBuff("ElementalistSuperheatedExecutioner", ElementalistIcons.Buff("SuperheatedExecutioner", "FullCrit"), new Color(1f, 0.25f, 0.1f), false, false);
            deflagratedBuff = Modules.Content.CreateAndAddBuff("ElementalistDeflagrated", ElementalistIcons.Buff("SuperheatedExecutioner", "Weak"), new Color(1f, 0.4f, 0.1f), false, true);
            // Hidden so it does not show among the target's buff icons; it is applied together
            // with the game's Weak buff in OnServerDamageDealt.
            deflagratedBuff.isHidden = true;

            // Runs on every stat recalculation. The charge buff adds a flat 30 armor. The
            // executioner buff adds 0.5 to the move speed multiplier, so it stacks with other
            // speed bonuses instead of compounding them.
            RecalculateStatsAPI.GetStatCoefficients += (body, args) =>
            {
                if (body.HasBuff(fieryChargeArmorBuff))
                {
                    args.armorAdd += fieryChargeArmor;
                }
                if (body.HasBuff(executionerBuff))
                {
                    args.moveSpeedMultAdd += executionerMoveSpeedBonus;
                }
            };
        }

        private static void CreateDamageTypes()
        {
            ignitingChopDamageType = DamageAPI.ReserveDamageType();
            blisteringCleaveDamageType = DamageAPI.ReserveDamageType();
            flaringRendDamageType = DamageAPI.ReserveDamageType();
            deflagratingStrikeDamageType = DamageAPI.ReserveDamageType();

            // The hook runs before the original damage handling so it can change damageInfo; the
            // event runs only on the server after damage is dealt.
            On.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        /// <summary>
        /// The skill states deal their base coefficient, and this method scales damageInfo.damage
        /// by a ratio to that base. Several factors can apply to one hit, and they multiply
        /// together.
        /// </summary>
        private static void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Attacks with no attacker, or with an attacker lacking a CharacterBody, get no
            // changes here.
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            CharacterBody victimBody = self.body;

            // Dead victims are skipped too, but orig is still called below.
            if (attackerBody && victimBody && self.alive)
            {
                if (DamageAPI.HasModdedDamageType(damageInfo, ignitingChopDamageType))
                {
                    // With 3 Burn stacks the factor is (2.5 + 3 × 0.25) / 2.5 = 1.3. Stacks are
                    // capped at 6, so the most it can reach is 4 / 2.5 = 1.6.
                    int stacks = Mathf.Min(ElementalistBurn.GetStacks(victimBody), ignitingChopMaxBonusStacks);
                    damageInfo.damage *= (ignitingChopDamage + stacks * ignitingChopBonusPerStack) / ignitingChopDamage;
                }

                if (DamageAPI.HasModdedDamageType(damageInfo, blisteringCleaveDamageType))
                {
                    float distance = Vector3.Distance(attackerBody.corePosition, victimBody.corePosition);
                    // Closeness is 1 at 2 m or nearer and 0 at 6 m or farther. At 4 m, InverseLerp
                    // gives 0.5, so closeness is 0.5.
                    float closeness = 1f - Mathf.InverseLerp(blisteringCleaveNearDistance, blisteringCleaveFarDistance, distance);
                    // At 4 m, Lerp(3, 4, 0.5) = 3.5, so the factor is 3.5 / 3 ≈ 1.17. Point blank
                    // gives 4/3, and far range leaves damage unchanged.
                    damageInfo.damage *= Mathf.Lerp(blisteringCleaveMinDamage, blisteringCleaveMaxDamage, closeness) / blisteringCleaveMinDamage;

                    if (damageInfo.crit && attackerBody.healthComponent)
                    {
                        // Runs once per damage call, so each enemy a crit hits grants 3% of the
                        // attacker's full combined health as barrier.
                        attackerBody.healthComponent.AddBarrier(attackerBody.healthComponent.fullCombinedHealth * blisteringCleaveBarrierPerHit);
                    }
                }

                // Uses the victim's health fraction before this hit, with a strict less-than. A
                // target at exactly 25% is not boosted.
                if (attackerBody.HasBuff(executionerBuff) && self.combinedHealthFraction < executionerHealthThreshold)
                {
                    damageInfo.damage *= executionerDamageMultiplier;
                    // Boosted hits are drawn in the weak-point damage color.
                    damageInfo.damageColorIndex = DamageColorIndex.WeakPoint;
                }
            }

            // Always called last, with the possibly scaled damage, so the game applies the final
            // value.
            orig(self, damageInfo);
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            // The event can arrive without damage info or a victim body; both are needed below.
            if (report.damageInfo == null || !report.victimBody)
            {
                return;
            }

            // Crits never roll for Burn. The 50 is on the 0–100 scale that Util.CheckRoll takes,
            // and the attacker's master feeds the roll's luck.
            if (DamageAPI.HasModdedDamageType(report.damageInfo, flaringRendDamageType) && !report.damageInfo.crit && Util.CheckRoll(flaringRendBurnChance, report.attackerMaster))
            {
                // Adds a single Burn stack per successful roll.
                ElementalistBurn.Apply(report.victimBody, report.attackerBody, 1);
            }

            if (DamageAPI.HasModdedDamageType(report.damageInfo, deflagratingStrikeDamageType))
            {
                // Both buffs use the same duration, so the hidden marker and the visible Weak run
                // out together.
                report.victimBody.AddTimedBuff(deflagratedBuff, deflagratingStrikeWeakDuration);
                report.victimBody.AddTimedBuff(RoR2Content.Buffs.Weak, deflagratingStrikeWeakDuration);
            }
        }

        /// <summary>
        /// Each type used as an activation state in CreateSkillDefs appears here; entity states
        /// have to be registered with the content pack to be used.
        /// </summary>
        private static void RegisterStates()
        {
            Modules.Content.AddEntityState(typeof(IgnitingChop));
            Modules.Content.AddEntityState(typeof(BlisteringCleave));
            Modules.Content.AddEntityState(typeof(FlaringRend));
            Modules.Content.AddEntityState(typeof(BlazingGuillotine));
            Modules.Content.AddEntityState(typeof(DeflagratingStrike));
            Modules.Content.AddEntityState(typeof(MagmaCleft));
            Modules.Content.AddEntityState(typeof(FieryCharge));
            Modules.Content.AddEntityState(typeof(IncineratingVault));
            Modules.Content.AddEntityState(typeof(SuperheatedExecutioner));
        }

        /// <summary>
        /// Turns a coefficient into percent text, e.g. 2.5 becomes "250%" and 0.25 becomes "25%".
        /// </summary>
        private static string Pct(float coefficient)
        {
            return string.Format("{0}%", coefficient * 100f);
        }

        private static void AddTokens()
        {
            Modules.Language.Add("CALLAVO_ELEMENTALIST_KEYWORD_HEAVY", Modules.Tokens.KeywordText("Heavy", "Charging into a <style=cIsUtility>large enemy</style> stops you and <style=cIsUtility>bounces you back</style>."));

            Modules.Language.Add(prefix + "IGNITING_CHOP_NAME", "Igniting Chop");
            // With the current tuning this reads 250% damage, plus 25% per stack, up to +150%.
            Modules.Language.Add(prefix + "IGNITING_CHOP_DESCRIPTION", "Chop for <style=cIsDamage>" + Pct(ignitingChopDamage) + " damage</style>, plus <style=cIsDamage>" + Pct(ignitingChopBonusPerStack) + "</style> for every stack of <style=cIsDamage>Elementalist Burn</style> on the target (up to <style=cIsDamage>+" + Pct(ignitingChopBonusPerStack * ignitingChopMaxBonusStacks) + "</style>).");

            Modules.Language.Add(prefix + "BLISTERING_CLEAVE_NAME", "Blistering Cleave");
            Modules.Language.Add(prefix + "BLISTERING_CLEAVE_DESCRIPTION", "Cleave for <style=cIsDamage>" + Pct(blisteringCleaveMinDamage) + "-" + Pct(blisteringCleaveMaxDamage) + " damage</style>, more the closer the enemy is. <style=cIsDamage>Critical hits</style> grant <style=cIsHealing>" + Pct(blisteringCleaveBarrierPerHit) + " barrier</style> per enemy hit.");

            Modules.Language.Add(prefix + "FLARING_REND_NAME", "Flaring Rend");
            // The burn chance is already a percent, so it skips Pct and gets a bare "%" added.
            Modules.Language.Add(prefix + "FLARING_REND_DESCRIPTION", string.Format("Swing in a wide arc for <style=cIsDamage>{0} damage</style>. Non-critical hits have a <style=cIsDamage>{1}%</style> chance to inflict <style=cIsDamage>Elementalist Burn</style>.", Pct(flaringRendDamage), flaringRendBurnChance));

            Modules.Language.Add(prefix + "BLAZING_GUILLOTINE_NAME", "Blazing Guillotine");
            Modules.Language.Add(prefix + "BLAZING_GUILLOTINE_DESCRIPTION", "<style=cIsDamage>Slayer</style>. Bring your axe down in an overhead smash for <style=cIsDamage>" + Pct(blazingGuillotineDamage) + " damage</style>.");

            Modules.Language.Add(prefix + "DEFLAGRATING_STRIKE_NAME", "Deflagrating Strike");
            Modules.Language.Add(prefix + "DEFLAGRATING_STRIKE_DESCRIPTION", string.Format("Strike for <style=cIsDamage>{0} damage</style>, <style=cIsUtility>weakening</style> the enemy for <style=cIsUtility>{1} seconds</style>.", Pct(deflagratingStrikeDamage), deflagratingStrikeWeakDuration));

            Modules.Language.Add(prefix + "MAGMA_CLEFT_NAME", "Magma Cleft");
            Modules.Language.Add(prefix + "MAGMA_CLEFT_DESCRIPTION", string.Format("Split the ground in front of you, causing an explosion for <style=cIsDamage>{0} damage</style> in a <style=cIsDamage>{1}m</style> radius.", Pct(magmaCleftDamage), magmaCleftRadius));

            Modules.Language.Add(prefix + "FIERY_CHARGE_NAME", "Fiery Charge");
            // The speed text subtracts 1 from the multiplier, so a multiplier of 3 reads "+200%".
            Modules.Language.Add(prefix + "FIERY_CHARGE_DESCRIPTION", string.Format("<style=cIsUtility>Heavy</style>. Charge forward, gaining <style=cIsUtility>+{0} armor</style> and <style=cIsUtility>+{1} movement speed</style>. Enemies you run over take <style=cIsDamage>{2} damage</style>.", fieryChargeArmor, Pct(fieryChargeSpeedMultiplier - 1f), Pct(fieryChargeDamage)));

            Modules.Language.Add(prefix + "INCINERATING_VAULT_NAME", "Incinerating Vault");
            Modules.Language.Add(prefix + "INCINERATING_VAULT_DESCRIPTION", string.Format("<style=cIsUtility>Agile</style>. Blast the ground for <style=cIsDamage>{0} damage</style>, launching yourself <style=cIsUtility>upward</style> and knocking back enemies within <style=cIsDamage>{1}m</style>.", Pct(incineratingVaultDamage), incineratingVaultRadius));

            Modules.Language.Add(prefix + "SUPERHEATED_EXECUTIONER_NAME", "Superheated Executioner");
            Modules.Language.Add(prefix + "SUPERHEATED_EXECUTIONER_DESCRIPTION", string.Format("<style=cIsUtility>Agile</style>. For <style=cIsUtility>{0} seconds</style>, gain <style=cIsUtility>+{1} movement speed</style> and deal <style=cIsDamage>double damage</style> to enemies below <style=cIsHealth>{2} health</style>.", executionerDuration, Pct(executionerMoveSpeedBonus), Pct(executionerHealthThreshold)));
        }

        /// <summary>
        /// Primaries use positional SkillDefInfo arguments and the "Weapon" state machine.
        /// </summary>
        private static SteppedSkillDef CreatePrimarySkillDef(string name, string tokenName, System.Type state, Sprite icon, string[] keywords)
        {
            SteppedSkillDef skillDef = Modules.Skills.CreateSkillDef<SteppedSkillDef>(new Modules.SkillDefInfo(
                name,
                prefix + tokenName + "_NAME",
                prefix + tokenName + "_DESCRIPTION",
                icon,
                new SerializableEntityStateType(state),
                "Weapon",
                false));
            // Two steps alternate between swings. The 0.5 s grace keeps the combo going if the
            // next swing starts soon enough, and otherwise it restarts from the first step.
            skillDef.stepCount = 2;
            skillDef.stepGraceDuration = 0.5f;
            skillDef.keywordTokens = keywords;
            return skillDef;
        }

        /// <summary>
        /// Each skill has one charge that recharges one at a time over its cooldown, and one press
        /// uses it.
        /// </summary>
        private static SkillDef CreateCooldownSkillDef(string name, string tokenName, System.Type state, Sprite icon, string stateMachine, float cooldown, bool agile, InterruptPriority priority, string[] keywords, bool forceSprint = false)
        {
            return Modules.Skills.CreateSkillDef(new Modules.SkillDefInfo
            {
                skillName = name,
                skillNameToken = prefix + tokenName + "_NAME",
                skillDescriptionToken = prefix + tokenName + "_DESCRIPTION",
                keywordTokens = keywords,
                skillIcon = icon,
                activationState = new SerializableEntityStateType(state),
                activationStateMachineName = stateMachine,
                interruptPriority = priority,
                baseRechargeInterval = cooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = false,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = !agile && !forceSprint,
                forceSprintDuringState = forceSprint
            });
        }

        private static void CreateSkillDefs(AssetBundle assetBundle)
        {
            // Each slot's base sprite is passed to ElementalistIcons.FireSkill along with the
            // skill name.
            Sprite primaryIcon = assetBundle.LoadAsset<Sprite>("texPrimaryIcon");
            Sprite secondaryIcon = assetBundle.LoadAsset<Sprite>("texSecondaryIcon");
            Sprite utilityIcon = assetBundle.LoadAsset<Sprite>("texUtilityIcon");

            string burnKeyword = "CALLAVO_ELEMENTALIST_KEYWORD_BURN";
            string heavyKeyword = "CALLAVO_ELEMENTALIST_KEYWORD_HEAVY";
            string[] noKeywords = new string[0];

            primaries = new SkillDef[]
            {
                CreatePrimarySkillDef("ElementalistIgnitingChop", "IGNITING_CHOP", typeof(IgnitingChop), ElementalistIcons.FireSkill("IgnitingChop", primaryIcon), new string[] { burnKeyword }),
                CreatePrimarySkillDef("ElementalistBlisteringCleave", "BLISTERING_CLEAVE", typeof(BlisteringCleave), ElementalistIcons.FireSkill("BlisteringCleave", primaryIcon), new string[0]),
                CreatePrimarySkillDef("ElementalistFlaringRend", "FLARING_REND", typeof(FlaringRend), ElementalistIcons.FireSkill("FlaringRend", primaryIcon), new string[] { burnKeyword })
            };

            secondaries = new SkillDef[]
            {
                CreateCooldownSkillDef("ElementalistBlazingGuillotine", "BLAZING_GUILLOTINE", typeof(BlazingGuillotine), ElementalistIcons.FireSkill("BlazingGuillotine", secondaryIcon), "Weapon", blazingGuillotineCooldown, false, InterruptPriority.Skill, new string[] { "KEYWORD_SLAYER" }),
                CreateCooldownSkillDef("ElementalistDeflagratingStrike", "DEFLAGRATING_STRIKE", typeof(DeflagratingStrike), ElementalistIcons.FireSkill("DeflagratingStrike", secondaryIcon), "Weapon", deflagratingStrikeCooldown, false, InterruptPriority.Skill, new string[] { "KEYWORD_WEAK" }),
                CreateCooldownSkillDef("ElementalistMagmaCleft", "MAGMA_CLEFT", typeof(MagmaCleft), ElementalistIcons.FireSkill("MagmaCleft", secondaryIcon), "Weapon", magmaCleftCooldown, false, InterruptPriority.Skill, noKeywords)
            };

            // Fiery Charge and Incinerating Vault run on the "Body" machine with PrioritySkill
            // priority. Superheated Executioner runs on "Weapon2", a different machine from the
            // weapon skills, so it can run alongside them.
            utilities = new SkillDef[]
            {
                CreateCooldownSkillDef("ElementalistBlazingCharge", "FIERY_CHARGE", typeof(FieryCharge), ElementalistIcons.FireSkill("FieryCharge", utilityIcon), "Body", fieryChargeCooldown, false, InterruptPriority.PrioritySkill, new string[] { heavyKeyword }, true),
                CreateCooldownSkillDef("ElementalistIncineratingVault", "INCINERATING_VAULT", typeof(IncineratingVault), ElementalistIcons.FireSkill("IncineratingVault", utilityIcon), "Body", incineratingVaultCooldown, true, InterruptPriority.PrioritySkill, new string[] { "KEYWORD_AGILE" }),
                CreateCooldownSkillDef("ElementalistSuperheatedExecutioner", "SUPERHEATED_EXECUTIONER", typeof(SuperheatedExecutioner), ElementalistIcons.FireSkill("SuperheatedExecutioner", utilityIcon), "Weapon2", executionerCooldown, true, InterruptPriority.Skill, new string[] { "KEYWORD_AGILE" })
            };
        }

        // ============================ TUNING ============================

        // Igniting Chop: a direct melee swing, bonus damage stacking with Elementalist Burn.
        public static float ignitingChopDamage = 2.5f;              // base fraction of damage per swing
        /// <summary>
        /// Igniting Chop's bonus is computed in the damage hook, so it applies only when the hit
        /// carries ignitingChopDamageType.
        /// </summary>
        public static float ignitingChopBonusPerStack = 0.25f;      // +25% per Elementalist Burn stack on the target
        public static int ignitingChopMaxBonusStacks = 6;           // bonus stops growing past this many stacks
        public static float ignitingChopDuration = 1f;

        // Blistering Cleave: damage scales with distance, and crits grant a sliver of barrier on each hit.
        public static float blisteringCleaveMinDamage = 3f;         // at or beyond the far range
        public static float blisteringCleaveMaxDamage = 4f;         // at point blank range
        /// <summary>
        /// Between these two distances, damage falls off in a straight line from max to min.
        /// </summary>
        public static float blisteringCleaveNearDistance = 2f;
        public static float blisteringCleaveFarDistance = 6f;
        public static float blisteringCleaveProc = 1.2f;
        public static float blisteringCleaveBarrierPerHit = 0.03f;  // fraction of max health granted as barrier per enemy hit on crit
        public static float blisteringCleaveDuration = 1.1f;

        // Flaring Rend: a wide arc with a chance to ignite non-critical hits.
        public static float flaringRendDamage = 1.75f;
        /// <summary>
        /// A percent from 0 to 100, not a fraction, because it goes straight to Util.CheckRoll and
        /// into the description.
        /// </summary>
        public static float flaringRendBurnChance = 50f;
        public static float flaringRendDuration = 0.9f;
        public static float flaringRendWidthMultiplier = 2f;        // widens the wide hitbox along its X scale

        // Blazing Guillotine: an overhead slayer smash.
        public static float blazingGuillotineDamage = 5f;
        public static float blazingGuillotineProc = 1.2f;
        public static float blazingGuillotineCooldown = 6f;

        // Blazing Guillotine shockwave placement, in meters, relative to the character root.
        public static float blazingGuillotineEffectHeight = 1.4f;
        public static float blazingGuillotineEffectSide = 0f;
        public static float blazingGuillotineEffectAhead = 0.3f;

        // Deflagrating Strike: a single heavier melee hit that weakens the target.
        public static float deflagratingStrikeDamage = 4f;
        /// <summary>
        /// Used both as the length of both debuffs and as the seconds shown in the description.
        /// </summary>
        public static float deflagratingStrikeWeakDuration = 5f;
        public static float deflagratingStrikeCooldown = 4f;

        // Magma Cleft: splits the ground into a detonation.
        public static float magmaCleftDamage = 6f;
        public static float magmaCleftRadius = 5f;
        public static float magmaCleftCooldown = 7f;

        // Magma Cleft swing effect placement, in meters, relative to the character root.
        public static float magmaCleftSwingEffectHeight = 1.4f;
        public static float magmaCleftSwingEffectSide = 0f;
        public static float magmaCleftSwingEffectAhead = 0.3f;

        public static float magmaCleftCrackLength = 6f;
        public static float magmaCleftCrackWidth = 0.5f;
        public static float magmaCleftCrackLife = 2.5f;
        public static float magmaCleftSpoutTime = 2f;
        public static float magmaCleftRockWidth = 1.4f;
        public static float magmaCleftRockHeight = 0.8f;
        public static float magmaCleftRockRise = 0.15f;
        public static float magmaCleftRockFlames = 60f;
        public static float magmaCleftRockFlameSize = 0.7f;
        public static Color magmaCleftRockColor = new Color(0.08f, 0.06f, 0.055f);
        public static int magmaCleftSpouts = 150;
        public static float magmaCleftSpoutSpeed = 9f;
        public static float magmaCleftSpoutSize = 0.35f;
        public static float magmaCleftFlameSize = 0.9f;
        public static float magmaCleftLight = 8f;

        public static float deflagratedFlames = 30f;

        // Fiery Charge: a heavy charge.
        public static float fieryChargeDamage = 2.5f;
        /// <summary>
        /// Flat armor added by the stat hook while fieryChargeArmorBuff is active.
        /// </summary>
        public static float fieryChargeArmor = 30f;
        /// <summary>
        /// The description shows this minus 1 as a percent.
        /// </summary>
        public static float fieryChargeSpeedMultiplier = 3f;        // in movement speed multipliers
        public static float fieryChargeDuration = 1.5f;
        public static float fieryChargeCooldown = 6f;
        /// <summary>
        /// Used only by HeavyMassThreshold while the game's own value is zero or less.
        /// </summary>
        public static float fieryChargeFallbackHeavyMass = 300f;    // before the game's own mass threshold has loaded

        // Incinerating Vault: an agile blast that knocks back and launches the user up.
        public static float incineratingVaultDamage = 2f;
        public static float incineratingVaultRadius = 8f;           // the knockback
        public static float incineratingVaultCooldown = 6f;

        // Superheated Executioner: execute the low, and gain movement speed.
        public static float executionerDuration = 4f;
        /// <summary>
        /// A fraction of combined health, compared with a strict less-than in the damage hook.
        /// </summary>
        public static float executionerHealthThreshold = 0.25f;
        /// <summary>
        /// Multiplies on top of any skill-specific scaling from the same hit.
        /// </summary>
        public static float executionerDamageMultiplier = 2f;
        public static float executionerMoveSpeedBonus = 0.5f;       // +50% movement speed for the duration
        public static float executionerCooldown = 12f;

        // The burning axe and its skull, both visual.
        public static float executionerAuraParticleSize = 8f;       // the flames rising off the blade
        public static float executionerSkullHeight = 1.6f;          // above the user's root, in meters
        public static float executionerSkullSize = 1.6f;
        public static float executionerSkullFlames = 45f;           // flames spewed off the skull over its life
        public static float executionerSkullPointRate = 5f;
        public static float executionerSkullDuration = 1.2f;
        public static float executionerSkullRise = 0.8f;            // the skull floats up sharply and grows

        // ============================ ANIMATION ============================

        // Clip lengths, in seconds.
        public static float swing1AnimationLength = 1.25f;
        public static float swing2AnimationLength = 1.25f;
        public static float guillotineAnimationLength = 1.2413793f;
        public static float cleftAnimationLength = 1.35f;
        public static float risingSliceAnimationLength = 1.3f;

        public static float fieryChargePoseTime = 0.2f;
        public static float fieryChargeRunSpeed = 1.6f;

        public static float vaultPoseTime = 0.12f;
        public static float vaultPoseUntilSpeed = 2f;
        public static float vaultPoseMaxTime = 1.5f;
        public static float vaultHeadLift = 0.3f;
    }
}
