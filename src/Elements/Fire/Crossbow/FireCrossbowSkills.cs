/*
 * Builds the fire crossbow's nine skills at load time. Init creates two stat buffs and two modded
 * damage types, cuts a bolt ghost from the character model's crossbow bolt and copies an
 * embedded-bolt effect from it, then clones the projectiles, writes the language strings,
 * registers the entity states and makes the skill definitions. The public static tuning values and
 * prefab fields are the state shared with the skills' states and helper components. A single
 * server-side damage hook turns hits carrying either modded damage type into attack-speed stacks
 * or burn. Init's order matters: the ghost and the fire impact effect must exist before the
 * projectiles are cloned, because CreateBolt and SetImpactEffect read them and quietly skip their
 * work when they are null.
 */
using System;
using System.Linq;
using ElementalistMod.Survivors.Elementalist.Components;
using EntityStates;
using R2API;
using static R2API.DamageAPI;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow
{
	/// <summary>
	/// Static holder with no instances. Init must run before any field assigned at load, such as
	/// the prefabs, buffs, damage types and skill arrays, is read. Running Init twice would add
	/// both event handlers a second time.
	/// </summary>
	public static class FireCrossbowSkills
	{
		/// <summary>
		/// Joined with a skill's token name and _NAME or _DESCRIPTION in the skill-def helpers.
		/// AddTokens spells the same keys out in full, so both must change together.
		/// </summary>
		private const string prefix = "CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_";

		/// <summary>
		/// Damage coefficients are multiples of the body's damage. In the descriptions, Pct renders
		/// 1.25 as "125%".
		/// </summary>
		public static float blisteringBoltsDamage = 1.25f;
		public static float crossbowShootAnimDuration = 1.8f;
		public static float blisteringBoltsDuration = 0.3f;
		/// <summary>
		/// The stats hook adds this to the attack-speed multiplier once per stack, so 15 stacks add
		/// 0.15, which the description shows as +15%.
		/// </summary>
		public static float blisteringBoltsAttackSpeedPerStack = 0.01f;
		/// <summary>
		/// Used here only for the description's cap. The stats hook multiplies whatever stack count
		/// the body carries.
		/// </summary>
		public static int blisteringBoltsMaxStacks = 15;
		public static float blisteringBoltsStackDuration = 2f;

		public static float flaringBoltMinDamage = 1.5f;
		public static float flaringBoltMaxDamage = 5f;
		public static float flaringBoltChargeDuration = 1f;
		public static float flaringBoltFireDuration = 0.35f;
		/// <summary>
		/// Passed to MakePiercing for the fully charged bolt only.
		/// </summary>
		public static float flaringBoltPierceSize = 3f;
		/// <summary>
		/// Scales the piercing bolt's ghost and is also handed to MakePrimaryBolt, so the bolt left
		/// embedded is as large as the one in flight.
		/// </summary>
		public static float flaringBoltPierceGhostScale = 2f;
		public static string flaringBoltChargeSound = "Play_item_proc_vagrantNova_charge";
		public static float flaringBoltChargeSoundFade = 0.2f;
		public static float flaringBoltChargeGlow = 6f;
		public static float flaringBoltChargeGlowSize = 2f;
		public static float flaringBoltChargeOrbSize = 0.2f;

		/// <summary>
		/// The explosion's blastDamageCoefficient is the ratio of these two, 1.5 / 0.5 = 3, because
		/// the blast coefficient multiplies the projectile's own damage. A bolt fired at 0.5 ×
		/// damage therefore explodes for 1.5 × damage.
		/// </summary>
		public static float volatileBoltImpactDamage = 0.5f;
		public static float volatileBoltExplosionDamage = 1.5f;
		/// <summary>
		/// Proc coefficient of the explosion only. The impact itself uses the 1 passed to
		/// CreateBolt.
		/// </summary>
		public static float volatileBoltExplosionProc = 0.7f;
		public static float volatileBoltRadius = 3.5f;
		/// <summary>
		/// Seconds from sticking to detonation, fed to lifetimeAfterImpact.
		/// </summary>
		public static float volatileBoltFuse = 1f;
		public static float volatileBoltDuration = 0.45f;
		public static string volatileBoltFuseSound = "Play_item_proc_stickyBomb_countdown";
		public static float volatileBoltShake = 0.03f;
		public static float volatileBoltShakeAngle = 10f;

		public static int sizzlingVolleyBolts = 5;
		public static float sizzlingVolleyDamage = 1f;
		/// <summary>
		/// Set on every volley bolt through CreateBolt.
		/// </summary>
		public static float sizzlingVolleyProc = 0.7f;
		public static float sizzlingVolleyFireDuration = 0.6f;
		public static float sizzlingVolleyCooldown = 4f;

		public static float blazingBolaDamage = 2f;
		public static float blazingBolaRadius = 15f;
		public static float blazingBolaCooldown = 5f;
		public static float blazingBolaSnareTime = 0.5f;
		public static bool blazingBolaPullsBosses = false;
		public static float blazingBolaPullOffSurface = 1f;
		public static float blazingBolaPullTime = 0.1f;
		public static float blazingBolaPullGroundDrop = 30f;
		public static float blazingBolaTetherWidth = 0.08f;
		public static float blazingBolaTetherReach = 0.15f;
		public static Color blazingBolaColor = new Color(1f, 0.5f, 0.1f);
		public static float blazingBolaWeightSize = 0.4f;
		public static float blazingBolaCord = 1.2f;
		public static float blazingBolaSpin = 600f;
		/// <summary>
		/// Written over the cloned syringe's desiredForwardSpeed in CreateBlazingBola.
		/// </summary>
		public static float blazingBolaSpeed = 70f;
		public static float blazingBolaGlow = 3f;
		public static float blazingBolaLight = 2f;
		public static float blazingBolaSnareSpin = 3f;
		public static float blazingBolaSnareWrap = 0.3f;
		public static float blazingBolaRingWidth = 0.3f;
		public static float blazingBolaRingFlames = 600f;
		public static float blazingBolaRingMaxDrop = 2.5f;

		public static float pyroboltDamage = 1.5f;
		/// <summary>
		/// Burn stacks passed to ElementalistBurn.Apply on each Pyrobolt hit in
		/// OnServerDamageDealt.
		/// </summary>
		public static int pyroboltBurnStacks = 3;
		/// <summary>
		/// The orb ring added in CreateProjectiles is sized from the ghost's localScale.x after
		/// this scale is applied.
		/// </summary>
		public static float pyroboltGhostScale = 1.5f;
		public static int pyroboltOrbs = 3;
		public static float pyroboltOrbSize = 0.12f;
		public static float pyroboltOrbRadius = 0.3f;
		public static float pyroboltOrbPeriod = 0.25f;
		public static float pyroboltOrbGlow = 4f;
		public static float pyroboltCooldown = 5f;

		public static float explosiveBlastDamage = 1.5f;
		public static float explosiveBlastRadius = 10f;
		public static float explosiveBlastCooldown = 8f;
		public static float explosiveBlastPoseTime = 0.75f;
		public static float explosiveBlastPoseBlendIn = 0.15f;

		public static float smokeBombDamage = 1f;
		public static float smokeBombDuration = 4f;
		public static float smokeBombRadius = 10f;
		public static float smokeBombCooldown = 6f;
		public static int smokeBombPuffs = 55;
		public static float smokeBombPuffSize = 0.6f;
		public static float smokeBombPuffLife = 2.5f;
		public static float smokeBombDrift = 0.8f;
		public static Color smokeBombColor = new Color(0.3f, 0.3f, 0.32f);
		public static float smokeBombOpacity = 0.8f;
		public static float smokeBombVignette = 0.75f;
		public static Color smokeBombVignetteColor = new Color(0.04f, 0.04f, 0.05f);
		public static float smokeBombVignetteClear = 0.35f;
		public static float smokeBombVignetteFade = 0.3f;
		public static float smokeBombSeeThrough = 0.85f;

		/// <summary>
		/// Added to the multipliers while the Overheated buff is present. Only presence is checked,
		/// so any number of stacks gives the same +0.3 attack speed and +0.5 movement speed.
		/// </summary>
		public static float overheatedAttackSpeedBonus = 0.3f;
		public static float overheatedMoveSpeedBonus = 0.5f;
		public static float overheatedDuration = 4f;
		public static float overheatedCooldown = 10f;
		public static float overheatedAuraParticleSize = 8f;

		// the fired bolts' ghost is the weapon's own CrossbowBolt meshes
		public static float boltGhostScale = 1.5f;
		public static string[] shotSounds = new[] { "Play_huntress_m1_shoot", "Play_mage_m1_shoot" };
		/// <summary>
		/// The trail radius here and the light value below are passed to CrossbowShot.AddFireTrail
		/// for the ghost's trail.
		/// </summary>
		public static float boltGhostTrailRadius = 0.03f;
		public static float boltGhostLight = 2f;
		public static float boltEmbedDepth = 0.3f; // metres buried in what the bolt hit
		/// <summary>
		/// Duration given to the DestroyOnTimer on the embedded-bolt effect.
		/// </summary>
		public static float boltEmbedSeconds = 5f;
		/// <summary>
		/// Keeps this default only if CreateBoltGhost finds no bolt mesh. Otherwise it is
		/// overwritten with the measured ghost length, which the Pyrobolt orbs read later.
		/// </summary>
		public static float boltLength = 0.5f;

		/// <summary>
		/// Filled by CreateSkillDefs with three definitions each, and null until Init has run.
		/// </summary>
		public static SkillDef[] primaries;
		public static SkillDef[] secondaries;
		public static SkillDef[] utilities;

		/// <summary>
		/// Created in CreateBuffs. The stats hook compares bodies' buffs against these references.
		/// </summary>
		public static BuffDef blisteringBoltsBuff;
		public static BuffDef overheatedBuff;
		/// <summary>
		/// Reserved in CreateDamageTypes. Projectiles tagged with these are recognised in
		/// OnServerDamageDealt.
		/// </summary>
		public static ModdedDamageType blisteringBoltsDamageType;
		public static ModdedDamageType pyroboltDamageType;

		/// <summary>
		/// Built in CreateProjectiles and registered as projectile prefabs at its end.
		/// </summary>
		public static GameObject blisteringBoltProjectile;
		public static GameObject flaringBoltProjectile;
		public static GameObject flaringBoltPiercingProjectile;
		public static GameObject volatileBoltProjectile;
		public static GameObject sizzlingVolleyProjectile;
		public static GameObject blazingBolaProjectile;
		public static GameObject pyroboltProjectile;
		/// <summary>
		/// Null when the model has no usable bolt mesh. In that case every bolt keeps its cloned
		/// ghost and no embedded-bolt effect is made.
		/// </summary>
		public static GameObject boltGhost;
		public static GameObject embeddedBoltEffect;

		// the basic fire bolt's impact, used as the crossbow bolts' burst on hit
		private static GameObject fireImpactEffect;
		/// <summary>
		/// Read-only access to the effect chosen in Init, null if the basic fire bolt offered none.
		/// </summary>
		public static GameObject FireImpactEffect => fireImpactEffect;
		/// <summary>
		/// Evaluated on every read, returning the stealth smoke prefab held by Bandit's StealthMode
		/// state.
		/// </summary>
		public static GameObject smokeEffect => EntityStates.Bandit2.StealthMode.smokeBombEffectPrefab;

		/// <summary>
		/// The ghost comes before the embedded bolt because that effect copies the ghost's meshes.
		/// Both the ghost and fireImpactEffect come before CreateProjectiles, which reads them.
		/// </summary>
		public static void Init(AssetBundle assetBundle, GameObject modelRoot)
		{
			CreateBuffs();

			CreateDamageTypes();

			boltGhost = CreateBoltGhost(modelRoot);
			// A null ghost gives a null embedded effect.
			embeddedBoltEffect = CreateEmbeddedBolt(boltGhost);

			// the basic fire bolt's impact effect, taken straight off its projectile prefab
			GameObject basicFireBolt = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/MageFireboltBasic");
			// Each component is looked up only if the prefab loaded, so a missing prefab leaves
			// both lookups null.
			var fireExplosion = basicFireBolt ? basicFireBolt.GetComponent<ProjectileImpactExplosion>() : null;
			var fireSingleTarget = basicFireBolt ? basicFireBolt.GetComponent<ProjectileSingleTargetImpact>() : null;
			// Preference order: the explosion's impactEffect, then its explosionEffect, then the
			// single-target impact's effect. If none exists, the field stays null and
			// SetImpactEffect does nothing.
			fireImpactEffect = fireExplosion && fireExplosion.impactEffect ? fireExplosion.impactEffect
				: fireExplosion && fireExplosion.explosionEffect ? fireExplosion.explosionEffect
				: fireSingleTarget ? fireSingleTarget.impactEffect : null;
			if (fireImpactEffect) Log.Info("Crossbow primaries' impact: " + fireImpactEffect.name);
			else Log.Error("No fire bolt impact effect: the crossbow's syringe bolts keep the green one");

			FlaringBoltChargeOrb.CreatePrefab();
			CreateProjectiles();

			// Tokens are built from the current static values, so tuning changes must be made
			// before Init for the descriptions to match.
			AddTokens();

			RegisterStates();

			// Skill defs come last because they name the registered state types.
			CreateSkillDefs(assetBundle);
		}

		#region Buffs

		private static void CreateBuffs()
		{
			// Blistering Bolts' +atk-speed-per-hit stack
			blisteringBoltsBuff = ElementalistMod.Modules.Content.CreateAndAddBuff("ElementalistBlisteringBolts", ElementalistIcons.Buff("BlisteringBolts", "AttackSpeedOnCrit"), new Color(1f, 0.5f, 0.1f), true, false);

			// Overheated Systems' bonus
			overheatedBuff = ElementalistMod.Modules.Content.CreateAndAddBuff("ElementalistOverheatedSystems", ElementalistIcons.Buff("OverheatedSystems", "Energized"), new Color(1f, 0.35f, 0.1f), false, false);

			// Runs on every stats recalculation for every body. Bodies without either buff add
			// nothing, since their stack count is 0.
			RecalculateStatsAPI.GetStatCoefficients += (sender, args) =>
			{
				// For example, 8 stacks add 8 × 0.01 = 0.08, and with Overheated active the total
				// becomes 0.38.
				args.attackSpeedMultAdd += sender.GetBuffCount(blisteringBoltsBuff) * blisteringBoltsAttackSpeedPerStack;
				if (sender.HasBuff(overheatedBuff))
				{
					args.attackSpeedMultAdd += overheatedAttackSpeedBonus;
					args.moveSpeedMultAdd += overheatedMoveSpeedBonus;
				}
			};
		}

		#endregion

		#region Damage types

		private static void CreateDamageTypes()
		{
			// Two separate reservations, stored so the projectiles and the damage hook share the
			// same values.
			blisteringBoltsDamageType = DamageAPI.ReserveDamageType();
			pyroboltDamageType = DamageAPI.ReserveDamageType();

			// one subscriber handles both damage types' hits
			GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
		}

		/// <summary>
		/// Runs on the server for each damage report. The two checks are independent, so a hit
		/// carrying both types would trigger both.
		/// </summary>
		private static void OnServerDamageDealt(DamageReport report)
		{
			if (report.damageInfo == null) return;

			// Blistering Bolts: each hit adds to the attacker's stack counter
			if (report.attackerBody && DamageAPI.HasModdedDamageType(report.damageInfo, blisteringBoltsDamageType))
			{
				// The tracker is added the first time a body lands a Blistering hit and reused
				// afterwards, so the stack counter lives on the attacker's body.
				var tracker = report.attackerBody.GetComponent<BlisteringBoltsTracker>();
				if (!tracker) tracker = report.attackerBody.gameObject.AddComponent<BlisteringBoltsTracker>();
				tracker.OnHit();
			}

			// Pyrobolt: a bolt's hit inflicts its burn stacks on the victim
			if (DamageAPI.HasModdedDamageType(report.damageInfo, pyroboltDamageType))
			{
				// Passes the victim, the attacker and pyroboltBurnStacks (3 by default) on every
				// Pyrobolt hit.
				ElementalistBurn.Apply(report.victimBody, report.attackerBody, pyroboltBurnStacks);
			}
		}

		#endregion

		#region Projectiles

		/// <summary>
		/// Each prefab is a clone of the syringe or the fire bolt. Only the prefabs in the closing
		/// array are registered, so a new projectile has to be added there too.
		/// </summary>
		private static void CreateProjectiles()
		{
			// Blistering Bolts: a syringe bolt carrying the stacking damage type
			blisteringBoltProjectile = CreateBolt(ElementalistProjectiles.syringeName, "ElementalistBlisteringBolt", 1f, DamageTypeCombo.GenericPrimary);
            // Tags the prefab so its hits reach the Blistering branch of OnServerDamageDealt.
            ElementalistProjectiles.AddModdedDamageType(blisteringBoltProjectile, blisteringBoltsDamageType);
			// Scale 1 makes the embedded bolt match the unscaled ghost.
			MakePrimaryBolt(blisteringBoltProjectile, 1f);

			// Flaring Bolt: a fire bolt that embeds itself in what it hits
			flaringBoltProjectile = CreateBolt(ElementalistProjectiles.fireboltName, "ElementalistFlaringBolt", 1f, DamageTypeCombo.GenericPrimary);
            MakePrimaryBolt(flaringBoltProjectile, 1f);
            // same bolt but oversized and piercing - fully charged only
            flaringBoltPiercingProjectile = CreateBolt(ElementalistProjectiles.fireboltName, "ElementalistFlaringBoltPiercing", 1f, DamageTypeCombo.GenericPrimary);
            ElementalistProjectiles.MakePiercing(flaringBoltPiercingProjectile, flaringBoltPierceSize);
            ElementalistProjectiles.ScaleGhost(flaringBoltPiercingProjectile, flaringBoltPierceGhostScale, "ElementalistFlaringBoltPiercingGhost");
            // Receives the same 2 as its ghost, so the piercing bolt that sticks in the world is
            // as large as the one in flight.
            MakePrimaryBolt(flaringBoltPiercingProjectile, flaringBoltPierceGhostScale);

            // Runs after boltGhost exists, since it clones the ghost into a shaking one.
            CreateVolatileBolt();

            // Sizzling Volley: a burst of small bolts
            sizzlingVolleyProjectile = CreateBolt(ElementalistProjectiles.syringeName, "ElementalistSizzlingVolleyBolt", sizzlingVolleyProc, DamageTypeCombo.GenericSecondary);
            // Its proc coefficient comes from sizzlingVolleyProc through CreateBolt, and its
            // damage source from GenericSecondary.
            MakePrimaryBolt(sizzlingVolleyProjectile, 1f);

            // The bola is cloned outside CreateBolt, so it never gets the shared bolt ghost.
            CreateBlazingBola();

            // Pyrobolt: a stronger fire bolt that inflicts the burn
            pyroboltProjectile = CreateBolt(ElementalistProjectiles.fireboltName, "ElementalistPyrobolt", 1f, DamageTypeCombo.GenericSecondary);
            ElementalistProjectiles.AddModdedDamageType(pyroboltProjectile, pyroboltDamageType);
			ElementalistProjectiles.ScaleGhost(pyroboltProjectile, pyroboltGhostScale, "ElementalistPyroboltGhost");
			// ... and a ring of little orbs circling its ghost
			var pyroboltGhost = pyroboltProjectile.GetComponent<ProjectileController>().ghostPrefab;
			if (pyroboltGhost)
			{
				// boltLength holds the value measured in CreateBoltGhost, which has already run.
				BoltOrbs.AddTo(pyroboltGhost, pyroboltOrbs, pyroboltOrbSize, pyroboltOrbRadius, pyroboltOrbPeriod,
					boltLength, pyroboltGhost.transform.localScale.x, new Color(1f, 0.5f, 0.1f), pyroboltOrbGlow);
			}

			foreach (var proj in new[] { blisteringBoltProjectile, flaringBoltProjectile, flaringBoltPiercingProjectile, volatileBoltProjectile, sizzlingVolleyProjectile, blazingBolaProjectile, pyroboltProjectile })
				ElementalistMod.Modules.Content.AddProjectilePrefab(proj);
		}

		/// <summary>
		/// A primary's bolt: buries itself in what it hits (EmbedBoltOnWorld) and uses
		/// the fire impact effect. scale: the embedded bolt's scale, matching the fired bolt.
		/// </summary>
		private static void MakePrimaryBolt(GameObject projectile, float scale)
		{
            // EmbedBoltOnWorld reads this scale. It is 1 for the normal bolts and
            // flaringBoltPierceGhostScale for the piercing Flaring Bolt.
            projectile.AddComponent<EmbedBoltOnWorld>().scale = scale;
			SetImpactEffect(projectile);
		}

		/// <summary>The primaries' burst on hit - the fire bolt's own impact flame.</summary>
		private static void SetImpactEffect(GameObject projectile)
		{
			// When no fire impact effect was found, every bolt keeps the effects it was cloned
			// with.
			if (!fireImpactEffect) return;
			// Each of the three components is optional, and whichever ones the cloned prefab has
			// get the same effect.
			var singleTarget = projectile.GetComponent<ProjectileSingleTargetImpact>();
			if (singleTarget) singleTarget.impactEffect = fireImpactEffect;
			var overlap = projectile.GetComponent<ProjectileOverlapAttack>();
			if (overlap) overlap.impactEffect = fireImpactEffect;
			var destroyOnWorld = projectile.GetComponent<ProjectileDestroyOnWorld>();
			if (destroyOnWorld) destroyOnWorld.impactEffect = fireImpactEffect;
		}

		/// <summary>
		/// The bolt left sticking in the world: copies of the ghost's mesh children (no
		/// trail), as a scaled effect that a DestroyOnTimer clears after boltEmbedSeconds.
		/// null if there is no ghost.
		/// </summary>
		private static GameObject CreateEmbeddedBolt(GameObject ghost)
		{
			if (!ghost) return null;

			// An empty scene object used only as the template for the clone, destroyed right
			// after.
			var embed = new GameObject("ElementalistEmbeddedBolt");

			var effect = PrefabAPI.InstantiateClone(embed, "ElementalistEmbeddedBolt", false);
			UnityEngine.Object.Destroy(embed);

			var meshes = 0;
			// Only direct children are visited, and every part CreateBoltGhost builds is a direct
			// child.
			foreach (Transform child in ghost.transform)
			{
				if (child.name == "Trail" || !child.GetComponent<MeshRenderer>()) continue; // the trail isn't part of the bolt
				// The copies keep their local pose under the new root, and the name is reset to
				// drop Unity's "(Clone)" suffix.
				UnityEngine.Object.Instantiate(child.gameObject, effect.transform, false).name = child.name;
				meshes++;
			}

			// applyScale makes the effect take the scale given when it is spawned.
			effect.AddComponent<EffectComponent>().applyScale = true;
			var vfxAttributes = effect.AddComponent<VFXAttributes>();
			vfxAttributes.vfxPriority = VFXAttributes.VFXPriority.Low;
			vfxAttributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;
			effect.AddComponent<DestroyOnTimer>().duration = boltEmbedSeconds;
			// Registered as an effect def so it can be spawned through the effect system.
			ElementalistMod.Modules.Content.CreateAndAddEffectDef(effect);

			Log.Info($"Embedded crossbow bolt: {meshes} meshes, {boltEmbedSeconds} s");
			return effect;
		}

		/// <summary>
		/// Shared setup for most crossbow bolts: clone the prefab, set the proc coefficient, swap
		/// in the shared ghost when one exists, and set the damage type.
		/// </summary>
		private static GameObject CreateBolt(string prefabName, string name, float procCoefficient, DamageTypeCombo damageType)
        {
            var proj = ElementalistProjectiles.Clone(prefabName, name);

            var controller = proj.GetComponent<ProjectileController>();
            controller.procCoefficient = procCoefficient;

            // the crossbow model's own bolt, as the bolts fly
            if (boltGhost)
            {
                // Every bolt made here points at the same ghost prefab object, so any edit to
                // boltGhost itself would show on all of them.
                controller.ghostPrefab = boltGhost;
                // Cleared so that only the direct ghostPrefab reference remains.
                controller.ghostPrefabAddress = null;
            }

            ElementalistProjectiles.SetDamageType(proj, damageType);

			return proj;
		}

		/// <summary>
		/// The crossbow's own bolt as the fired bolts' ghost: the CrossbowBolt,
		/// CrossbowBoltOrange and CrossbowBoltGlow meshes found through the model's
		/// child locator, with the character model's default materials, posed relative
		/// to the bolt's tip and turned so the shaft runs along the ghost's forward,
		/// plus a fire trail behind it. null if the model's bolt is missing.
		/// </summary>
		private static GameObject CreateBoltGhost(GameObject modelRoot)
		{
			// Each lookup tolerates a null from the step before, so a missing model, locator or
			// child ends in the error branch below.
			var childLocator = modelRoot ? modelRoot.GetComponentInChildren<ChildLocator>() : null;
			var characterModel = modelRoot ? modelRoot.GetComponentInChildren<CharacterModel>() : null;
			var boltRoot = childLocator ? childLocator.FindChild("CrossbowBolt") : null;
			var boltMeshFilter = boltRoot ? boltRoot.GetComponent<MeshFilter>() : null;
			if (!boltMeshFilter || !boltMeshFilter.sharedMesh)
			{
				Log.Error("No crossbow bolt on the model: the crossbow's bolts keep the vanilla look");
				return null;
			}

			var ghostRoot = new GameObject("ElementalistCrossbowBoltGhost");
			var ghost = PrefabAPI.InstantiateClone(ghostRoot, "ElementalistCrossbowBoltGhost", false);
			UnityEngine.Object.Destroy(ghostRoot);
			ghost.AddComponent<ProjectileGhostController>();

			// Bounds are in the bolt mesh's local space, with the shaft along y.
			var bounds = boltMeshFilter.sharedMesh.bounds;
			var pivot = new Vector3(bounds.center.x, bounds.max.y, bounds.center.z); // shaft centre, flat tip
			// For example, a lossyScale.x of 1 gives s = 1 × 1.5 = 1.5.
			var s = boltRoot.lossyScale.x * boltGhostScale;
			var convert = Quaternion.FromToRotation(Vector3.up, Vector3.forward); // model y-up -> ghost +z
			var parts = 0;
			foreach (var name in new[] { "CrossbowBolt", "CrossbowBoltOrange", "CrossbowBoltGlow" })
			{
				// The locator cannot be null here, because boltRoot was found through it.
				var source = childLocator.FindChild(name);
				var sourceMesh = source ? source.GetComponent<MeshFilter>() : null;
				var sourceRenderer = source ? source.GetComponent<MeshRenderer>() : null;
				// Parts missing a mesh or renderer are skipped, and parts counts only those that
				// were built.
				if (!sourceMesh || !sourceMesh.sharedMesh || !sourceRenderer) continue;

				// the character model's default material for this renderer, if it has one
				var material = sourceRenderer.sharedMaterial;
				if (characterModel)
				{
					foreach (var sourceInfo in characterModel.baseRendererInfos)
					{
						// A later matching entry overrides an earlier one. The renderer's shared
						// material is kept if none match.
						if (sourceInfo.renderer == sourceRenderer && sourceInfo.defaultMaterial) material = sourceInfo.defaultMaterial;
					}
				}

				// This matrix maps the mesh's local space into the bolt's local space, so for
				// CrossbowBolt itself it is the identity.
				var inBolt = boltRoot.worldToLocalMatrix * source.localToWorldMatrix; // pose of the mesh relative to the bolt
				var part = new GameObject(name);
				part.transform.SetParent(ghost.transform, false);
				part.transform.localRotation = convert * inBolt.rotation;
				// The offset is taken from the tip pivot, then rotated and scaled, so the tip sits
				// at the ghost's origin and the shaft, having y below the tip's, lies along -z
				// behind it.
				part.transform.localPosition = convert * ((Vector3)inBolt.GetColumn(3) - pivot) * s;
				// Uses the matrix's lossyScale, so any scale the part has relative to the bolt is
				// kept and multiplied by s.
				part.transform.localScale = inBolt.lossyScale * s;
				part.AddComponent<MeshFilter>().sharedMesh = sourceMesh.sharedMesh;
				var partRenderer = part.AddComponent<MeshRenderer>();
				partRenderer.sharedMaterial = material;
				partRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				parts++;
			}

			// the trail starts half a bolt length behind the ghost's origin
			var trail = new GameObject("Trail");
			trail.transform.SetParent(ghost.transform, false);
			// For example, a mesh 0.4 units long with s = 1.5 makes a 0.6 m bolt, which puts the
			// trail at z = -0.3.
			trail.transform.localPosition = new Vector3(0f, 0f, -bounds.size.y * s * 0.5f);
			CrossbowShot.AddFireTrail(trail, boltGhostTrailRadius, boltGhostLight);

			Log.Info($"Crossbow bolt ghost: {parts} meshes, {bounds.size.y * s:F2} m long");
			// Read later by BoltOrbs.AddTo when CreateProjectiles builds the Pyrobolt.
			boltLength = bounds.size.y * s;
			return ghost;
		}

		#endregion

		#region Sticky projectiles

		/// <summary>
		/// Volatile Bolt: a syringe bolt that sticks where it hits and explodes
		/// volatileBoltFuse seconds after impact.
		/// </summary>
		private static void CreateVolatileBolt()
		{
			volatileBoltProjectile = CreateBolt(ElementalistProjectiles.syringeName, "ElementalistVolatileBolt", 1f, DamageTypeCombo.GenericPrimary);

			var single = volatileBoltProjectile.GetComponent<ProjectileSingleTargetImpact>();
			if (single)
			{
				// the bolt must survive its impact so it can stick and explode later
				single.destroyWhenNotAlive = false;
				// Without these two settings, the single-target impact would remove the bolt
				// before it could stick.
				single.destroyOnWorld = false;
			}

			// stick to whatever it hits
			var stick = volatileBoltProjectile.AddComponent<ProjectileStickOnImpact>();
			// Both characters and world surfaces count, so the bolt sticks to anything it touches.
			// With alignNormals false it keeps its flight orientation.
			stick.ignoreCharacters = false;
			stick.ignoreWorld = false;
			stick.alignNormals = false;
			SetImpactEffect(volatileBoltProjectile);

			volatileBoltProjectile.AddComponent<VolatileBoltFuse>();

			// the ghost's meshes go under a Shake container so they can quiver about the pivot
			if (boltGhost)
			{
				// A clone, so the shared boltGhost used by the other bolts is left unchanged.
				var volatileGhost = PrefabAPI.InstantiateClone(boltGhost, "ElementalistVolatileBoltGhost", false);
				var shake = new GameObject("Shake");
				shake.transform.SetParent(volatileGhost.transform, false);
				// ToArray takes a snapshot first, because reparenting children while enumerating
				// the transform would change the set being walked.
				foreach (var child in volatileGhost.transform.Cast<Transform>().ToArray())
				{
					// The trail stays on the root, so only the meshes move when the Shake
					// container quivers.
					if (child != shake.transform && child.name != "Trail") child.SetParent(shake.transform, false);
				}
				// CreateBolt already cleared ghostPrefabAddress inside the same boltGhost check,
				// so this direct reference is the one in use.
				volatileBoltProjectile.GetComponent<ProjectileController>().ghostPrefab = volatileGhost;
			}

			// the explosion
			var explosion = volatileBoltProjectile.AddComponent<ProjectileImpactExplosion>();
			explosion.blastRadius = volatileBoltRadius;
			// With the defaults this is 1.5 / 0.5 = 3.
			explosion.blastDamageCoefficient = volatileBoltExplosionDamage / volatileBoltImpactDamage;
			explosion.blastProcCoefficient = volatileBoltExplosionProc;
			// No falloff, so every target within volatileBoltRadius takes the full blast.
			explosion.falloffModel = RoR2.BlastAttack.FalloffModel.None;
			explosion.destroyOnEnemy = false;
			explosion.destroyOnWorld = false;
			explosion.impactOnWorld = true;
			// The fuse counts from the first impact rather than from spawn, which is what lets
			// lifetimeAfterImpact act as the delay.
			explosion.timerAfterImpact = true;
			explosion.lifetimeAfterImpact = volatileBoltFuse; // detonates fuse seconds after landing
			// The explosion's overall lifetime. ProjectileSimple's lifetime is set to 10 further
			// down.
			explosion.lifetime = 8f;
			// the bolt's own impact component already spawns the burst at the hit
			explosion.impactEffect = null;
			// Borrowed from the fire sword's skills. If that field is null, the blast has no
			// visual and the log line reports "nothing".
			explosion.explosionEffect = Fire.Sword.FireSwordSkills.explosionEffect;

			Log.Info($"Volatile Bolt: explodes with {(explosion.explosionEffect ? explosion.explosionEffect.name : "nothing")}, sticks with {(single && single.impactEffect ? single.impactEffect.name : "nothing")}");

			var simple = volatileBoltProjectile.GetComponent<ProjectileSimple>();
			if (simple) simple.lifetime = 10f;
		}

		/// <summary>
		/// Blazing Bola: a straight, gravity-free stunning throw that sticks where it lands
		/// and is handled from there by BlazingBolaSnare.
		/// </summary>
		private static void CreateBlazingBola()
		{
			// Cloned directly rather than through CreateBolt, so it keeps its own proc and
			// damage-type setup.
			blazingBolaProjectile = ElementalistProjectiles.Clone(ElementalistProjectiles.syringeName, "ElementalistBlazingBola");
			blazingBolaProjectile.GetComponent<ProjectileController>().procCoefficient = 1f;
			// Stun1s in the damage type makes the bola's hits stun, matching the Stunning keyword
			// in its skill def.
			ElementalistProjectiles.SetDamageType(blazingBolaProjectile, new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Secondary));

			// no gravity: the bola is a straight, level throw, and the syringe's own
			// impact components are removed
			var body = blazingBolaProjectile.GetComponent<Rigidbody>();
			if (body) body.useGravity = false;
            var impact = blazingBolaProjectile.GetComponent<ProjectileSingleTargetImpact>();
            var explosion = blazingBolaProjectile.GetComponent<ProjectileImpactExplosion>();
            // Entries are null when the syringe lacks that component, and the check skips them.
            foreach (var component in new MonoBehaviour[] { impact, explosion, blazingBolaProjectile.GetComponent<ProjectileDestroyOnWorld>() })
            {
                // DestroyImmediate removes them at once, since this edits a prefab at load rather
                // than a live object.
                if (component) UnityEngine.Object.DestroyImmediate(component);
            }
            var simple = blazingBolaProjectile.GetComponent<ProjectileSimple>();
            if (simple)
            {
                Log.Info($"Blazing Bola: flies at {blazingBolaSpeed} m/s (the syringe's {simple.desiredForwardSpeed})");
                simple.desiredForwardSpeed = blazingBolaSpeed;
                // Six seconds of flight if it never sticks.
                simple.lifetime = 6f;
            }
            // stick on impact
            var stick = blazingBolaProjectile.AddComponent<ProjectileStickOnImpact>();
            stick.ignoreCharacters = false;
            stick.ignoreWorld = false;
            stick.alignNormals = false;
            // Everything after sticking is left to BlazingBolaSnare.
            blazingBolaProjectile.AddComponent<BlazingBolaSnare>();

			// If the custom ghost cannot be made, the syringe's own ghost stays.
			var ghost = BlazingBolaGhost.Create();
			if (ghost)
			{
				var controller = blazingBolaProjectile.GetComponent<ProjectileController>();
				controller.ghostPrefab = ghost;
				controller.ghostPrefabAddress = null;
			}
		}

		#endregion

		#region Entity states

		/// <summary>
		/// Registers every state type used as an activation state in CreateSkillDefs, including
		/// FlaringBoltFire, which no skill def names directly.
		/// </summary>
		private static void RegisterStates()
		{
			ElementalistMod.Modules.Content.AddEntityState(typeof(BlisteringBolts));
			ElementalistMod.Modules.Content.AddEntityState(typeof(FlaringBoltCharge));
			ElementalistMod.Modules.Content.AddEntityState(typeof(FlaringBoltFire));
			ElementalistMod.Modules.Content.AddEntityState(typeof(VolatileBolt));
			ElementalistMod.Modules.Content.AddEntityState(typeof(SizzlingVolley));
			ElementalistMod.Modules.Content.AddEntityState(typeof(BlazingBola));
			ElementalistMod.Modules.Content.AddEntityState(typeof(Pyrobolt));
			ElementalistMod.Modules.Content.AddEntityState(typeof(ExplosiveBlast));
			ElementalistMod.Modules.Content.AddEntityState(typeof(SmokeBomb));
			ElementalistMod.Modules.Content.AddEntityState(typeof(OverheatedSystems));
		}

		#endregion

		#region Tokens

		/// <summary>
		/// For example, 0.3 becomes "30%" and 1.5 becomes "150%".
		/// </summary>
		private static string Pct(float coefficient) => $"{coefficient * 100f}%";

		private static void AddTokens()
		{
			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_BLISTERING_BOLTS_NAME", "Blistering Bolts");
			// With the defaults the cap reads 0.01 × 15 = 0.15, shown as +15%.
			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_BLISTERING_BOLTS_DESCRIPTION", $"Rapidly fire bolts for <style=cIsDamage>{Pct(blisteringBoltsDamage)} damage</style>. Each hit grants <style=cIsDamage>+{Pct(blisteringBoltsAttackSpeedPerStack)} attack speed</style>, up to <style=cIsDamage>+{Pct(blisteringBoltsAttackSpeedPerStack * blisteringBoltsMaxStacks)}</style>. Stacks last <style=cIsUtility>{blisteringBoltsStackDuration} seconds</style> and are renewed by every hit.");

			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_FLARING_BOLT_NAME", "Flaring Bolt");
			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_FLARING_BOLT_DESCRIPTION", $"Charge up a bolt dealing <style=cIsDamage>{Pct(flaringBoltMinDamage)}-{Pct(flaringBoltMaxDamage)} damage</style>. At full charge, the bolt <style=cIsDamage>pierces</style> enemies.");

			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_VOLATILE_BOLT_NAME", "Volatile Bolt");
			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_VOLATILE_BOLT_DESCRIPTION", $"Fire a sticky bolt for <style=cIsDamage>{Pct(volatileBoltImpactDamage)} damage</style>. After <style=cIsUtility>{volatileBoltFuse} second</style> it explodes for <style=cIsDamage>{Pct(volatileBoltExplosionDamage)} damage</style> in a <style=cIsDamage>{volatileBoltRadius}m</style> radius.");

			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_SIZZLING_VOLLEY_NAME", "Sizzling Volley");
			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_SIZZLING_VOLLEY_DESCRIPTION", $"Fire a volley of <style=cIsDamage>{sizzlingVolleyBolts}</style> bolts for <style=cIsDamage>{Pct(sizzlingVolleyDamage)} damage</style> each. Fires more bolts with higher <style=cIsDamage>attack speed</style>.");

			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_BLAZING_BOLA_NAME", "Blazing Bola");
            ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_BLAZING_BOLA_DESCRIPTION", $"<style=cIsDamage>Stunning</style>. Throw a bola that snares where it lands, then pulls enemies within <style=cIsDamage>{blazingBolaRadius}m</style> to it, dealing <style=cIsDamage>{Pct(blazingBolaDamage)} damage</style> to each.");

			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_PYROBOLT_NAME", "Pyrobolt");
			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_PYROBOLT_DESCRIPTION", $"Fire a blazing bolt for <style=cIsDamage>{Pct(pyroboltDamage)} damage</style> that inflicts <style=cIsDamage>{pyroboltBurnStacks} stacks of Elementalist Burn</style>.");

			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_EXPLOSIVE_BLAST_NAME", "Explosive Blast");
			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_EXPLOSIVE_BLAST_DESCRIPTION", $"<style=cIsUtility>Agile</style>. Fire a blast at your feet for <style=cIsDamage>{Pct(explosiveBlastDamage)} damage</style>, launching yourself <style=cIsUtility>up and back</style> and knocking back enemies within <style=cIsDamage>{explosiveBlastRadius}m</style>.");

			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_SMOKE_BOMB_NAME", "Smoke Bomb");
			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_SMOKE_BOMB_DESCRIPTION", $"<style=cIsUtility>Agile</style>. Throw down a smoke bomb for <style=cIsDamage>{Pct(smokeBombDamage)} damage</style>, leaving a <style=cIsUtility>{smokeBombRadius}m</style> smoke screen for <style=cIsUtility>{smokeBombDuration} seconds</style> that grants <style=cIsUtility>Stealth</style> to allies inside.");

			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_OVERHEATED_SYSTEMS_NAME", "Overheated Systems");
			ElementalistMod.Modules.Language.Add("CALLAVO_ELEMENTALIST_FIRE_CROSSBOW_OVERHEATED_SYSTEMS_DESCRIPTION", $"<style=cIsUtility>Agile</style>. Overheat your suit, gaining <style=cIsDamage>+{Pct(overheatedAttackSpeedBonus)} attack speed</style> and <style=cIsUtility>+{Pct(overheatedMoveSpeedBonus)} movement speed</style> for <style=cIsUtility>{overheatedDuration} seconds</style>.");
		}

		#endregion

		#region Skill definitions

		private static SkillDef CreatePrimarySkillDef(string name, string tokenName, System.Type state, Sprite icon, string[] keywords)
		{
			// Primaries run on the Weapon state machine and take no cooldown settings from this
			// helper.
			var def = ElementalistMod.Modules.Skills.CreateSkillDef(new ElementalistMod.Modules.SkillDefInfo(name, $"{prefix}{tokenName}_NAME", $"{prefix}{tokenName}_DESCRIPTION", icon, new SerializableEntityStateType(state), "Weapon", false));
			def.keywordTokens = keywords;
			return def;
		}

		/// <summary>
		/// One charge that recharges after cooldown seconds. Agile skills leave sprinting on
		/// because cancelSprintingOnActivation is the inverse of agile.
		/// </summary>
		private static SkillDef CreateCooldownSkillDef(string name, string tokenName, System.Type state, Sprite icon, string stateMachine, float cooldown, bool agile, InterruptPriority priority, string[] keywords)
		{
			return ElementalistMod.Modules.Skills.CreateSkillDef(new ElementalistMod.Modules.SkillDefInfo
			{
				skillName = name,
				skillNameToken = $"{prefix}{tokenName}_NAME",
				skillDescriptionToken = $"{prefix}{tokenName}_DESCRIPTION",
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
				cancelSprintingOnActivation = !agile,
				forceSprintDuringState = false
			});
		}

		private static void CreateSkillDefs(AssetBundle assetBundle)
		{
			// These generic slot icons are passed to ElementalistIcons.FireSkill together with
			// each skill's name.
			var primaryIcon = assetBundle.LoadAsset<Sprite>("texPrimaryIcon");
			var secondaryIcon = assetBundle.LoadAsset<Sprite>("texSecondaryIcon");
			var utilityIcon = assetBundle.LoadAsset<Sprite>("texUtilityIcon");
			var burnKeyword = "CALLAVO_ELEMENTALIST_KEYWORD_BURN";

			// three primaries
			primaries = new[]
			{
				CreatePrimarySkillDef("ElementalistBlisteringBolts", "BLISTERING_BOLTS", typeof(BlisteringBolts), ElementalistIcons.FireSkill("BlisteringBolts", primaryIcon), new string[] { }),
				CreatePrimarySkillDef("ElementalistFlaringBolt", "FLARING_BOLT", typeof(FlaringBoltCharge), ElementalistIcons.FireSkill("FlaringBolt", primaryIcon), new string[] { }),
				CreatePrimarySkillDef("ElementalistVolatileBolt", "VOLATILE_BOLT", typeof(VolatileBolt), ElementalistIcons.FireSkill("VolatileBolt", primaryIcon), new string[] { })
			};

			// three secondaries
			secondaries = new[]
			{
				CreateCooldownSkillDef("ElementalistSizzlingVolley", "SIZZLING_VOLLEY", typeof(SizzlingVolley), ElementalistIcons.FireSkill("SizzlingVolley", secondaryIcon), "Weapon", sizzlingVolleyCooldown, false, InterruptPriority.Skill, new string[] { }),
				CreateCooldownSkillDef("ElementalistBlazingBola", "BLAZING_BOLA", typeof(BlazingBola), ElementalistIcons.FireSkill("BlazingBola", secondaryIcon), "Weapon", blazingBolaCooldown, false, InterruptPriority.Skill, new string[] { "KEYWORD_STUNNING" }),
				CreateCooldownSkillDef("ElementalistPyrobolt", "PYROBOLT", typeof(Pyrobolt), ElementalistIcons.FireSkill("Pyrobolt", secondaryIcon), "Weapon", pyroboltCooldown, false, InterruptPriority.Skill, new[] { burnKeyword })
			};

			// three utilities, all agile
			var agile = new[] { "KEYWORD_AGILE" };
			// Explosive Blast runs on the Body machine at PrioritySkill. The other two run on
			// Weapon2, so neither occupies the Weapon machine that the primaries and secondaries
			// use.
			utilities = new[]
			{
				CreateCooldownSkillDef("ElementalistExplosiveBlast", "EXPLOSIVE_BLAST", typeof(ExplosiveBlast), ElementalistIcons.FireSkill("ExplosiveBlast", utilityIcon), "Body", explosiveBlastCooldown, true, InterruptPriority.PrioritySkill, agile),
				CreateCooldownSkillDef("ElementalistSmokeBomb", "SMOKE_BOMB", typeof(SmokeBomb), ElementalistIcons.FireSkill("SmokeBomb", utilityIcon), "Weapon2", smokeBombCooldown, true, InterruptPriority.Skill, agile),
				CreateCooldownSkillDef("ElementalistOverheatedSystems", "OVERHEATED_SYSTEMS", typeof(OverheatedSystems), ElementalistIcons.FireSkill("OverheatedSystems", utilityIcon), "Weapon2", overheatedCooldown, true, InterruptPriority.Skill, agile)
			};
		}

		#endregion
	}
}
