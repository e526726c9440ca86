/*
 * Builds, once, an orange copy of the game's lightning stake ghost and shows it at the crossbow
 * muzzle while Flaring Bolt charges. CreatePrefab loads the projectile's ghost (falling back to
 * the ghost path), removes audio and most scripts, recolors particles, materials and lights, and
 * measures the mesh size into unitScale. It then wraps the look under a holder that carries this
 * component. Spawn parents a zero-scale instance to the muzzle, the caller sets charge, and
 * LateUpdate scales the orb from it. CreatePrefab must run first; until it succeeds, Spawn returns
 * null.
 */
using RoR2;
using RoR2.Projectile;
using System.Linq;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    /// <summary>
    /// Flaring Bolt's charge orb: the game's lightning bomb ghost recolored orange, held at the crossbow muzzle and grown with the charge.
    /// Built once from the game's lightning bomb, which is there in every copy of the game.
    /// </summary>
    public class FlaringBoltChargeOrb : MonoBehaviour
    {
        public const string ghostName = "Prefabs/ProjectileGhosts/LightningStakeGhost";

        public const string projectileName = "Prefabs/Projectiles/LightningStake";

        private static readonly Color hot = new Color(1f, 0.85f, 0.35f);
        private static readonly Color orange = new Color(1f, 0.45f, 0.08f);
        /// <summary>
        /// Shared by all orbs: one over the look's measured width, so at this scale the look is one
        /// unit across.
        /// </summary>
        private static float unitScale = 1f;
        /// <summary>
        /// Null until CreatePrefab succeeds.
        /// </summary>
        private static GameObject prefab;

        /// <summary>
        /// Set from outside; LateUpdate clamps it to 0–1 and scales the orb linearly with it.
        /// </summary>
        public float charge;

        public static void CreatePrefab()
        {
            // the lightning bomb's own ghost is this effect; cloned and made orange below
            GameObject projectile = LoadLegacy(projectileName);
            // The projectile's own ghostPrefab is preferred; the fixed ghost path is used only
            // when the projectile or its controller won't load.
            ProjectileController controller = projectile ? projectile.GetComponent<ProjectileController>() : null;
            GameObject model = controller ? controller.ghostPrefab : null;
            if (!model) model = LoadLegacy(ghostName);
            if (!model)
            {
                Log.Error($"Flaring Bolt's charge orb: couldn't load the Overloading bomb; no orb");
                return;
            }
            GameObject source = R2API.PrefabAPI.InstantiateClone(model, "ElementalistFlaringBoltChargeOrbLook", false);
            // only the components that spin, scroll, flicker or drive the shaders stay; everything else goes
            for (int pass = 0; pass < 3; pass++)
            {
                // Includes inactive children. Unity won't remove a component that another one
                // requires, so later passes catch those freed by earlier ones.
                foreach (MonoBehaviour behaviour in source.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    string type = behaviour.GetType().Name;
                    if (type.Contains("Rotate") || type.Contains("Shader") || type.Contains("Scroll") || type.Contains("Flicker")) continue;
                    Object.DestroyImmediate(behaviour);
                }
            }
            foreach (AudioSource audio in source.GetComponentsInChildren<AudioSource>(true)) Object.DestroyImmediate(audio);

            Material fire = ElementalistModel.FireMaterial;
            // The fire material's remap texture, if it has one, goes onto each copied material
            // below that has that property.
            Texture remap = fire && fire.HasProperty("_RemapTex") ? fire.GetTexture("_RemapTex") : null;
            int systems = 0, materials = 0, lights = 0;
            foreach (ParticleSystem particles in source.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = particles.main;
                // Each particle starts at a random colour between hot and orange.
                main.startColor = new ParticleSystem.MinMaxGradient(hot, orange);
                // particles scale with the hierarchy, so the orb grows as a whole
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                ParticleSystem.ColorOverLifetimeModule over = particles.colorOverLifetime;
                if (over.enabled)
                {
                    Gradient gradient = new Gradient();
                    // Alpha keys are kept when the colour over lifetime is a single gradient, so
                    // its fades stay; otherwise alpha is 1 throughout.
                    GradientAlphaKey[] alphas = over.color.mode == ParticleSystemGradientMode.Gradient && over.color.gradient != null
                    ? over.color.gradient.alphaKeys
                    : new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
                    gradient.SetKeys(new[] { new GradientColorKey(hot, 0f), new GradientColorKey(orange, 1f) }, alphas);
                    over.color = new ParticleSystem.MinMaxGradient(gradient);
                }
                systems++;
            }
            // Shared assets, so each material is copied before it's changed and reassigned, which leaves the lightning
            // projectile untouched in play
            foreach (Renderer renderer in source.GetComponentsInChildren<Renderer>(true))
            {
                Material[] shared = renderer.sharedMaterials;
                for (int i = 0; i < shared.Length; i++)
                {
                    if (!shared[i]) continue;
                    Material copy = new Material(shared[i]);
                    foreach (string property in new[] { "_TintColor", "_Color", "_EmColor" })
                    {
                        // Only the RGB becomes orange; each property keeps its own alpha.
                        if (copy.HasProperty(property)) copy.SetColor(property, new Color(orange.r, orange.g, orange.b, copy.GetColor(property).a));
                    }
                    if (remap && copy.HasProperty("_RemapTex")) copy.SetTexture("_RemapTex", remap);
                    shared[i] = copy;
                    materials++;
                }
                renderer.sharedMaterials = shared;
            }
            foreach (Light light in source.GetComponentsInChildren<Light>(true))
            {
                light.color = orange;
                lights++;
            }
            float measured = 0f;
            // Only filters with a mesh count; the largest axis of any of them, at the root's scale
            // of 1, becomes the look's width.
            foreach (MeshFilter filter in source.GetComponentsInChildren<MeshFilter>(true).Where(m => m.sharedMesh))
            {
                // Bounds times lossy scale gives the world size, and dividing by the root's scale
                // takes that scale back out: bounds 1 under child scale 2 and root scale 2 is 4 in
                // the world, 2 as measured.
                Vector3 size = Vector3.Scale(filter.sharedMesh.bounds.size, filter.transform.lossyScale);
                Vector3 rootScale = source.transform.lossyScale;
                measured = Mathf.Max(measured, Mathf.Max(size.x / rootScale.x, size.y / rootScale.y, size.z / rootScale.z));
            }
            // A measured width of 2 gives unitScale 0.5; below 0.01, as when no mesh is found, it
            // stays 1.
            unitScale = measured > 0.01f ? 1f / measured : 1f;

            GameObject holder = new GameObject("ElementalistFlaringBoltChargeOrb");
            prefab = R2API.PrefabAPI.InstantiateClone(holder, "ElementalistFlaringBoltChargeOrb", false);
            Object.Destroy(holder);
            prefab.AddComponent<FlaringBoltChargeOrb>();
            // The look sits at the holder's origin, so the scale LateUpdate sets on the holder
            // sizes the whole look.
            source.transform.SetParent(prefab.transform, false);
            source.transform.localPosition = Vector3.zero;
            Log.Info($"Flaring Bolt's charge orb: the Overloading bomb in orange, {systems} particle systems, {materials} materials, " +
                $"{lights} lights, {measured:F2} across as made (kept: {string.Join(", ", source.GetComponentsInChildren<MonoBehaviour>(true).Select(b => b.GetType().Name).Distinct())})");
        }

        private static GameObject LoadLegacy(string name)
        {
            // A failed load is logged as a warning and returns null, which CreatePrefab treats as
            // missing.
            try { return RoR2.LegacyResourcesAPI.Load<GameObject>(name); }
            catch (System.Exception exception) { Log.Warning($"Flaring Bolt's charge orb: no {name} ({exception.GetType().Name})"); }
            return null;
        }

        public static FlaringBoltChargeOrb Spawn(Transform modelTransform)
        {
            ChildLocator locator = modelTransform ? modelTransform.GetComponent<ChildLocator>() : null;
            Transform muzzle = locator ? locator.FindChild(ElementalistModel.crossbowMuzzleChildName) : null;
            if (!prefab || !muzzle) return null;
            // Parented to the muzzle so it follows the crossbow; zero scale keeps it unseen until
            // the first LateUpdate sizes it.
            GameObject instance = Instantiate(prefab, muzzle.position, muzzle.rotation, muzzle);
            instance.transform.localScale = Vector3.zero;
            return instance.GetComponent<FlaringBoltChargeOrb>();
        }

        /// <summary>Grows with the charge, with the muzzle's scale divided back out.</summary>
        private void LateUpdate()
        {
            Transform parent = transform.parent;
            // Only the x of the muzzle's lossy scale is divided out; the 0.0001 floor avoids
            // dividing by zero.
            float muzzleScale = parent ? Mathf.Max(0.0001f, parent.lossyScale.x) : 1f;
            // Size setting 1, charge 0.5, unitScale 0.5 and muzzle scale 0.5 give a local scale of
            // 0.5, so a world scale of 0.25 on a look 2 across: 0.5 units, the size setting times
            // the charge.
            float size = ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow.FireCrossbowSkills.flaringBoltChargeOrbSize
                    * Mathf.Clamp01(charge) * unitScale / muzzleScale;
            transform.localScale = Vector3.one * size;
        }
    }
}
