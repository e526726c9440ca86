// Stand-in for the game's own assets (RoR2.LegacyResourcesAPI, the addressable keys, and the vanilla content the
// mod loads or clones by name): plain placeholders holding just the components and values the mod reads from
// them; not the game's assets.
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public static class LegacyResourcesAPI
    {
        // The named asset when it is a T, else null.
        public static T Load<T>(string path) where T : Object
        {
            VanillaAssets.Build();
            return VanillaAssets.assets.TryGetValue(path, out Object asset) ? asset as T : null;
        }
    }

    internal static class VanillaAssets
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        private static readonly ContentPack pack = new ContentPack { identifier = "RoR2.BaseContent" };
        private static bool built;

        internal static int survivorCount => pack.survivorDefs.Count;

        internal static void Build()
        {
            if (built)
            {
                return;
            }
            built = true;
            foreach (BuffDef buff in RoR2Content.Buffs.all)
            {
                AddBuff(buff);
            }
            // These are bare BuffDefs with only a name and a blank white icon, while the game's
            // buffs carry their own icons, colors and flags.
            foreach (string name in new[] { "OnFire", "ArmorBoost", "FullCrit", "AttackSpeedOnCrit", "Energized" })
            {
                BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
                buff.name = name;
                AddBuff(buff);
            }
            Shader cloudRemap = Shader.Find("Hopoo Games/FX/Cloud Remap");
            Addressables.Register("RoR2/Base/Shaders/HGStandard.shader", Shader.Find("Hopoo Games/Deferred/Standard"));
            Addressables.Register("RoR2/Base/Common/VFX/matFireStatic.mat", FireMaterial("matFireStatic", cloudRemap));
            Addressables.Register("RoR2/Base/Common/VFX/matGenericFire.mat", FireMaterial("matGenericFire", cloudRemap));
            CharacterModel.weakMaterial = Overlay("matWeakOverlay", cloudRemap, new Color(1f, 1f, 1f, 0.5f));
            CharacterModel.yesChefHeatMaterial = Overlay("matYesChefHeatOverlay", cloudRemap, new Color(1f, 0.45f, 0.1f, 0.6f));

            GameObject omniExplosion = Effect("OmniExplosionVFX", "OmniExplosionVFX", cloudRemap);
            assets["Prefabs/Effects/OmniEffect/OmniExplosionVFX"] = omniExplosion;
            Addressables.Register("RoR2/Base/Characters/Loader/Skills/LoaderGroundSlam.prefab", Effect("LoaderGroundSlam", "matLoaderDust", cloudRemap));
            Addressables.Register("RoR2/Base/Characters/LemurianBruiser/Skills/OmniExplosionVFXLemurianBruiserFireballImpact.prefab",
                Effect("OmniExplosionVFXLemurianBruiserFireballImpact", "matFireImpact", cloudRemap));
            FirePistol2MuzzleFlash = Effect("MuzzleflashFirePistol", "matMuzzleflash", cloudRemap);
            SmokeBomb = Effect("Bandit2SmokeBomb", "matOpaqueDustLarge", cloudRemap);
            // The smoke's dust is drawn from a sheet of 2x2 tiles.
            ParticleSystem.TextureSheetAnimationModule smokeSheet = SmokeBomb.GetComponentInChildren<ParticleSystem>().textureSheetAnimation;
            smokeSheet.enabled = true;
            smokeSheet.numTilesX = smokeSheet.numTilesY = 2;

            assets["Prefabs/NetworkedObjects/SurvivorPod"] = GameObject.CreatePrefab("SurvivorPod");
            assets["Prefabs/Crosshair/StandardCrosshair"] = GameObject.CreatePrefab("StandardCrosshair");
            GameObject fireTrail = GameObject.CreatePrefab("FireTrail");
            fireTrail.AddComponent<DamageTrail>();
            assets["Prefabs/FireTrail"] = fireTrail;

            Projectile("SyringeProjectile", 80f, Effect("ImpactSyringe", "matSyringeImpact", cloudRemap), false);
            Projectile("MageFireboltBasic", 80f, Effect("MageFireboltImpact", "matFireImpact", cloudRemap), false);
            Projectile("CommandoGrenadeProjectile", 40f, Effect("OmniExplosionVFXCommandoGrenade", "matOmniExplosion", cloudRemap), true);
            GameObject stake = Projectile("LightningStake", 60f, Effect("LightningStakeImpact", "matLightningImpact", cloudRemap), true);
            assets["Prefabs/ProjectileGhosts/LightningStakeGhost"] = stake.GetComponent<ProjectileController>().ghostPrefab;

            GameObject commando = Body("CommandoBody", 110f, 12f, 0f, 7f, 1, 100f);
            Survivor(commando, "Commando");
            Master("CommandoMonsterMaster", commando, AISkillDriver.MovementType.ChaseMoveTarget, SkillSlot.Primary);
            GameObject golem = Body("GolemBody", 480f, 20f, 20f, 5f, 1, 1000f);
            Master("GolemMaster", golem, AISkillDriver.MovementType.Stop, SkillSlot.None);
        }

        internal static GameObject FirePistol2MuzzleFlash;
        internal static GameObject SmokeBomb;

        internal static ContentPack BuildPack()
        {
            Build();
            return pack;
        }

        // What the game's content load gives its static asset fields.
        internal static void ApplyStaticFields()
        {
            EntityStates.Commando.CommandoWeapon.FirePistol2.muzzleEffectPrefab = FirePistol2MuzzleFlash;
            EntityStates.Bandit2.StealthMode.smokeBombEffectPrefab = SmokeBomb;
            EntityStates.Toolbot.ToolbotDash.massThresholdForKnockback = 250f;
        }

        // A vanilla buff by its name under BuffDefs, with an icon.
        private static void AddBuff(BuffDef buff)
        {
            if (!buff.iconSprite)
            {
                buff.iconSprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
                buff.iconSprite.name = "tex" + buff.name + "Icon";
            }
            assets["BuffDefs/" + buff.name] = buff;
            pack.buffDefs.Add(new[] { buff });
        }

        private static Material FireMaterial(string name, Shader shader)
        {
            Material material = new Material(shader) { name = name };
            material.SetColor("_TintColor", new Color(1f, 0.5f, 0.1f, 1f));
            material.SetTexture("_RemapTex", new Texture2D(4, 1) { name = "texRampFire" });
            return material;
        }

        private static Material Overlay(string name, Shader shader, Color tint)
        {
            Material material = new Material(shader) { name = name };
            material.SetColor("_TintColor", tint);
            return material;
        }

        // An effect: EffectComponent, a particle system with a billboard material, a timed end.
        private static GameObject Effect(string name, string materialName, Shader shader)
        {
            GameObject effect = GameObject.CreatePrefab(name);
            effect.AddComponent<EffectComponent>();
            effect.AddComponent<VFXAttributes>();
            effect.AddComponent<DestroyOnTimer>().duration = 2f;
            GameObject particles = new GameObject("Particles");
            particles.transform.SetParent(effect.transform, false);
            ParticleSystem system = particles.AddComponent<ParticleSystem>();
            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = system.colorOverLifetime;
            colorOverLifetime.enabled = true;
            ParticleSystemRenderer renderer = particles.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.sharedMaterial = Overlay(materialName, shader, Color.white);
            pack.effectDefs.Add(new[] { new EffectDef(effect) });
            return effect;
        }

        // A projectile flying at speed, its ghost a small glowing mesh with sparks; it hurts one target on impact,
        // or, when explodes is set, falls and explodes.
        private static GameObject Projectile(string name, float speed, GameObject impactEffect, bool explodes)
        {
            GameObject ghost = GameObject.CreatePrefab(name + "Ghost");
            ghost.AddComponent<ProjectileGhostController>();
            GameObject mesh = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Object.DestroyImmediate(mesh.GetComponent<Collider>());
            mesh.transform.SetParent(ghost.transform, false);
            mesh.transform.localScale = Vector3.one * 0.3f;
            GameObject glow = new GameObject("Light");
            glow.transform.SetParent(ghost.transform, false);
            glow.AddComponent<Light>();
            GameObject sparks = new GameObject("Sparks");
            sparks.transform.SetParent(ghost.transform, false);
            ParticleSystem system = sparks.AddComponent<ParticleSystem>();
            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = system.colorOverLifetime;
            colorOverLifetime.enabled = true;
            sparks.GetComponent<ParticleSystemRenderer>().sharedMaterial = Overlay("mat" + name + "Sparks", Shader.Find("Hopoo Games/FX/Cloud Remap"), Color.white);

            GameObject projectile = GameObject.CreatePrefab(name);
            projectile.AddComponent<TeamFilter>();
            ProjectileController controller = projectile.AddComponent<ProjectileController>();
            controller.ghostPrefab = ghost;
            controller.procCoefficient = 1f;
            projectile.AddComponent<ProjectileDamage>();
            ProjectileSimple simple = projectile.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = speed;
            simple.lifetime = 5f;
            projectile.AddComponent<SphereCollider>().radius = 0.3f;
            if (explodes)
            {
                // Thrown: it falls.
                projectile.AddComponent<Rigidbody>().useGravity = true;
                ProjectileImpactExplosion explosion = projectile.AddComponent<ProjectileImpactExplosion>();
                explosion.impactEffect = impactEffect;
                explosion.blastRadius = 8f;
                explosion.blastDamageCoefficient = 1f;
                explosion.destroyOnEnemy = true;
                explosion.destroyOnWorld = true;
                explosion.lifetime = 5f;
            }
            else
            {
                ProjectileSingleTargetImpact impact = projectile.AddComponent<ProjectileSingleTargetImpact>();
                impact.impactEffect = impactEffect;
                impact.destroyOnWorld = true;
                impact.destroyWhenNotAlive = true;
            }
            assets["Prefabs/Projectiles/" + name] = projectile;
            pack.projectilePrefabs.Add(new[] { projectile });
            return projectile;
        }

        // A plain body: stats, health, team, motor, direction, input, four one-variant skills, the "Body" and
        // "Weapon" machines, a model under "ModelBase" with a CharacterModel and a HurtBoxGroup.
        private static GameObject Body(string name, float maxHealth, float damage, float armor, float moveSpeed, int jumpCount, float mass)
        {
            GameObject prefab = GameObject.CreatePrefab(name);
            GameObject modelBase = Child(prefab, "ModelBase", Vector3.zero);
            GameObject model = Child(modelBase, "mdl" + name, Vector3.zero);
            GameObject aimOrigin = Child(prefab, "AimOrigin", new Vector3(0f, 1.5f, 0f));

            CharacterBody body = prefab.AddComponent<CharacterBody>();
            // For CommandoBody this gives COMMANDOBODY_NAME, unlike the game's COMMANDO_BODY_NAME,
            // so a lookup by the game's token does not match this body.
            body.baseNameToken = name.ToUpperInvariant() + "_NAME";
            body.baseMaxHealth = maxHealth;
            body.levelMaxHealth = maxHealth * 0.3f;
            body.baseRegen = 1f;
            body.baseDamage = damage;
            body.levelDamage = damage * 0.2f;
            body.baseArmor = armor;
            body.baseCrit = 1f;
            body.baseMoveSpeed = moveSpeed;
            body.baseAttackSpeed = 1f;
            body.baseJumpPower = 15f;
            body.baseAcceleration = 80f;
            body.baseJumpCount = jumpCount;
            body.sprintingSpeedMultiplier = 1.45f;
            body.aimOriginTransform = aimOrigin.transform;
            body.preferredPodPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod");
            prefab.AddComponent<HealthComponent>();
            prefab.AddComponent<TeamComponent>();
            prefab.AddComponent<CharacterMotor>().mass = mass;
            prefab.AddComponent<KinematicCharacterMotor>();
            prefab.AddComponent<CharacterDirection>().targetTransform = modelBase.transform;
            prefab.AddComponent<InputBankTest>();

            EntityStateMachine bodyMachine = Machine(prefab, "Body", typeof(SpawnTeleporterState), typeof(GenericCharacterMain));
            EntityStateMachine weaponMachine = Machine(prefab, "Weapon", typeof(Idle), typeof(Idle));
            prefab.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weaponMachine };
            CharacterDeathBehavior death = prefab.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.idleStateMachine = new[] { weaponMachine };
            SetStateOnHurt hurt = prefab.AddComponent<SetStateOnHurt>();
            hurt.targetStateMachine = bodyMachine;
            hurt.idleStateMachine = new[] { weaponMachine };

            SkillLocator locator = prefab.AddComponent<SkillLocator>();
            locator.primary = Skill(prefab, name + "Primary", SkillSlot.Primary, 0f);
            locator.secondary = Skill(prefab, name + "Secondary", SkillSlot.Secondary, 4f);
            locator.utility = Skill(prefab, name + "Utility", SkillSlot.Utility, 6f);
            locator.special = Skill(prefab, name + "Special", SkillSlot.Special, 10f);

            ModelLocator modelLocator = prefab.AddComponent<ModelLocator>();
            modelLocator.modelTransform = model.transform;
            modelLocator.modelBaseTransform = modelBase.transform;
            model.AddComponent<Animator>();
            model.AddComponent<ChildLocator>();
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = body;
            // The body gives the group its core hurtboxes when it wakes.
            model.AddComponent<HurtBoxGroup>();

            assets["Prefabs/CharacterBodies/" + name] = prefab;
            pack.bodyPrefabs.Add(new[] { prefab });
            return prefab;
        }

        private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        private static EntityStateMachine Machine(GameObject prefab, string name, System.Type initial, System.Type main)
        {
            EntityStateMachine machine = prefab.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.initialStateType = new SerializableEntityStateType(initial);
            machine.mainStateType = new SerializableEntityStateType(main);
            return machine;
        }

        // A skill slot whose one variant starts the idle state on "Weapon".
        private static GenericSkill Skill(GameObject prefab, string name, SkillSlot slot, float cooldown)
        {
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = def.skillName = name;
            // For CommandoBodyPrimary this gives COMMANDOBODYPRIMARY_NAME, not the game's token
            // for that skill.
            def.skillNameToken = name.ToUpperInvariant() + "_NAME";
            def.skillDescriptionToken = name.ToUpperInvariant() + "_DESCRIPTION";
            // Every skill here starts the Weapon machine's Idle state, so using one fires nothing,
            // whereas the game's skills start their own attack states.
            def.activationState = new SerializableEntityStateType(typeof(Idle));
            def.activationStateMachineName = "Weapon";
            def.baseRechargeInterval = cooldown;
            def.interruptPriority = slot == SkillSlot.Primary ? InterruptPriority.Any : InterruptPriority.Skill;
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = name + "Family";
            family.variants = new[] { new SkillFamily.Variant { skillDef = def } };
            GenericSkill skill = prefab.AddComponent<GenericSkill>();
            skill.skillName = name;
            skill._skillFamily = family;
            pack.skillDefs.Add(new[] { def });
            pack.skillFamilies.Add(new[] { family });
            return skill;
        }

        private static void Survivor(GameObject bodyPrefab, string name)
        {
            SurvivorDef survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.name = survivor.cachedName = name;
            survivor.bodyPrefab = bodyPrefab;
            // The body itself stands in as the display prefab, while the game's survivors have a
            // separate display prefab for character select.
            survivor.displayPrefab = bodyPrefab;
            survivor.displayNameToken = name.ToUpperInvariant() + "_BODY_NAME";
            pack.survivorDefs.Add(new[] { survivor });
        }

        // A master of the Monster team for the body, with an AI whose one driver moves as given and, with a
        // skill slot, holds that skill at its enemy.
        private static void Master(string name, GameObject bodyPrefab, AISkillDriver.MovementType movement, SkillSlot slot)
        {
            GameObject prefab = GameObject.CreatePrefab(name);
            CharacterMaster master = prefab.AddComponent<CharacterMaster>();
            master.bodyPrefab = bodyPrefab;
            master.teamIndex = TeamIndex.Monster;
            prefab.AddComponent<BaseAI>();
            // The master gets only this one driver, while the game's masters carry several
            // drivers.
            AISkillDriver driver = prefab.AddComponent<AISkillDriver>();
            driver.customName = slot == SkillSlot.None ? "StandAndLook" : "ChaseAndShoot";
            driver.skillSlot = slot;
            driver.movementType = movement;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.aimType = AISkillDriver.AimType.AtCurrentEnemy;
            assets["Prefabs/CharacterMasters/" + name] = prefab;
            pack.masterPrefabs.Add(new[] { prefab });
        }
    }
}
