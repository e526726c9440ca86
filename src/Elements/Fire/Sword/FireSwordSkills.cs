/*
 * Builds the Fire element's sword skill set for the Elementalist and registers it. Init runs once:
 * it creates the buffs and their stat hook, the Blazing Blast projectile and its ghost, the
 * fire-burst, inscription and Thermal Vent effects, and the networked sounds, then the language
 * tokens, the entity states and the skill defs. Every result goes into a public static field, and
 * it stays null if its materials or assets fail to load. The tuning numbers are public statics
 * too, and AddTokens formats them into the skill descriptions, so a changed number also changes
 * the text the player reads.
 */
using System;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using R2API;
using ElementalistMod.Modules;
using ElementalistMod.Modules.Characters;
using ElementalistMod.Survivors.Elementalist.Components;
using EntityStates;
using UnityEngine;
using UnityEngine.Rendering;
using HG;
using KinematicCharacterController;

// The Fire element's Swordsman set

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword
{
    /// <summary>
    /// A static holder for the Fire sword numbers and built assets. The asset and skill-def fields
    /// are empty until Init has run.
    /// </summary>
    public static class FireSwordSkills
    {
        /// <summary>
        /// The root of every token key. CreateComboSkillDef and CreateCooldownSkillDef append NAME_
        /// and DESCRIPTION_ suffixes to it, so AddTokens must register keys built the same way or
        /// the skills show raw keys.
        /// </summary>
        private const string prefix = "CALLAVO_ELEMENTALIST_FIRE_SWORD_";

        // --- Burning Blade: the primary ---

        public static float[] burningBladeDamage = { 1.2f, 1.2f, 1.5f };
        /// <summary>
        /// Per-step arrays are indexed by combo step and hold three entries to match the stepCount
        /// of 3 set in CreateComboSkillDef.
        /// </summary>
        public static float[] burningBladeDuration = { 0.65f, 0.65f, 0.65f };

        public static float burningBladeFinisherWait = 0.45f;

        public static string burningBladeSwingSound = "HenrySwordSwing";

        // the swing's flames
        public static int burningBladeSwingFlames = 40;
        public static float burningBladeSwingFlameSize = 0.35f;
        public static float burningBladeSwingFlameLife = 0.45f;
        public static float burningBladeSwingFlameRise = 1.2f;

        // --- Fiery Flourish: the slower, heavier primary ---

        public static float[] fieryFlourishDamage = { 1.5f, 1.5f, 2.5f };
        /// <summary>
        /// The proc coefficient for each step; the finisher's 1.3 is the only step above 1.
        /// </summary>
        public static float[] fieryFlourishProc = { 1f, 1f, 1.3f };
        public static float[] fieryFlourishDuration = { 1f, 1f, 1f };
        public static float fieryFlourishFinisherWait = 0.8f;

        // how long after an input the combo's next attack may still come
        public static float comboGrace = 0.5f;

        public static float comboHoldSlash1 = 0.72f;
        public static float comboHoldEaseFrom1 = 0.45f;    public static float comboHoldEaseFloor = 0.15f;
        // the finisher's swing effect
        public static float fieryFlourishCleaveEffectRoll = 90f;        public static float fieryFlourishCleaveEffectScale = 0.6f;
        public static float fieryFlourishCleaveEffectHeight = 1.4f;     public static float fieryFlourishCleaveEffectSide = 0.15f;

        // the searing uppercut's swing effect
        public static float searingUppercutSwingEffectHeight = 1.4f;        public static float searingUppercutSwingEffectSide = 0.15f;
        public static float searingUppercutSwingEffectAhead = 0f;

        // --- Blazing Blast: the third primary, a three-hit combo ending in a fire wave ---

        public static float[] blazingBlastDamage = { 1.2f, 1.2f, 1.2f };
        public static float[] blazingBlastDuration = { 0.8f, 0.8f, 0.8f };
        public static float blazingBlastFinisherWait = 0.5f;

        // the wave itself: a piercing projectile
        public static float blazingBlastProjectileDamage = 1.8f;
        public static float blazingBlastProjectileProc = 0.8f;

        // --- the wave's look: a glowing arc with flames and embers sweeping along its own direction ---

        public static float blazingBlastWaveWidth = 5f; // == blazingBlastProjectile's piercing hitbox width, on purpose
        /// <summary>
        /// Width, arc, model thickness, model height and the hit piece count are passed together to
        /// both BlazingWaveGhost.HitBoxes and BlazingWaveGhost.BuildMesh, so the hitbox follows the
        /// visible model. Changing one of them changes both.
        /// </summary>
        public static float blazingBlastWaveArc = 150f;
        /// <summary>
        /// The hitbox is split into 16 boxes, while the visible mesh is built with 40 segments in
        /// CreateBlazingWaveGhost.
        /// </summary>
        public static int blazingBlastWaveHitPieces = 16;
        public static float blazingBlastWaveFlameHeight = 0.8f;
        /// <summary>
        /// The flame rate also sets the particle cap: ceil(500 × 0.25 × 1.5) + 50 = 188 + 50 = 238
        /// particles.
        /// </summary>
        public static float blazingBlastWaveFlames = 500f;
        public static float blazingBlastWaveFlameLife = 0.25f;
        public static float blazingBlastWaveFlameSize = 1.2f;
        /// <summary>
        /// The ember cap works the same way: ceil(60 × 1.5) + 20 = 110 particles.
        /// </summary>
        public static float blazingBlastWaveEmbers = 60f;
        public static float blazingBlastWaveModelThickness = 0.9f;
        public static float blazingBlastWaveModelHeight = 0.3f;
        public static Color blazingBlastWaveModelColor = new Color(1f, 0.55f, 0.12f);
        /// <summary>
        /// Written to _EmPower on the wave's glow material.
        /// </summary>
        public static float blazingBlastWaveModelGlow = 4f;

        // --- Searing Uppercut: the secondary, a backflipping slash upwards ---

        public static float searingUppercutDamage = 3f;
        public static float searingUppercutCooldown = 3f;

        // --- Ignited Inscription: the secondary, a leaping strike that carves a glowing rune on the ground ---

        public static float ignitedInscriptionDamage = 7f;
        /// <summary>
        /// Used three times: as the inscription's reach, as the divisor for the mesh line width
        /// (0.13 / 6 ≈ 0.0217), and as the "6m" in the description.
        /// </summary>
        public static float ignitedInscriptionRadius = 6f;
        public static float ignitedInscriptionBurstScale = 2f;
        public static float ignitedInscriptionCooldown = 7f;
        public static float ignitedInscriptionJumps = 2f;
        public static float ignitedInscriptionHover = 0.1f;
        public static float ignitedInscriptionSlamSpeed = 60f;

        /// <summary>
        /// Draw, burn and fade times are copied onto the ElementalistInscription component, and its
        /// Lifetime plus 0.1 s decides when the effect object is destroyed.
        /// </summary>
        public static float ignitedInscriptionDrawTime = 0.2f;
        public static float ignitedInscriptionBurnTime = 2f;
        public static float ignitedInscriptionFadeTime = 0.6f;
        public static float ignitedInscriptionGlow = 3f;
        public static float ignitedInscriptionFlare = 9f;
        /// <summary>
        /// The stroke width. CreateInscriptionEffect passes it to the mesh as a fraction of the
        /// radius rather than in metres.
        /// </summary>
        public static float ignitedInscriptionLine = 0.13f;
        public static Color ignitedInscriptionColor = new Color(1f, 0.45f, 0.08f);
        /// <summary>
        /// Converted in Init, in this same order, into ignitedInscriptionSlamSoundEvents, so index
        /// i in both arrays names the same sound.
        /// </summary>
        public static string[] ignitedInscriptionSlamSounds = { "Play_item_use_fireballDash_explode", "Play_item_proc_behemoth" };

        // --- Thermal Vent: the secondary, an agile, stunning burst of fire ---

        public static float thermalVentDamage = 3f;
        public static float thermalVentProc = 0.5f;
        /// <summary>
        /// The one radius is used for both the Thermal Vent sphere effect and the "15m" in its
        /// description.
        /// </summary>
        public static float thermalVentRadius = 15f;
        public static float thermalVentCooldown = 6f;
        // its wave
        public static float thermalVentWaveTime = 0.35f;
        public static float thermalVentWaveThickness = 0.9f;
        public static float thermalVentWaveHeight = 0.3f;
        public static float thermalVentWaveGlow = 4f;
        public static Color thermalVentWaveColor = new Color(1f, 0.55f, 0.12f);
        /// <summary>
        /// The flame count passed to ThermalVentSphere.Create, together with the wave's look values
        /// below it.
        /// </summary>
        public static float thermalVentWaveFlames = 2500f;
        public static float thermalVentWaveFlameSize = 1.2f;
        public static float thermalVentWaveLight = 8f;
        /// <summary>
        /// Registered in Init as a network sound event and stored in thermalVentSoundEvent.
        /// </summary>
        public static string thermalVentSound = "Play_item_proc_igniteOnKill";

        // --- Ember Trail: the utility, a forward slide that sets the ground ablaze ---

        public static float emberTrailDamage = 1.5f;
        public static float emberTrailGroundDamagePerSecond = 0.75f;
        public static float emberTrailGroundDuration = 3f;
        public static float emberTrailGroundRadius = 2f;
        public static float emberTrailCooldown = 6f;

        // --- Combusting Dash: the utility, a quick agile dash forward, chargeable (stores up to 3) ---

        public static float combustingDashDamage = 1f;
        public static float combustingDashProc = 0.5f;
        /// <summary>
        /// Becomes baseMaxStock. rechargeStock is 1, so the charges refill one at a time, every
        /// combustingDashCooldown seconds.
        /// </summary>
        public static int combustingDashCharges = 3;   // max charges stored
        public static float combustingDashCooldown = 3f; // time to regenerate one charge
        public static float combustingDashGlowLinger = 0.15f;
        public static float combustingDashTrailWidth = 0.6f;
        public static float combustingDashTrailTime = 0.35f;
        public static float combustingDashExitSpeed = 1f;

        // --- Solar Flare: the utility, a brief fiery transformation ---

        public static float solarFlareDuration = 1f;          // the untargetable, flying transformation
        /// <summary>
        /// Added to moveSpeedMultAdd by the stat hook in CreateBuffs, so 1 adds +100% movement
        /// speed.
        /// </summary>
        public static float solarFlareMoveSpeedBonus = 1f;    // +100% movement speed while transformed
        public static float solarFlareEmpowerDuration = 2f;   // the bonus primary damage window after
        /// <summary>
        /// Returned by GetPrimaryDamageBonus while the empower buff is on the body. Pct turns it
        /// into "+100%" in the text.
        /// </summary>
        public static float solarFlarePrimaryDamageBonus = 1f; // +100% primary damage within it
        public static float solarFlareCooldown = 10f;
        public static float solarFlareOrbRadius = 0.3f;
        public static float solarFlareMoonRadius = 0.1f;
        public static float solarFlareMoonOrbit = 1f;
        public static float solarFlareMoonPeriod = 0.5f;
        public static float solarFlareOrbFlames = 160f;
        public static float solarFlareOrbFlameSize = 0.9f;
        public static float solarFlareOrbLight = 6f;
        public static float auraSpikeLength = 1.1f;
        public static float auraSpikeWidth = 0.28f;
        public static float auraSpikeRate = 140f;
        public static float auraSpikeOutward = 0.3f;
        public static float auraSpikeBack = 0.35f;
        public static float auraSpikeLift = 0.12f;

        /// <summary>
        /// Always set by CreateBlazingBlastProjectile, which clones the firebolt prefab.
        /// </summary>
        public static GameObject blazingBlastProjectile;
        /// <summary>
        /// Holds the custom fire burst, or the grenade or Omni explosion if no fire material was
        /// found.
        /// </summary>
        public static GameObject explosionEffect;
        /// <summary>
        /// Stays null if the inscription glow material is missing.
        /// </summary>
        public static GameObject inscriptionEffect;
        /// <summary>
        /// Stays null if either the fire or the wave material is missing.
        /// </summary>
        public static GameObject thermalVentEffect;
        public static NetworkSoundEventDef thermalVentSoundEvent;
        /// <summary>
        /// Has one entry per name in ignitedInscriptionSlamSounds, in the same order.
        /// </summary>
        public static NetworkSoundEventDef[] ignitedInscriptionSlamSoundEvents;

        /// <summary>
        /// Each array is filled by CreateSkillDefs, three skills per slot, in the order they are
        /// declared there.
        /// </summary>
        public static SkillDef[] primaries;
        public static SkillDef[] secondaries;
        public static SkillDef[] utilities;
        /// <summary>
        /// Only solarFlareBuff changes stats, through the hook in CreateBuffs.
        /// solarFlareEmpowerBuff is read by GetPrimaryDamageBonus.
        /// </summary>
        public static BuffDef solarFlareBuff;
        public static BuffDef solarFlareEmpowerBuff;

        // the fire burst used for explosions
        public static float fireBurstTime = 0.45f;
        public static float fireBurstBaseRadius = 3.5f;
        public static int fireBurstFlames = 70;
        public static int fireBurstEmbers = 30;
        /// <summary>
        /// Passed to FireBurst.Create together with the flame and ember counts.
        /// </summary>
        public static float fireBurstMaxCountScale = 4f;
        public static float fireBurstLight = 6f;
        public static string fireBurstSound = "Play_commando_M2_grenade_explo";

        /// <summary>
        /// Init reassigns every field and adds another stat hook and another run-start handler each
        /// time it is called, so it belongs in one-time setup. Effects and sounds are built before
        /// the tokens and skill defs, and the states are registered before any skill def names
        /// them.
        /// </summary>
        public static void Init(AssetBundle assetBundle)
        {
            CreateBuffs();
            CreateProjectiles();
            CreateInscriptionEffect();
            CreateThermalVentEffect();
            thermalVentSoundEvent = Modules.Content.CreateAndAddNetworkSoundEventDef(thermalVentSound);
            // Array.ConvertAll maps each sound name through CreateAndAddNetworkSoundEventDef,
            // keeping the order.
            ignitedInscriptionSlamSoundEvents = Array.ConvertAll<string, NetworkSoundEventDef>(ignitedInscriptionSlamSounds, Modules.Content.CreateAndAddNetworkSoundEventDef);
            AddTokens();
            RegisterStates();
            CreateSkillDefs(assetBundle);
        }

        /// <summary>
        /// Returns 0 for a null or destroyed body (Unity's bool conversion) or a body without the
        /// empower buff. Otherwise it returns the flat fraction solarFlarePrimaryDamageBonus, for
        /// example 1 for +100%.
        /// </summary>
        public static float GetPrimaryDamageBonus(CharacterBody body)
        {
            if (!body || !body.HasBuff(solarFlareEmpowerBuff))
                return 0f;
            return solarFlarePrimaryDamageBonus;
        }

        private static void CreateInscriptionEffect()
        {
            // If the material fails to load, the method returns before building anything, so
            // inscriptionEffect stays null and no effect def is added.
            Material glow = ElementalistModel.PlainMaterial("matElementalistInscription");
            if (!glow)
            {
                Log.Error("Ignited Inscription: no glow material, so no inscription");
                return;
            }
            // Color, emission color and emission power come from the tuning fields. _Cull set to 0
            // turns culling off, so both faces of the strokes render.
            glow.SetColor("_Color", ignitedInscriptionColor);
            glow.SetColor("_EmColor", ignitedInscriptionColor);
            glow.SetFloat("_EmPower", ignitedInscriptionGlow);
            glow.SetFloat("_Cull", 0f);

            // A plain template is cloned into a prefab through PrefabAPI without network
            // registration, and the template is destroyed so it does not stay in the scene.
            GameObject template = new GameObject("ElementalistInscriptionEffect");
            GameObject effect = PrefabAPI.InstantiateClone(template, "ElementalistInscriptionEffect", false);
            UnityEngine.Object.Destroy(template);

            GameObject strokes = new GameObject("Strokes");
            strokes.transform.SetParent(effect.transform, false);
            // The line width is given relative to the radius: 0.13 / 6 ≈ 0.0217, with 0.05 as the
            // second mesh argument.
            strokes.AddComponent<MeshFilter>().sharedMesh = ElementalistInscription.BuildMesh(ignitedInscriptionLine / ignitedInscriptionRadius, 0.05f);
            MeshRenderer strokesRenderer = strokes.AddComponent<MeshRenderer>();
            strokesRenderer.sharedMaterial = glow;
            strokesRenderer.shadowCastingMode = ShadowCastingMode.Off;

            // The component gets every timing, glow and color value, plus the reach, from the
            // tuning fields above.
            ElementalistInscription inscription = effect.AddComponent<ElementalistInscription>();
            inscription.drawTime = ignitedInscriptionDrawTime;
            inscription.burnTime = ignitedInscriptionBurnTime;
            inscription.fadeTime = ignitedInscriptionFadeTime;
            inscription.glow = ignitedInscriptionGlow;
            inscription.flare = ignitedInscriptionFlare;
            inscription.color = ignitedInscriptionColor;
            inscription.reach = ignitedInscriptionRadius;

            EffectComponent effectComponent = effect.AddComponent<EffectComponent>();
            // The effect takes the scale from its spawn data, and it is neither parented to nor
            // moved onto a referenced transform, so it stays where it is spawned.
            effectComponent.applyScale = true;
            effectComponent.parentToReferencedTransform = false;
            effectComponent.positionAtReferencedTransform = false;

            VFXAttributes attributes = effect.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;

            // Destroyed 0.1 s after the inscription's own Lifetime, so it has fully run before it
            // is removed.
            effect.AddComponent<DestroyOnTimer>().duration = inscription.Lifetime + 0.1f;
            Modules.Content.CreateAndAddEffectDef(effect);
            inscriptionEffect = effect;
        }

        private static void CreateThermalVentEffect()
        {
            // The fire material is checked first, then the wave material. If either is missing,
            // thermalVentEffect stays null and no effect def is added.
            Material fire = ElementalistModel.FireMaterial;
            if (!fire)
            {
                Log.Error("Thermal Vent: no fire material, so it keeps the grenade's explosion");
                return;
            }
            Material wave = ElementalistModel.PlainMaterial("matElementalistThermalVentWave");
            if (!wave)
            {
                Log.Error("Thermal Vent: no glow material, so it keeps the grenade's explosion");
                return;
            }
            // The wave material is tinted and set to draw both faces before it is handed to
            // ThermalVentSphere.Create.
            wave.SetColor("_Color", thermalVentWaveColor);
            wave.SetColor("_EmColor", thermalVentWaveColor);
            wave.SetFloat("_EmPower", thermalVentWaveGlow);
            wave.SetFloat("_Cull", 0f);
            thermalVentEffect = ThermalVentSphere.Create(fire, wave, thermalVentRadius, thermalVentWaveTime, thermalVentWaveLight, thermalVentWaveThickness, thermalVentWaveHeight, thermalVentWaveGlow, thermalVentWaveColor, thermalVentWaveFlames, thermalVentWaveFlameSize);
            Modules.Content.CreateAndAddEffectDef(thermalVentEffect);
        }

        private static void CreateBuffs()
        {
            // Both buffs use the same gold color and take their icons from ElementalistIcons.Buff,
            // with a named fallback icon for each.
            solarFlareBuff = Modules.Content.CreateAndAddBuff("ElementalistSolarFlare", ElementalistIcons.Buff("SolarFlare", "CloakSpeed"), new Color(1f, 0.8f, 0.2f), false, false);
            solarFlareEmpowerBuff = Modules.Content.CreateAndAddBuff("ElementalistSolarFlareEmpower", ElementalistIcons.Buff("SolarFlareEmpower", "OnFire"), new Color(1f, 0.8f, 0.2f), false, false);
            // Runs on every stat recalculation. While solarFlareBuff is on the body it adds 1,
            // that is +100%, to the movement speed multiplier.
            RecalculateStatsAPI.GetStatCoefficients += (body, args) =>
            {
                if (body.HasBuff(solarFlareBuff))
                    args.moveSpeedMultAdd += solarFlareMoveSpeedBonus;
            };
        }

        private static void CreateProjectiles()
        {
            CreateBlazingBlastProjectile();
            // CreateFireBurst returns a real null when it fails, so ?? falls back to loading the
            // grenade's explosion.
            explosionEffect = CreateFireBurst() ?? LoadExplosionEffect();
        }

        private static GameObject CreateFireBurst()
        {
            Material fire = ElementalistModel.FireMaterial;
            if (!fire)
            {
                Log.Error("No fire material, so the explosions are Commando's grenade's");
                return null;
            }
            GameObject burst = FireBurst.Create("ElementalistFireBurst", fire, fireBurstBaseRadius, fireBurstTime, fireBurstLight, fireBurstFlames, fireBurstEmbers, fireBurstMaxCountScale, fireBurstSound);
            Modules.Content.CreateAndAddEffectDef(burst);
            // Only when the fire burst is built, every run start loads the extra sound banks.
            Run.onRunStartGlobal += _ => ElementalistLobbyAnimator.LoadExtraSoundBanks();
            return burst;
        }

        private static GameObject LoadExplosionEffect()
        {
            GameObject grenade = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/CommandoGrenadeProjectile");
            // The effect comes from the grenade's impactEffect if it has one, otherwise its
            // explosionEffect. If neither exists or the grenade fails to load, OmniExplosionVFX is
            // used.
            ProjectileImpactExplosion impactExplosion = grenade ? grenade.GetComponent<ProjectileImpactExplosion>() : null;
            GameObject effect = null;
            if (impactExplosion)
                effect = impactExplosion.impactEffect ? impactExplosion.impactEffect : impactExplosion.explosionEffect;
            if (!effect)
            {
                Log.Error("Couldn't find the grenade explosion effect, using OmniExplosionVFX instead");
                effect = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniExplosionVFX");
            }
            return effect;
        }

        private static void CreateBlazingBlastProjectile()
        {
            // Clones the firebolt prefab, then overrides its proc coefficient and sets its damage
            // type to GenericPrimary.
            blazingBlastProjectile = Modules.Asset.CloneProjectilePrefab(ElementalistProjectiles.fireboltName, "ElementalistBlazingBlastProjectile");
            ProjectileController controller = blazingBlastProjectile.GetComponent<ProjectileController>();
            controller.procCoefficient = blazingBlastProjectileProc;
            ElementalistProjectiles.SetDamageType(blazingBlastProjectile, DamageTypeCombo.GenericPrimary);

            Bounds[] hitBoxes = BlazingWaveGhost.HitBoxes(blazingBlastWaveWidth, blazingBlastWaveArc, blazingBlastWaveModelThickness, blazingBlastWaveModelHeight, blazingBlastWaveHitPieces);
            // The hit boxes replace the firebolt's hit shape. The true flag is passed to
            // MakePiercing as is.
            ElementalistProjectiles.MakePiercing(blazingBlastProjectile, hitBoxes, true);
            // The span starts from the first box and grows to enclose every box. This needs at
            // least one box, and 16 are made. It is used only in the log line.
            Bounds span = hitBoxes[0];
            foreach (Bounds box in hitBoxes)
                span.Encapsulate(box);

            GameObject ghost = CreateBlazingWaveGhost();
            // A built ghost replaces the firebolt's ghost. The address is cleared so the direct
            // prefab reference is used. Without a ghost, the firebolt's own look remains.
            if (ghost)
            {
                controller.ghostPrefab = ghost;
                controller.ghostPrefabAddress = null;
            }

            ProjectileSimple simple = blazingBlastProjectile.GetComponent<ProjectileSimple>();
            // A missing ProjectileSimple is logged as 0 speed and 0 lifetime, and a missing ghost
            // as the bolt's look.
            Log.Info(string.Format("Blazing Blast wave: {0} m wide, hitbox {1} boxes in the model's shape spanning {2} m, speed {3}, lifetime {4} s, ghost {5}",
                blazingBlastWaveWidth, hitBoxes.Length, span.size,
                simple ? simple.desiredForwardSpeed : 0f,
                simple ? simple.lifetime : 0f,
                ghost ? ghost.name : "none (Artificer's bolt)"));
            Modules.Content.AddProjectilePrefab(blazingBlastProjectile);
        }

        private static GameObject CreateBlazingWaveGhost()
        {
            Material fire = ElementalistModel.FireMaterial;
            if (!fire)
            {
                Log.Error("Blazing Blast wave: no fire material, keeping Artificer's bolt as its look");
                return null;
            }

            GameObject template = new GameObject("ElementalistBlazingBlastWaveGhost");
            GameObject ghost = PrefabAPI.InstantiateClone(template, "ElementalistBlazingBlastWaveGhost", false);
            UnityEngine.Object.Destroy(template);
            // The ProjectileGhostController lets the projectile drive this ghost object.
            ghost.AddComponent<ProjectileGhostController>();

            // The gradient object is created here and used by MakeSystem. Its keys are set before
            // MakeSystem is first called, further down.
            Gradient flameColors = new Gradient();

            ParticleSystem MakeSystem(string name, bool world, float life, float size, int max)
            {
                GameObject holder = new GameObject(name);
                holder.transform.SetParent(ghost.transform, false);
                ParticleSystem system = holder.AddComponent<ParticleSystem>();
                // The system is stopped and cleared at once. With playOnAwake off, an emission
                // rate of 0 and the shape module disabled, it emits nothing by itself. The systems
                // are handed to BlazingWaveGhost together with the flame and ember rates.
                system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

                ParticleSystem.MainModule main = system.main;
                main.loop = true;
                main.playOnAwake = false;
                main.duration = 1f;
                // Lifetime varies by ±30% and size from 60% to 100%. For the flames that gives
                // 0.175–0.325 s and 0.72–1.2.
                main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.7f, life * 1.3f);
                main.startSpeed = 0f;
                main.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f, size);
                // Each particle starts at a random rotation over a full turn.
                main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                main.startColor = Color.white;
                // The flames use local space and move with the ghost. The embers use world space
                // and stay where they were born while the ghost travels on.
                main.simulationSpace = world ? ParticleSystemSimulationSpace.World : ParticleSystemSimulationSpace.Local;
                main.maxParticles = max;

                ParticleSystem.EmissionModule emission = system.emission;
                emission.rateOverTime = 0f;

                ParticleSystem.ShapeModule shape = system.shape;
                shape.enabled = false;

                ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = system.sizeOverLifetime;
                sizeOverLifetime.enabled = true;
                // Each particle starts at 0.7 of its size, reaches full size at 20% of its life,
                // then shrinks to nothing.
                sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0f, 0.7f), new Keyframe(0.2f, 1f), new Keyframe(1f, 0f)));

                ParticleSystem.ColorOverLifetimeModule colorOverLifetime = system.colorOverLifetime;
                colorOverLifetime.enabled = true;
                colorOverLifetime.color = new ParticleSystem.MinMaxGradient(flameColors);

                ParticleSystemRenderer particleRenderer = holder.GetComponent<ParticleSystemRenderer>();
                particleRenderer.sharedMaterial = fire;
                particleRenderer.renderMode = ParticleSystemRenderMode.Billboard;
                return system;
            }

            // The color runs from pale yellow through orange to deep red. Alpha fades in by 10% of
            // the life, is 0.8 at 60%, and fades out at the end.
            flameColors.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(1f, 0.92f, 0.5f), 0f),
                    new GradientColorKey(new Color(1f, 0.5f, 0.1f), 0.4f),
                    new GradientColorKey(new Color(0.8f, 0.12f, 0.03f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(1f, 0.1f),
                    new GradientAlphaKey(0.8f, 0.6f),
                    new GradientAlphaKey(0f, 1f)
                });

            BlazingWaveGhost wave = ghost.AddComponent<BlazingWaveGhost>();
            wave.width = blazingBlastWaveWidth;
            wave.arc = blazingBlastWaveArc;
            wave.height = blazingBlastWaveFlameHeight;
            wave.flameRate = blazingBlastWaveFlames;
            wave.flameLife = blazingBlastWaveFlameLife;
            wave.emberRate = blazingBlastWaveEmbers;
            // The flames use the wave's flame life and size. Their cap is the 238 worked out from
            // the rate fields.
            wave.flames = MakeSystem("WaveFlames", false, blazingBlastWaveFlameLife, blazingBlastWaveFlameSize, Mathf.CeilToInt(blazingBlastWaveFlames * blazingBlastWaveFlameLife * 1.5f) + 50);
            // The embers use a fixed 0.7 s life and 0.3 size, with a cap of 110.
            wave.embers = MakeSystem("WaveEmbers", true, 0.7f, 0.3f, Mathf.CeilToInt(blazingBlastWaveEmbers * 1.5f) + 20);

            // Without this material the ghost still has its flames, embers and light, but no wave
            // model.
            Material glow = ElementalistModel.PlainMaterial("matElementalistBlazingWave");
            if (glow)
            {
                glow.SetColor("_Color", blazingBlastWaveModelColor);
                glow.SetColor("_EmColor", blazingBlastWaveModelColor);
                glow.SetFloat("_EmPower", blazingBlastWaveModelGlow);
                glow.SetFloat("_Cull", 0f);
                GameObject model = new GameObject("WaveModel");
                model.transform.SetParent(ghost.transform, false);
                // The mesh uses the same width, arc, thickness and height as the hit boxes, with
                // 40 segments.
                model.AddComponent<MeshFilter>().sharedMesh = BlazingWaveGhost.BuildMesh(blazingBlastWaveWidth, blazingBlastWaveArc, blazingBlastWaveModelThickness, blazingBlastWaveModelHeight, 40);
                MeshRenderer modelRenderer = model.AddComponent<MeshRenderer>();
                modelRenderer.sharedMaterial = glow;
                modelRenderer.shadowCastingMode = ShadowCastingMode.Off;
            }
            else
            {
                Log.Error("Blazing Blast wave: no glow material, so no model (only its flames)");
            }

            Light light = ghost.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.55f, 0.15f);
            // The light reaches 1.5 times the wave width, which is 7.5 m at a width of 5.
            light.range = blazingBlastWaveWidth * 1.5f;
            light.intensity = 3f;
            return ghost;
        }

        private static void RegisterStates()
        {
            // Every state that a skill def below activates is registered here: nine in total.
            Modules.Content.AddEntityState(typeof(BurningBlade));
            Modules.Content.AddEntityState(typeof(FieryFlourish));
            Modules.Content.AddEntityState(typeof(BlazingBlast));
            Modules.Content.AddEntityState(typeof(SearingUppercut));
            Modules.Content.AddEntityState(typeof(IgnitedInscription));
            Modules.Content.AddEntityState(typeof(ThermalVent));
            Modules.Content.AddEntityState(typeof(EmberTrail));
            Modules.Content.AddEntityState(typeof(CombustingDash));
            Modules.Content.AddEntityState(typeof(SolarFlare));
        }

        private static string Pct(float coefficient)
        {
            // Turns a coefficient into a percent string, for example 3 into "300%" and 0.75 into
            // "75%".
            return string.Format("{0}%", coefficient * 100f);
        }

        private static void AddTokens()
        {
            Modules.Language.Add(prefix + "BURNING_BLADE_NAME", "Burning Blade");
            // Each description reads the current tuning fields, so the numbers in the text follow
            // any change to them.
            Modules.Language.Add(prefix + "BURNING_BLADE_DESCRIPTION",
                "Quickly strike three times for <style=cIsDamage>" + Pct(burningBladeDamage[0]) + "</style>, <style=cIsDamage>" + Pct(burningBladeDamage[1])
                + "</style>, then <style=cIsDamage>" + Pct(burningBladeDamage[2]) + " damage</style>. The third strike inflicts <style=cIsDamage>Elementalist Burn</style>.");

            Modules.Language.Add(prefix + "FIERY_FLOURISH_NAME", "Fiery Flourish");
            // The description takes index 0 for both of the first two slices and index 2 for the
            // cleave.
            Modules.Language.Add(prefix + "FIERY_FLOURISH_DESCRIPTION",
                "Slowly slice twice for <style=cIsDamage>" + Pct(fieryFlourishDamage[0]) + " damage</style>, then perform a massive overhead cleave for <style=cIsDamage>"
                + Pct(fieryFlourishDamage[2]) + " damage</style>.");

            Modules.Language.Add(prefix + "BLAZING_BLAST_NAME", "Blazing Blast");
            // Only index 0 is shown for all three slices, along with the separate damage of the
            // projectile.
            Modules.Language.Add(prefix + "BLAZING_BLAST_DESCRIPTION",
                "Slice three times for <style=cIsDamage>" + Pct(blazingBlastDamage[0]) + " damage</style>. The third slice launches a piercing wave of fire for <style=cIsDamage>"
                + Pct(blazingBlastProjectileDamage) + " damage</style>.");

            Modules.Language.Add(prefix + "SEARING_UPPERCUT_NAME", "Searing Uppercut");
            Modules.Language.Add(prefix + "SEARING_UPPERCUT_DESCRIPTION",
                "<style=cIsDamage>Stunning</style>. Perform a backflipping slash upwards for <style=cIsDamage>" + Pct(searingUppercutDamage)
                + " damage</style>, carrying smaller enemies with you.");

            Modules.Language.Add(prefix + "IGNITED_INSCRIPTION_NAME", "Ignited Inscription");
            // string.Format puts the damage percent and the radius, in metres, into the text.
            Modules.Language.Add(prefix + "IGNITED_INSCRIPTION_DESCRIPTION", string.Format(
                "Jump up and slam down on a primordial symbol, dealing <style=cIsDamage>{0} damage</style> in a <style=cIsDamage>{1}m</style> radius.",
                Pct(ignitedInscriptionDamage), ignitedInscriptionRadius));

            Modules.Language.Add(prefix + "THERMAL_VENT_NAME", "Thermal Vent");
            Modules.Language.Add(prefix + "THERMAL_VENT_DESCRIPTION", string.Format(
                "<style=cIsUtility>Agile</style>. <style=cIsDamage>Stunning</style>. Vent fire essence in a bright burst, dealing <style=cIsDamage>{0} damage</style>, inflicting <style=cIsDamage>Elementalist Burn</style> and staggering enemies within <style=cIsDamage>{1}m</style>.",
                Pct(thermalVentDamage), thermalVentRadius));

            Modules.Language.Add(prefix + "EMBER_TRAIL_NAME", "Ember Trail");
            Modules.Language.Add(prefix + "EMBER_TRAIL_DESCRIPTION", string.Format(
                "<style=cIsUtility>Agile</style>. Slide forward, dealing <style=cIsDamage>{0} damage</style> on impact and setting the ground ablaze for <style=cIsUtility>{1} seconds</style>, dealing <style=cIsDamage>{2} damage per second</style>.",
                Pct(emberTrailDamage), emberTrailGroundDuration, Pct(emberTrailGroundDamagePerSecond)));

            Modules.Language.Add(prefix + "COMBUSTING_DASH_NAME", "Combusting Dash");
            Modules.Language.Add(prefix + "COMBUSTING_DASH_DESCRIPTION", string.Format(
                "<style=cIsUtility>Agile</style>. Quickly dash forward, dealing <style=cIsDamage>{0} damage</style>. Stores <style=cIsUtility>{1} charges</style>.",
                Pct(combustingDashDamage), combustingDashCharges));

            Modules.Language.Add(prefix + "SOLAR_FLARE_NAME", "Solar Flare");
            // The bonus values go through Pct, so 1 reads as "+100%". The durations are printed as
            // they are.
            Modules.Language.Add(prefix + "SOLAR_FLARE_DESCRIPTION", string.Format(
                "<style=cIsUtility>Agile</style>. Become one with fire: <style=cIsUtility>cleanse all debuffs</style>, gain <style=cIsUtility>+{0} movement speed</style>, <style=cIsUtility>fly</style> and become <style=cIsUtility>untargetable</style> (but unable to attack) for <style=cIsUtility>{1} second</style>. Afterwards, primary attacks deal <style=cIsDamage>+{2} damage</style> for <style=cIsUtility>{3} seconds</style>.",
                Pct(solarFlareMoveSpeedBonus), solarFlareDuration, Pct(solarFlarePrimaryDamageBonus), solarFlareEmpowerDuration));
        }

        /// <summary>
        /// A ComboSkillDef is returned as a SteppedSkillDef. The state runs on the "Weapon" machine
        /// with three steps, and the combo stays open for comboGrace, that is 0.5 s, after an
        /// input.
        /// </summary>
        private static SteppedSkillDef CreateComboSkillDef(string name, string tokenName, Type state, Sprite icon, string[] keywords)
        {
            ComboSkillDef skillDef = Modules.Skills.CreateSkillDef<ComboSkillDef>(new SkillDefInfo(name, prefix + tokenName + "_NAME", prefix + tokenName + "_DESCRIPTION", icon, new SerializableEntityStateType(state), "Weapon", false));
            skillDef.stepCount = 3;
            skillDef.comboGraceDuration = comboGrace;
            skillDef.keywordTokens = keywords;
            return skillDef;
        }

        /// <summary>
        /// Each use costs one stock, and one stock returns per cooldown interval, up to the given
        /// number of charges (1 by default). With agile set, activating the skill does not stop
        /// sprinting, and sprinting never cancels it.
        /// </summary>
        private static SkillDef CreateCooldownSkillDef(string name, string tokenName, Type state, Sprite icon, string stateMachine, float cooldown, bool agile, InterruptPriority priority, string[] keywords, int charges = 1)
        {
            return Modules.Skills.CreateSkillDef(new SkillDefInfo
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
                baseMaxStock = charges,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = false,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = !agile,
                forceSprintDuringState = false
            });
        }

        /// <summary>
        /// The three slot icons come from the bundle and are passed to ElementalistIcons.FireSkill
        /// as the base for each skill's icon.
        /// </summary>
        private static void CreateSkillDefs(AssetBundle assetBundle)
        {
            Sprite primaryIcon = assetBundle.LoadAsset<Sprite>("texPrimaryIcon");
            Sprite secondaryIcon = assetBundle.LoadAsset<Sprite>("texSecondaryIcon");
            Sprite utilityIcon = assetBundle.LoadAsset<Sprite>("texUtilityIcon");
            // The burn keyword is attached to Burning Blade and Thermal Vent, the two whose
            // descriptions mention Elementalist Burn.
            string burnKeyword = "CALLAVO_ELEMENTALIST_KEYWORD_BURN";
            string[] noKeywords = new string[0];

            primaries = new SkillDef[]
            {
                CreateComboSkillDef("ElementalistBurningBlade", "BURNING_BLADE", typeof(BurningBlade), ElementalistIcons.FireSkill("BurningBlade", primaryIcon), new[] { burnKeyword }),
                CreateComboSkillDef("ElementalistFieryFlourish", "FIERY_FLOURISH", typeof(FieryFlourish), ElementalistIcons.FireSkill("FieryFlourish", primaryIcon), noKeywords),
                CreateComboSkillDef("ElementalistBlazingBlast", "BLAZING_BLAST", typeof(BlazingBlast), ElementalistIcons.FireSkill("BlazingBlast", primaryIcon), noKeywords)
            };

            // Thermal Vent runs on the "Weapon2" machine at Skill priority rather than on "Body",
            // so it does not take over the Body state that the other secondaries and the utilities
            // use.
            secondaries = new SkillDef[]
            {
                CreateCooldownSkillDef("ElementalistSearingUppercut", "SEARING_UPPERCUT", typeof(SearingUppercut), ElementalistIcons.FireSkill("SearingUppercut", secondaryIcon),
                    "Body", searingUppercutCooldown, false, InterruptPriority.PrioritySkill, new[] { "KEYWORD_STUNNING" }, 1),
                CreateCooldownSkillDef("ElementalistIgnitedInscription", "IGNITED_INSCRIPTION", typeof(IgnitedInscription), ElementalistIcons.FireSkill("IgnitedInscription", secondaryIcon),
                    "Body", ignitedInscriptionCooldown, false, InterruptPriority.PrioritySkill, noKeywords, 1),
                CreateCooldownSkillDef("ElementalistThermalVent", "THERMAL_VENT", typeof(ThermalVent), ElementalistIcons.FireSkill("ThermalVent", secondaryIcon),
                    "Weapon2", thermalVentCooldown, true, InterruptPriority.Skill, new[] { "KEYWORD_AGILE", "KEYWORD_STUNNING", burnKeyword }, 1)
            };

            utilities = new SkillDef[]
            {
                CreateCooldownSkillDef("ElementalistEmberTrail", "EMBER_TRAIL", typeof(EmberTrail), ElementalistIcons.FireSkill("EmberTrail", utilityIcon),
                    "Body", emberTrailCooldown, true, InterruptPriority.PrioritySkill, new[] { "KEYWORD_AGILE" }, 1),
                CreateCooldownSkillDef("ElementalistCombustingDash", "COMBUSTING_DASH", typeof(CombustingDash), ElementalistIcons.FireSkill("CombustingDash", utilityIcon),
                    "Body", combustingDashCooldown, true, InterruptPriority.PrioritySkill, new[] { "KEYWORD_AGILE" }, combustingDashCharges),
                CreateCooldownSkillDef("ElementalistSolarFlare", "SOLAR_FLARE", typeof(SolarFlare), ElementalistIcons.FireSkill("SolarFlare", utilityIcon),
                    "Body", solarFlareCooldown, true, InterruptPriority.PrioritySkill, new[] { "KEYWORD_AGILE" }, 1)
            };
        }
    }
}
