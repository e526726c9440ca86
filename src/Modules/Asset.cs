using System.IO;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ElementalistMod.Modules
{
    public static class Asset
    {
        /// <summary>
        /// The mod's bundle ships beside the plug-in's DLL.
        /// </summary>
        public static AssetBundle LoadAssetBundle(string bundleName)
        {
            string path = Path.Combine(Path.GetDirectoryName(ElementalistPlugin.instance.Info.Location), bundleName);
            AssetBundle assetBundle = AssetBundle.LoadFromFile(path);
            if (!assetBundle) Log.Error("Couldn't load the asset bundle " + path);
            return assetBundle;
        }

        /// <summary>
        /// One of the game's crosshairs, e.g. "Standard".
        /// </summary>
        public static GameObject LoadCrosshair(string crosshairName)
        {
            return LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
        }

        public static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, bool parentToTransform)
        {
            return LoadEffect(assetBundle, resourceName, "", parentToTransform);
        }

        /// <summary>
        /// A bundle effect made spawnable and registered, or null when the bundle lacks it. With
        /// parentToTransform it follows the muzzle it is played at.
        /// </summary>
        public static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, string soundName, bool parentToTransform)
        {
            GameObject effect = assetBundle.LoadAsset<GameObject>(resourceName);
            if (!effect)
            {
                Log.Error("No effect " + resourceName + " in the asset bundle");
                return null;
            }

            effect.AddComponent<DestroyOnTimer>().duration = 12f;
            effect.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;
            EffectComponent effectComponent = effect.AddComponent<EffectComponent>();
            effectComponent.applyScale = false;
            effectComponent.parentToReferencedTransform = parentToTransform;
            effectComponent.positionAtReferencedTransform = true;
            effectComponent.soundName = soundName;

            Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        /// <summary>
        /// A copy of one of the game's projectiles, keeping all its components.
        /// </summary>
        public static GameObject CloneProjectilePrefab(string prefabName, string newPrefabName)
        {
            return PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/" + prefabName), newPrefabName);
        }

        public static GameObject CreateProjectileGhostPrefab(AssetBundle assetBundle, string ghostName)
        {
            GameObject ghost = assetBundle.LoadAsset<GameObject>(ghostName);
            ghost.AddComponent<ProjectileGhostController>();
            return ghost;
        }
    }
}
