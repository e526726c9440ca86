using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Modules.Characters
{
    /// <summary>
    /// A character built on a copy of the game's Commando body, wearing the model from the mod's
    /// bundle. The subclass adds its state machines, skills, skins and master itself, after its
    /// own model steps, so InitializeCharacter here builds and registers only the body.
    /// </summary>
    public abstract class CharacterBase<T> where T : CharacterBase<T>
    {
        /// <summary>
        /// Null until Initialize runs.
        /// </summary>
        public static T instance;

        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string modelPrefabName { get; }
        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }

        /// <summary>
        /// bodyInfo as InitializeCharacter read it, for subclasses that need it too: each read of
        /// bodyInfo may build it anew and load its assets again.
        /// </summary>
        protected BodyInfo initializedBodyInfo;

        /// <summary>
        /// The bundle is loaded first: bodyInfo and customRendererInfos read it.
        /// </summary>
        public virtual void Initialize()
        {
            instance = this as T;
            assetBundle = Asset.LoadAssetBundle(assetBundleName);
            InitializeCharacter();
        }

        public virtual void InitializeCharacter()
        {
            // bodyInfo may build a new object and reload its assets on every read, so it is read
            // once.
            BodyInfo info = initializedBodyInfo = bodyInfo;
            bodyPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), bodyName);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            SetStats(prefabCharacterBody, info);

            characterModelObject = ReplaceModel(bodyPrefab.GetComponent<ModelLocator>(), assetBundle.LoadAsset<GameObject>(modelPrefabName));
            prefabCharacterModel = AddCharacterModel(characterModelObject);
            prefabCharacterModel.body = prefabCharacterBody;

            Content.AddBodyPrefab(bodyPrefab);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();

        private static void SetStats(CharacterBody body, BodyInfo info)
        {
            body.baseNameToken = info.bodyNameToken;
            body.subtitleNameToken = info.subtitleNameToken;
            body.portraitIcon = info.characterPortrait;
            body.bodyColor = info.bodyColor;
            body.preferredPodPrefab = info.podPrefab;
            body.defaultCrosshairPrefab = info.crosshair;

            body.baseMaxHealth = info.maxHealth;
            body.levelMaxHealth = info.maxHealth * 0.3f;
            body.baseRegen = info.healthRegen;
            body.levelRegen = info.healthRegen * 0.2f;
            body.baseArmor = info.armor;
            body.levelArmor = 0f;
            body.baseDamage = info.damage;
            body.levelDamage = info.damage * 0.2f;
            body.baseCrit = info.crit;
            body.levelCrit = 0f;
            body.baseMoveSpeed = info.moveSpeed;
            body.levelMoveSpeed = 0f;
            body.baseJumpCount = info.jumpCount;

            body.baseAttackSpeed = info.attackSpeed;
            body.baseJumpPower = info.jumpPower;
            body.baseAcceleration = info.acceleration;
            body.sprintingSpeedMultiplier = info.sprintSpeedMultiplier;
        }

        /// <summary>
        /// Puts a copy of the bundle's model under the body's model base in place of Commando's.
        /// The old model's hurtboxes move over, so the body can still be hit.
        /// </summary>
        private GameObject ReplaceModel(ModelLocator modelLocator, GameObject modelAsset)
        {
            GameObject model = PrefabAPI.InstantiateClone(modelAsset, modelPrefabName, false);
            model.transform.SetParent(modelLocator.modelBaseTransform, false);

            Transform oldModel = modelLocator.modelTransform;
            HurtBoxGroup oldHurtBoxes = oldModel.GetComponent<HurtBoxGroup>();
            HurtBoxGroup hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
            hurtBoxGroup.hurtBoxes = oldHurtBoxes.hurtBoxes;
            hurtBoxGroup.mainHurtBox = oldHurtBoxes.mainHurtBox;
            foreach (HurtBox hurtBox in hurtBoxGroup.hurtBoxes)
            {
                hurtBox.transform.SetParent(model.transform, true);
                hurtBox.hurtBoxGroup = hurtBoxGroup;
            }

            Object.DestroyImmediate(oldModel.gameObject);
            modelLocator.modelTransform = model.transform;
            return model;
        }

        /// <summary>
        /// A CharacterModel drawing the renderers customRendererInfos names, found through the
        /// model's ChildLocator. A given material replaces the renderer's own.
        /// </summary>
        protected CharacterModel AddCharacterModel(GameObject model)
        {
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            ChildLocator childLocator = model.GetComponentInChildren<ChildLocator>();

            CustomRendererInfo[] infos = customRendererInfos;
            List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();
            foreach (CustomRendererInfo info in infos)
            {
                Transform child = childLocator.FindChild(info.childName);
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer)
                {
                    Log.Error($"No {info.childName} renderer in {model.name}; it is left out of its renderers");
                    continue;
                }
                if (info.material) renderer.sharedMaterial = info.material;
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = renderer.sharedMaterial,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false,
                    hideOnDeath = false
                });
            }
            characterModel.baseRendererInfos = rendererInfos.ToArray();
            characterModel.mainSkinnedMeshRenderer = model.GetComponentInChildren<SkinnedMeshRenderer>();
            return characterModel;
        }
    }
}
