using R2API;
using RoR2;
using RoR2.Projectile;
using ElementalistMod.Survivors.Elementalist.Components;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ElementalistMod.Survivors.Elementalist
{
    public static class ElementalistProjectiles
    {
        // Vanilla stand-ins, cloned and modified per projectile
        public const string syringeName = "SyringeProjectile";
        public const string fireboltName = "MageFireboltBasic";

        /// <summary>
        /// Falls back to MageFireboltBasic when prefabName isn't found. The clone gets newName.
        /// </summary>
        public static GameObject Clone(string prefabName, string newName)
        {
            GameObject original = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/" + prefabName);
            if (!original)
            {
                Log.Error("Missing vanilla projectile " + prefabName + ", using MageFireboltBasic instead");
                original = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/MageFireboltBasic");
            }
            return PrefabAPI.InstantiateClone(original, newName);
        }

        // Replaces the damage type the cloned projectile came with.
        public static void SetDamageType(GameObject projectile, DamageTypeCombo damageType)
        {
            // The projectile must already have a ProjectileDamage.
            projectile.GetComponent<ProjectileDamage>().damageType = damageType;
        }

        // Adds a modded damage type to the projectile's damage type.
        public static void AddModdedDamageType(GameObject projectile, DamageAPI.ModdedDamageType moddedDamageType)
        {
            // Passed by ref because damageType is a struct and has to be changed in place.
            DamageAPI.AddModdedDamageType(ref projectile.GetComponent<ProjectileDamage>().damageType, moddedDamageType);
        }

        // A single cubic hit box, centred on the projectile
        public static void MakePiercing(GameObject projectile, float hitBoxSize)
        {
            // For example, hitBoxSize 2 gives a 2×2×2 box, before the forward growth is added.
            MakePiercing(projectile, Vector3.one * hitBoxSize, Vector3.zero);
        }

        public static void MakePiercing(GameObject projectile, Vector3 hitBoxSize, Vector3 center)
        {
            MakePiercing(projectile, new[] { new Bounds(center, hitBoxSize) });
        }

        // Turns a projectile into one that damages through overlap hit boxes
        // and is destroyed by the world. The boxes are in the projectile's
        // local space, so they're scaled by its root scale; with trueMetres
        // that scale is divided back out and the boxes are in world metres.
        public static void MakePiercing(GameObject projectile, Bounds[] boxes, bool trueMetres = false)
        {
            Vector3 scale = projectile.transform.localScale;
            // Abs and the 1e-4 floor keep a zero or negative scale from dividing by zero or
            // flipping the box. A root scale of 2 halves the local size, so the box keeps its size
            // in metres.
            Vector3 fix = trueMetres
                ? new Vector3(1f / Mathf.Max(Mathf.Abs(scale.x), 1e-4f),
                      1f / Mathf.Max(Mathf.Abs(scale.y), 1e-4f),
                      1f / Mathf.Max(Mathf.Abs(scale.z), 1e-4f))
                : Vector3.one;
            Log.Info($"{projectile.name}: root scale {scale}, hitboxes {(trueMetres ? "in true metres" : "scaled by it")}");

            ProjectileSingleTargetImpact singleTarget = projectile.GetComponent<ProjectileSingleTargetImpact>();
            GameObject impactEffect = singleTarget ? singleTarget.impactEffect : null;
            if (singleTarget)
            {
                // Removed at once so it stops handling hits. Its impactEffect is read first and
                // reused below.
                Object.DestroyImmediate(singleTarget);
            }

            // Its colliders only meet the world; characters are hit through
            // the hit boxes
            foreach (Transform t in projectile.GetComponentsInChildren<Transform>(true))
            {
                // The layer is set on every child, inactive ones included.
                t.gameObject.layer = LayerIndex.projectileWorldOnly.intVal;
            }

            // The boxes are lengthened forward by one tick's travel to cover
            // the ground between hit scans
            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            // One tick is 1/30 s, so a speed of 90 adds 3 units along z. growth is added before
            // fix, so with trueMetres it's in metres too.
            float growth = (simple ? simple.desiredForwardSpeed : 0f) * (1f / 30f);
            HitBox[] hitBoxes = new HitBox[boxes.Length];
            for (int i = 0; i < boxes.Length; i++)
            {
                GameObject hb = new GameObject(boxes.Length > 1 ? "PierceHitBox" + i : "PierceHitBox");
                hb.transform.SetParent(projectile.transform, false);
                hb.transform.localPosition = Vector3.Scale(boxes[i].center, fix);
                hb.transform.localScale = Vector3.Scale(boxes[i].size + new Vector3(0f, 0f, growth), fix);
                hitBoxes[i] = hb.AddComponent<HitBox>();
            }
            HitBoxGroup group = projectile.AddComponent<HitBoxGroup>();
            group.groupName = "PierceHitBox";
            group.hitBoxes = hitBoxes;

            ProjectileOverlapAttack attack = projectile.AddComponent<ProjectileOverlapAttack>();
            attack.damageCoefficient = 1f;
            attack.overlapProcCoefficient = 1f;
            attack.impactEffect = impactEffect;
            // Never reset: each target is hit once
            attack.resetInterval = -1f;

            // Takes over the world impact, reusing the single-target effect.
            projectile.AddComponent<ProjectileDestroyOnWorld>().impactEffect = impactEffect;
        }

        // Duplicates the projectile's ghost at the given scale and sets it as
        // ProjectileController.ghostPrefab. A copy rather than the original in
        // place: the ghost prefab is a shared asset, resizing it would resize
        // every vanilla projectile using it too.
        public static void ScaleGhost(GameObject projectile, float scale, string newGhostName)
        {
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            // Uses the addressable key when one is set, otherwise the direct reference.
            // WaitForCompletion blocks until the asset loads.
            GameObject original = controller.ghostPrefabAddress != null && controller.ghostPrefabAddress.RuntimeKeyIsValid()
                ? Addressables.LoadAssetAsync<GameObject>(controller.ghostPrefabAddress).WaitForCompletion()
                : controller.ghostPrefab;
            if (original)
            {
                GameObject ghost = PrefabAPI.InstantiateClone(original, newGhostName, false);
                // Multiplies the ghost's existing scale rather than replacing it.
                ghost.transform.localScale *= scale;
                controller.ghostPrefab = ghost;
                // Cleared so the controller uses the scaled copy instead of loading the address.
                controller.ghostPrefabAddress = null;
            }
        }
    }

    public static class ElementalistStates
    {
        // Registers the survivor's entity states with the content
        public static void Init()
        {
            ElementalistMod.Modules.Content.AddEntityState(typeof(SkillStates.ThrowBomb));
        }
    }
}
