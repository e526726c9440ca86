/*
 * Builds and drives the Elementalist's model. Static helpers find named children through the
 * model's ChildLocator, attach behaviour components to them (flames, floating head, grounded boots
 * and feet, panels, orb sizing, piece growth), build shared materials and toggle which weapon,
 * pieces and orb are visible. Materials and impact prefabs sit in static fields and are created on
 * first use, so every model shares them and SetOrbElement recolours all of them at once. AddOrb
 * must run before ShowOrb or ShowWeaponPieces can place the orb or grow pieces, and
 * AddGroundedBoots before FollowHips, because the later calls look up the components the earlier
 * ones attach. Most setup methods log and skip a missing child instead of throwing.
 */
using ElementalistMod.Modules;
using R2API;
using RoR2;
using RoR2.Networking;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    public static class ElementalistModel
    {
        /// <summary>
        /// Child names looked up with ChildLocator.FindChild; each must match an entry in the
        /// model's ChildLocator or the method using it logs and skips that piece.
        /// </summary>
        public const string bodyChildName = "Model";
        public const string headChildName = "HeadModel";
        public const string swordBladeChildName = "SwordBlade";
        public const string axeBladeChildName = "AxeBlade";
        public const string crossbowLimbsChildName = "CrossbowLimbs";
        public const string crossbowBoltChildName = "CrossbowBolt";
        public const string pterugeChildName = "Pteruge";
        public const string tabardChildName = "Tabard";
        public const string orbChildName = "Orb";
        public const string orbGlowChildName = "OrbGlow";
        public const string crossbowMuzzleChildName = "CrossbowMuzzle";
        public const string gunChildName = "GunModel";
        public const string swordChildName = "SwordModel";
        public const string axeChildName = "AxeModel";
        public const string crossbowChildName = "CrossbowModel";
        /// <summary>
        /// Boot and foot names are paired by side; AddGroundedBoots puts a GroundedBoot on each
        /// boot's parent and a GroundedFoot on each foot's parent.
        /// </summary>
        public static readonly string[] bootChildNames = { "BootL", "BootR" };
        public static readonly string[] footChildNames = { "FootL", "FootR" };
        /// <summary>
        /// Piece lists give the order in which ShowWeaponPieces reveals a weapon, first to last;
        /// each has one entry per value in the matching click-size array.
        /// </summary>
        public static readonly string[] swordPieceNames = { "SwordBlade", "SwordHandle", "SwordGuard" };
        public static readonly string[] axePieceNames = { "AxeHandle", "AxeBlade" };
        public static readonly string[] crossbowPieceNames = { "CrossbowStock", "CrossbowLimbs", "CrossbowBolt" };
        /// <summary>
        /// Every name here needs a renderer listed in the model's baseRendererInfos with a default
        /// material, or AddBodyGlow skips it.
        /// </summary>
        public static readonly string[] bodyGlowChildNames = { "Model", "HeadModel", "BootL", "BootR", "Pteruge", "Tabard" };
        public static Color swordOrange = new Color(1f, 0.42f, 0.06f);
        /// <summary>
        /// Lazily built orb material; if PlainMaterial fails it stays null and the next access
        /// tries again.
        /// </summary>
        public static Material ElementGlowMaterial
        {
            get
            {

                if (!orbGlow)
                {
                    orbGlow = PlainMaterial("matElementalistGlow");
                    if (orbGlow)
                    {
                        // A white emission texture lets the whole surface emit, and SetOrbElement
                        // then gives it the current element's colour and power.
                        orbGlow.SetTexture("_EmTex", Texture2D.whiteTexture);
                        SetOrbElement(CurrentElement);
                    }
                }
                return orbGlow;
            }
        }
        /// <summary>
        /// Same lazy pattern as the glow material, tinted once with swordOrange on creation.
        /// </summary>
        public static Material SwordOrangeMaterial
        {
            get
            {
                if (!swordOrangeMaterial)
                {
                    swordOrangeMaterial = PlainMaterial("matElementalistSwordOrange");
                    if (swordOrangeMaterial)
                    {
                        swordOrangeMaterial.SetColor("_Color", swordOrange);
                    }
                }
                return swordOrangeMaterial;
            }
        }
        /// <summary>
        /// Shared static caches: one instance serves every model, so a change to any of them shows
        /// on all models at once.
        /// </summary>
        static Material orbGlow;
        static Material swordOrangeMaterial;
        static Material fireMaterial;
        static Material bodyGlow;
        static GameObject axeImpactDust;
        static GameObject axeImpactFire;
        /// <summary>
        /// Indexed by (int)ElementalistElement in SetOrbElement, so element values must stay within
        /// 0 to 3.
        /// </summary>
        public static Color[] elementGlowColors =
        {
            new Color(1f, 0.40f, 0.08f),
            new Color(0.15f, 0.45f, 1f),
            new Color(0.55f, 0.33f, 0.12f),
            new Color(0.62f, 0.25f, 1f),
        };
        public static float orbGlowPower = 3f;
        public static float bodyGlowPower = 1.5f;
        /// <summary>
        /// Body emission colours, indexed the same way as elementGlowColors and applied at
        /// bodyGlowPower.
        /// </summary>
        public static Color[] bodyGlowColors =
        {
            new Color(1f, 0.22f, 0.03f),
            new Color(0.15f, 0.45f, 1f),
            new Color(0.55f, 0.33f, 0.12f),
            new Color(0.62f, 0.25f, 1f),
        };
        /// <summary>
        /// UV centres of the square patches BodyGlowMask paints white; each patch spans
        /// bodyGlowSwatchHalf either side of its centre in both u and v.
        /// </summary>
        public static Vector2[] bodyGlowSwatches = { new Vector2(0.16f, 0.947f), new Vector2(0.053f, 0.84f) };
        public static float bodyGlowSwatchHalf = 0.04f;

        public static bool swordFlames = true;      // master switch for the burning blade effects
        /// <summary>
        /// Public, non-readonly tuning values for flames, the d20 head, panels, weapon assembly,
        /// the crossbow and impacts, so they can be changed at runtime without rebuilding anything
        /// here.
        /// </summary>
        public static float swordFlameRate = 70f;
        public static float swordFlameTrail = 25f;
        public static float swordFlameSize = 0.10f;
        public static float swordFlameLife = 0.45f;
        public static float swordFlameRise = 0.8f;
        public static float swordFlameLight = 1.5f;

        public static float d20BobHeightFraction = 0.20f;
        public static float d20BobPeriod = 2.4f;
        public static float d20SpinDegreesPerSecond = 35f;
        public static float armThicknessFraction = 0.39f;
        public static float fistOffsetFraction = 0.42f;
        public static float pterugeMarginDegrees = 4f;
        public static float pterugeMaxTiltDegrees = 90f;
        public static float pterugeClearance = 0.115f;
        public static float pterugeMaxPush = 0.10f;

        public static float swordPieceSeconds = 0.29f;
        /// <summary>
        /// One size per piece in the matching piece list: sword 3, axe 2, crossbow 3.
        /// </summary>
        public static float[] swordClickSizes = { 0.6666667f, 0.33333334f, 0f };
        public static float[] axeClickSizes = { 0.5f, 0f };
        public static float[] crossbowClickSizes = { 0.6666667f, 0.33333334f, 0f };
        public static float crossbowOrbAlong = 0.28f;
        public static float crossbowAimMaxTurn = 70f;
        public static float crossbowAimRange = 300f;
        public static float crossbowShotSpeed = 45f;
        public static float crossbowShotSeconds = 0.5f;
        public static float crossbowReloadSeconds = 0.3f;
        public static float crossbowShotLight = 4f;
        public static float swordOrbAlong = 0.19f;
        public static float axeImpactDustScale = 2.5f;
        public static float axeImpactFireScale = 1.5f;
        public static int axeImpactFlames = 60;
        public static float axeImpactFlameSpeed = 4f;
        public static float axeImpactFlameSize = 0.35f;
        public static float axeImpactLight = 6f;
        public static float descendFireRate = 340f;
        public static float descendFireTrail = 22f;
        public static float descendFireRadius = 0.9f;
        public static float descendFireSize = 1.1f;
        public static float descendFireRise = 1.8f;
        public static float descendLight = 8f;
        public static float descendFireFrom = 0.06666667f;
        public static float descendFireUntil = 1.9666667f;
        /// <summary>
        /// Distance along the axe's up axis where its orb sits; AddOrb offsets the sword seat by
        /// axeOrbAlong minus swordOrbAlong, so 0.755 - 0.19 = 0.565.
        /// </summary>
        public static float axeOrbAlong = 0.755f;
        public static float orbClickSeconds = 0.125f;
        public static float swordSeatReach = 0.25f;

        /// <summary>
        /// Returns a new untextured material on the HGStandard shader each call, falling back to
        /// Modules.Materials.hotpoo, or null with an error when neither shader is available.
        /// </summary>
        internal static Material PlainMaterial(string name)
        {
            Shader shader = LoadAddressable<Shader>("RoR2/Base/Shaders/HGStandard.shader");
            if (!shader) shader = Modules.Materials.hotpoo;
            if (!shader)
            {
                Log.Error("Couldn't load the HGStandard shader for " + name);
                return null;
            }
            Material material = new Material(shader) { name = name };
            // A white main texture keeps the shader's base texture from tinting, so _Color alone
            // sets the surface colour.
            material.SetTexture("_MainTex", Texture2D.whiteTexture);
            return material;
        }

        /// <summary>
        /// Puts a SwordFlames component on the sword blade, axe blade and crossbow limbs. A piece
        /// that already has one is left alone, so repeated calls add nothing.
        /// </summary>
        public static void AddSwordFlames(GameObject modelRoot)
        {
            ChildLocator locator = modelRoot ? modelRoot.GetComponentInChildren<ChildLocator>() : null;
            foreach (string pieceName in new[] { swordBladeChildName, axeBladeChildName, crossbowLimbsChildName })
            {
                Transform piece = locator ? locator.FindChild(pieceName) : null;
                if (!piece) { Log.Error("No " + pieceName + " in the model; it won't burn"); continue; }
                if (!piece.GetComponent<SwordFlames>()) piece.gameObject.AddComponent<SwordFlames>();
            }
        }
        /// <summary>
        /// Recolours whichever shared materials already exist; a material built later calls this
        /// itself with CurrentElement. The orb gets base and emission colour, while the body gets
        /// only emission, so its base texture keeps its look.
        /// </summary>
        public static void SetOrbElement(ElementalistElement element)
        {
            Color glow = elementGlowColors[(int)element];
            if (orbGlow)
            {
                orbGlow.SetColor("_Color", glow);
                orbGlow.SetColor("_EmColor", glow);
                orbGlow.SetFloat("_EmPower", orbGlowPower);
            }
            // Elements recolour his body too: only the colour, at his body's own power.
            if (bodyGlow)
            {
                bodyGlow.SetColor("_EmColor", bodyGlowColors[(int)element]);
                bodyGlow.SetFloat("_EmPower", bodyGlowPower);
            }
        }
        /// <summary>
        /// Replaces the default material of each listed body part with one shared glowing copy and
        /// writes the edited renderer list back to the model.
        /// </summary>
        public static void AddBodyGlow(CharacterModel model)
        {
            ChildLocator locator = model ? model.GetComponent<ChildLocator>() : null;
            if (!locator) { Log.Error("No ChildLocator on the model; his black trim won't glow"); return; }
            CharacterModel.RendererInfo[] renderers = model.baseRendererInfos;
            foreach (string name in bodyGlowChildNames)
            {
                Transform piece = locator.FindChild(name);
                Renderer renderer = piece ? piece.GetComponent<Renderer>() : null;
                // The renderer must already appear in baseRendererInfos; its index is needed
                // because the default material is stored on that entry, not on the renderer.
                int rendererIndex = renderer ? System.Array.FindIndex(renderers, info => info.renderer == renderer) : -1;
                if (rendererIndex < 0 || !renderers[rendererIndex].defaultMaterial)
                { Log.Error("No " + name + " renderer in the model; it won't glow"); continue; }
                // The first valid part supplies the material to copy. Because bodyGlow is static,
                // later models reuse that first copy rather than copying their own material.
                if (!bodyGlow)
                {
                    bodyGlow = new Material(renderers[rendererIndex].defaultMaterial) { name = "matElementalistBodyGlow" };
                    bodyGlow.SetTexture("_EmTex", BodyGlowMask());
                    SetOrbElement(CurrentElement);
                }
                // One shared material across every body part.
                renderers[rendererIndex].defaultMaterial = bodyGlow;
                // Setting both the renderer info and the renderer itself makes the glow show at
                // once and survive the model refreshing its materials from baseRendererInfos.
                renderer.sharedMaterial = bodyGlow;
            }
            // The array's entries were edited in place; assigning it back makes the model take the
            // new default materials.
            model.baseRendererInfos = renderers;
        }
        /// <summary>
        /// Paints a 128x128 emission mask, white inside each swatch and black elsewhere, with point
        /// filtering so the patch edges stay hard.
        /// </summary>
        static Texture2D BodyGlowMask()
        {
            Texture2D mask = new Texture2D(128, 128, TextureFormat.RGBA32, false)
            { name = "texElementalistBodyGlowMask", filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
            Color32[] pixels = new Color32[128 * 128];
            for (int y = 0; y < 128; y++) for (int x = 0; x < 128; x++)
            {
                // Pixel centres are sampled, so x = 20 gives u = 20.5 / 128 ≈ 0.160, inside the
                // swatch at u 0.16. Each swatch covers columns 15 to 25, 11 pixels wide.
                float u = (x + 0.5f) / 128f, v = (y + 0.5f) / 128f; // Unity UV: v=0 is the feet
                bool onAGlow = System.Linq.Enumerable.Any(bodyGlowSwatches,
                    s => Mathf.Abs(u - s.x) <= bodyGlowSwatchHalf && Mathf.Abs(v - s.y) <= bodyGlowSwatchHalf);
                // Row-major indexing with y = 0 as the bottom row, which is how SetPixels32 lays
                // pixels out, so v here matches the mesh's UVs.
                pixels[y * 128 + x] = onAGlow ? new Color32(255, 255, 255, 255) : new Color32(0, 0, 0, 255);
            }
            mask.SetPixels32(pixels);
            // Uploads without mipmaps and makes the texture no longer readable, which frees its
            // CPU copy; it cannot be repainted afterwards.
            mask.Apply(false, true);
            return mask;
        }

        /// <summary>
        /// Loads an Addressables asset synchronously, blocking the caller until it finishes; any
        /// exception is logged and turned into null.
        /// </summary>
        internal static T LoadAddressable<T>(string key) where T : Object
        {
            try
            {
                var op = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(key);
                return op.WaitForCompletion();
            }
            catch (System.Exception e)
            {
                Log.Error("Couldn't load " + key + ": " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Always Fire, so every lazily built material starts with the same element's colours.
        /// </summary>
        public static ElementalistElement CurrentElement => ElementalistElement.Fire;
        public static Material FireMaterial
        {
            get
            {
                // The second key is tried only when the first load returns null; a null result is
                // not cached, so the next access tries both again.
                if (!fireMaterial)
                    fireMaterial = LoadAddressable<Material>("RoR2/Base/Common/VFX/matFireStatic.mat")
                                   ?? LoadAddressable<Material>("RoR2/Base/Common/VFX/matGenericFire.mat");
                return fireMaterial;
            }
        }

        /// <summary>
        /// Hides the gun and leaves the weapon showing with the orb hidden.
        /// </summary>
        public static void ShowWeaponModels(Transform modelTransform, ElementalistWeapon weapon)
        {
            ChildLocator locator = modelTransform ? modelTransform.GetComponentInChildren<ChildLocator>() : null;
            Transform gun = locator ? locator.FindChild(gunChildName) : null;
            if (gun) gun.gameObject.SetActive(false);
            ShowOrb(modelTransform, weapon, false);
        }

        /// <summary>
        /// Only ConflagrantAxe uses the axe; SmolderingCrossbow uses the crossbow, and every other
        /// weapon value falls through to the sword in the three selectors below.
        /// </summary>
        public static bool UsesAxeModel(ElementalistWeapon weapon)
        {
            return weapon == ElementalistWeapon.ConflagrantAxe;
        }

        public static string[] PieceNames(ElementalistWeapon weapon)
        {
            return UsesAxeModel(weapon) ? axePieceNames
                 : weapon == ElementalistWeapon.SmolderingCrossbow ? crossbowPieceNames
                 : swordPieceNames;
        }

        public static float[] ClickSizes(ElementalistWeapon weapon)
        {
            return UsesAxeModel(weapon) ? axeClickSizes
                 : weapon == ElementalistWeapon.SmolderingCrossbow ? crossbowClickSizes
                 : swordClickSizes;
        }

        static string ModelChildName(ElementalistWeapon weapon)
        {
            return UsesAxeModel(weapon) ? axeChildName
                 : weapon == ElementalistWeapon.SmolderingCrossbow ? crossbowChildName
                 : swordChildName;
        }

        /// <summary>
        /// Moves the orb to the weapon's seat, then shows either the orb or the weapon, never both.
        /// </summary>
        public static void ShowOrb(Transform modelTransform, ElementalistWeapon weapon, bool orb)
        {
            ChildLocator locator = modelTransform ? modelTransform.GetComponentInChildren<ChildLocator>() : null;
            OrbSize size = locator && locator.FindChild(orbChildName)
                ? locator.FindChild(orbChildName).GetComponent<OrbSize>() : null;
            // Without the OrbSize that AddOrb attaches, the orb keeps its current place and is
            // only shown or hidden.
            if (size) size.PlaceFor(weapon);
            ShowOrbOnly(modelTransform, orb);
            ShowWeapon(modelTransform, weapon, !orb);
        }

        public static void ShowOrbOnly(Transform modelTransform, bool shown)
        {
            ChildLocator locator = modelTransform ? modelTransform.GetComponentInChildren<ChildLocator>() : null;
            Transform orb = locator ? locator.FindChild(orbChildName) : null;
            if (orb) orb.gameObject.SetActive(shown);
        }

        /// <summary>
        /// Shows the first count pieces of the weapon and starts growing the newest one. With count
        /// 2 on the sword, blade and handle show, the handle grows and the guard stays hidden; with
        /// count 0 all are hidden and none grows.
        /// </summary>
        public static void ShowWeaponPieces(Transform modelTransform, ElementalistWeapon weapon, int count)
        {
            // Called first so every piece is reset to shown and fully grown; the loop below then
            // hides the ones past count.
            ShowWeapon(modelTransform, weapon, true);
            ChildLocator locator = modelTransform ? modelTransform.GetComponentInChildren<ChildLocator>() : null;
            string[] names = PieceNames(weapon);
            for (int i = 0; i < names.Length; i++)
            {
                Transform piece = locator ? locator.FindChild(names[i]) : null;
                if (!piece) continue;
                piece.gameObject.SetActive(i < count);
                SwordPieceGrow grow = piece.GetComponent<SwordPieceGrow>();
                // Only the last shown piece animates; earlier ones keep the finished state
                // ShowWeapon gave them.
                if (grow && i == count - 1) grow.Begin();
            }
        }

        /// <summary>
        /// Resets the weapon's pieces to shown and fully grown, then activates only this weapon's
        /// model root when shown is true. With shown false all three weapon models are hidden.
        /// </summary>
        public static void ShowWeapon(Transform modelTransform, ElementalistWeapon weapon, bool shown)
        {
            ChildLocator locator = modelTransform ? modelTransform.GetComponentInChildren<ChildLocator>() : null;
            if (!locator) return;
            string childName = ModelChildName(weapon);
            foreach (string pieceName in PieceNames(weapon))
            {
                Transform piece = locator.FindChild(pieceName);
                if (!piece) continue;
                piece.gameObject.SetActive(true);
                SwordPieceGrow grow = piece.GetComponent<SwordPieceGrow>();
                if (grow) grow.Finish();
            }
            foreach (string name in new[] { swordChildName, axeChildName, crossbowChildName })
            {
                Transform weaponModel = locator.FindChild(name);
                if (weaponModel) weaponModel.gameObject.SetActive(shown && name == childName);
            }
        }

        /// <summary>
        /// Adds a muzzle child at the crossbow bolt's tip and registers it with the ChildLocator so
        /// later FindChild calls find it.
        /// </summary>
        public static void AddCrossbowMuzzle(GameObject modelRoot)
        {
            ChildLocator locator = modelRoot ? modelRoot.GetComponentInChildren<ChildLocator>() : null;
            Transform crossbow = locator ? locator.FindChild(crossbowChildName) : null;
            Transform bolt = locator ? locator.FindChild(crossbowBoltChildName) : null;
            MeshFilter boltFilter = bolt ? bolt.GetComponent<MeshFilter>() : null;
            if (!crossbow || !boltFilter || !boltFilter.sharedMesh) { Log.Error("No crossbow bolt in the body's model; the crossbow's shots flash at Henry's gun"); return; }
            // A muzzle already present means the setup ran before, so it is not added twice.
            if (locator.FindChild(crossbowMuzzleChildName)) return;
            // The muzzle sits at the top of the bolt's bounds, parented to the crossbow.
            Bounds bounds = boltFilter.sharedMesh.bounds;
            GameObject muzzle = new GameObject(crossbowMuzzleChildName);
            muzzle.transform.SetParent(crossbow, false);
            // Bounds are in the bolt mesh's local space, so the top-centre point is converted
            // through the bolt's transform to a world position.
            muzzle.transform.position = bolt.TransformPoint(new Vector3(bounds.center.x, bounds.max.y, bounds.center.z));
            // Points forward along the bolt's up axis, using the crossbow's right axis as the up
            // hint to fix the roll.
            muzzle.transform.rotation = Quaternion.LookRotation(
                bolt.TransformDirection(Vector3.up), crossbow.TransformDirection(Vector3.right));
            // transformPairs is rebuilt from a copied list with the muzzle appended, then assigned
            // back.
            var transformPairs = new System.Collections.Generic.List<ChildLocator.NameTransformPair>(locator.transformPairs)
                { new ChildLocator.NameTransformPair { name = crossbowMuzzleChildName, transform = muzzle.transform } };
            locator.transformPairs = transformPairs.ToArray();
            Log.Info("Crossbow muzzle at its bolt's tip");
        }

        /// <summary>
        /// Records the orb's resting pose and its seats on the sword, axe and crossbow in OrbSize,
        /// then gives each weapon piece a SwordPieceGrow that pivots at its own weapon's seat.
        /// </summary>
        public static void AddOrb(GameObject modelRoot)
        {
            ChildLocator locator = modelRoot ? modelRoot.GetComponentInChildren<ChildLocator>() : null;
            Transform orb = locator ? locator.FindChild(orbChildName) : null;
            if (!orb || !orb.parent)
            {
                Log.Error("No Orb in the model; the sword's lobby animation has no orb");
                return;
            }
            OrbSize size = orb.GetComponent<OrbSize>();
            if (!size) size = orb.gameObject.AddComponent<OrbSize>();
            size.restLocalScale = orb.localScale;
            // Only the x scale of the sword bone is kept, so its scale is taken to be uniform.
            size.restBoneScale = orb.parent.localScale.x;
            size.swordLocalPosition = orb.localPosition;
            Transform axe = locator.FindChild(axeChildName);
            // TransformVector keeps scale, so the offset below is measured in the axe's scaled
            // units; without an axe the orb parent's up axis stands in.
            Vector3 axeTangent = axe ? axe.TransformVector(Vector3.up) : orb.parent.TransformVector(Vector3.up);
            // The axe seat moves the sword seat 0.565 units along that axis, converted back into
            // the orb parent's local space.
            size.axeLocalPosition = orb.localPosition
                + orb.parent.InverseTransformVector(axeTangent * (axeOrbAlong - swordOrbAlong));
            size.swordBone = orb.parent;
            size.swordLocalRotation = orb.localRotation;
            // The crossbow's orb seat lies along its limbs.
            Transform crossbow = locator.FindChild(crossbowChildName);
            Transform limbs = locator.FindChild(crossbowLimbsChildName);
            MeshFilter limbsFilter = limbs ? limbs.GetComponent<MeshFilter>() : null;
            Vector3 crossbowSeat = orb.position;
            // Without a crossbow that has a parent and a limbs mesh, the crossbow seat stays at
            // the orb's position and gunBone is left unset.
            if (crossbow && crossbow.parent && limbsFilter && limbsFilter.sharedMesh)
            {
                Vector3 limbsCenter = limbsFilter.sharedMesh.bounds.center;
                // The seat takes the limbs mesh's bounds centre in x and z and a fixed
                // crossbowOrbAlong height, in the limbs' local space.
                crossbowSeat = limbs.TransformPoint(new Vector3(limbsCenter.x, crossbowOrbAlong, limbsCenter.z));
                size.gunBone = crossbow.parent;
                size.crossbowLocalPosition = crossbow.parent.InverseTransformPoint(crossbowSeat);
                size.gunBoneScale = crossbow.parent.localScale.x;
            }
            Vector3 swordSeat = orb.position;
            Vector3 axeSeat = orb.parent.TransformPoint(size.axeLocalPosition);
            // Every weapon piece grows out of its own weapon's orb seat.
            foreach (string pieceName in System.Linq.Enumerable.Concat(
                System.Linq.Enumerable.Concat(swordPieceNames, axePieceNames), crossbowPieceNames))
            {
                Transform piece = locator.FindChild(pieceName);
                // A piece that already has a SwordPieceGrow is skipped, so a second call keeps the
                // first rest pose and pivot.
                if (!piece || !piece.parent || piece.GetComponent<SwordPieceGrow>()) continue;
                SwordPieceGrow grow = piece.gameObject.AddComponent<SwordPieceGrow>();
                grow.restLocalPosition = piece.localPosition;
                grow.restLocalScale = piece.localScale;
                Vector3 seat = System.Linq.Enumerable.Contains(axePieceNames, pieceName) ? axeSeat
                             : System.Linq.Enumerable.Contains(crossbowPieceNames, pieceName) ? crossbowSeat
                             : swordSeat;
                // The pivot is stored in the piece parent's local space, the same space as
                // restLocalPosition.
                grow.pivot = piece.parent.InverseTransformPoint(seat);
            }
        }

        /// <summary>
        /// Spawns dust and fire effects plus a burst on the floor under the axe blade; it does
        /// nothing if there is no blade renderer.
        /// </summary>
        public static void AxeImpact(Transform modelTransform)
        {
            ChildLocator locator = modelTransform ? modelTransform.GetComponentInChildren<ChildLocator>() : null;
            Renderer blade = locator && locator.FindChild(axeBladeChildName) ? locator.FindChild(axeBladeChildName).GetComponent<Renderer>() : null;
            if (!blade) return;
            // Keeps the blade's horizontal position but drops it to the model root's height.
            Vector3 at = blade.bounds.center; at.y = modelTransform.position.y; // on the floor beneath it
            // The load is retried only while the dust prefab is missing; a failed fire load alone
            // is not retried.
            if (!axeImpactDust)
            {
                axeImpactDust = LoadAddressable<GameObject>("RoR2/Base/Characters/Loader/Skills/LoaderGroundSlam.prefab");
                axeImpactFire = LoadAddressable<GameObject>("RoR2/Base/Characters/LemurianBruiser/Skills/OmniExplosionVFXLemurianBruiserFireballImpact.prefab");
            }
            Log.Info(string.Format("Axe impact at {0} (dust {1}, fire {2})", at,
                axeImpactDust ? "loaded" : "MISSING", axeImpactFire ? "loaded" : "MISSING"));
            var parts = new[] { (axeImpactDust, axeImpactDustScale), (axeImpactFire, axeImpactFireScale) };
            foreach (var (prefab, scale) in parts)
            {
                if (!prefab) continue;
                // Each prefab is spawned in its own try, so one failing still lets the other and
                // the burst appear.
                try
                {
                    EffectComponent effectComponent = GameObject.Instantiate(prefab, at, Quaternion.identity).GetComponent<EffectComponent>();
                    // The effect data carries the per-prefab scale, 2.5 for dust and 1.5 for fire
                    // with the defaults.
                    if (effectComponent) effectComponent.effectData = new EffectData { origin = at, scale = scale, rotation = Quaternion.identity };
                }
                catch (System.Exception e) { Log.Error("Couldn't spawn the axe's impact (" + prefab.name + "): " + e.Message); }
            }
            AxeImpactBurst.Spawn(at);
        }

        /// <summary>
        /// Gives the head a FloatingD20 once; repeated calls add nothing.
        /// </summary>
        public static void AddFloatingHead(GameObject modelRoot)
        {
            ChildLocator locator = modelRoot ? modelRoot.GetComponentInChildren<ChildLocator>() : null;
            Transform head = locator ? locator.FindChild(headChildName) : null;
            if (!head) { Log.Error("No HeadModel in the model; the d20 head won't float"); return; }
            if (!head.GetComponent<FloatingD20>()) head.gameObject.AddComponent<FloatingD20>();
        }

        /// <summary>
        /// Components go on the parent of each boot and foot, so the bone holding the mesh is what
        /// gets turned.
        /// </summary>
        public static void AddGroundedBoots(GameObject modelRoot)
        {
            ChildLocator locator = modelRoot ? modelRoot.GetComponentInChildren<ChildLocator>() : null;
            foreach (string bootName in bootChildNames)
            {
                Transform boot = locator ? locator.FindChild(bootName) : null;
                Transform footParent = boot ? boot.parent : null;
                if (!footParent) { Log.Error("No " + bootName + " in the model; that boot will turn with the leg"); continue; }
                if (!footParent.GetComponent<GroundedBoot>()) footParent.gameObject.AddComponent<GroundedBoot>();
            }
            foreach (string footName in footChildNames)
            {
                Transform foot = locator ? locator.FindChild(footName) : null;
                Transform legParent = foot ? foot.parent : null;
                if (!legParent) { Log.Error("No " + footName + " in the model; that foot will turn with the leg"); continue; }
                if (!legParent.GetComponent<GroundedFoot>()) legParent.gameObject.AddComponent<GroundedFoot>();
            }
        }

        /// <summary>
        /// Looks up the first transform named base, inactive ones included, and gives every
        /// grounded boot and foot that bone plus the model's forward direction in its local space,
        /// as the front they turn toward.
        /// </summary>
        public static void FollowHips(GameObject modelRoot)
        {
            Transform model = modelRoot ? modelRoot.GetComponentInChildren<ChildLocator>()?.transform : null;
            Transform hips = model ? System.Linq.Enumerable.FirstOrDefault(
                model.GetComponentsInChildren<Transform>(true), t => t.name == "base") : null;
            if (!hips) { Log.Error("No base bone in the character-select model; its boots will face the model's front"); return; }
            // Captured once, from the pose at this call, so the hips' later turns can be measured
            // against it.
            Vector3 reference = hips.InverseTransformDirection(model.forward);
            foreach (GroundedBoot boot in modelRoot.GetComponentsInChildren<GroundedBoot>(true))
            { boot.hips = hips; boot.hipsFront = reference; }
            foreach (GroundedFoot foot in modelRoot.GetComponentsInChildren<GroundedFoot>(true))
            { foot.hips = hips; foot.hipsFront = reference; }
        }

        /// <summary>
        /// The pteruge gets back false and the tabard back true. If both share a parent, they share
        /// one Pteruge component and the later call leaves back true.
        /// </summary>
        public static void AddPanels(GameObject modelRoot)
        {
            AddPanel(modelRoot, pterugeChildName, false);
            AddPanel(modelRoot, tabardChildName, true);
        }

        static void AddPanel(GameObject modelRoot, string childName, bool back)
        {
            ChildLocator locator = modelRoot ? modelRoot.GetComponentInChildren<ChildLocator>() : null;
            Transform panel = locator ? locator.FindChild(childName) : null;
            Transform panelParent = panel ? panel.parent : null;
            if (!panelParent) { Log.Error("No " + childName + " in the model; it will pass through the legs"); return; }
            Pteruge pteruge = panelParent.GetComponent<Pteruge>();
            if (!pteruge) pteruge = panelParent.gameObject.AddComponent<Pteruge>();
            pteruge.back = back;
        }

        /// <summary>
        /// Rebuilds a display model's renderer list from the body model's, matching renderers by
        /// name and copying their default materials across.
        /// </summary>
        public static void FixDisplayRenderers(GameObject display, CharacterModel bodyModel)
        {
            CharacterModel model = display ? display.GetComponent<CharacterModel>() : null;
            if (!model || !bodyModel) return;
            System.Collections.Generic.List<CharacterModel.RendererInfo> fixedRenderers = new System.Collections.Generic.List<CharacterModel.RendererInfo>();
            Renderer[] allDisplayRenderers = display.GetComponentsInChildren<Renderer>(true);
            foreach (CharacterModel.RendererInfo original in bodyModel.baseRendererInfos)
            {
                // The first display renderer with the same name is used; body entries without a
                // match are dropped, so the new list follows the body's order with gaps removed.
                Renderer renderer = original.renderer ? System.Array.Find(allDisplayRenderers, r => r.name == original.renderer.name) : null;
                if (!renderer) continue;
                CharacterModel.RendererInfo info = original;
                info.renderer = renderer;
                // Setting the material here makes the display show the body's materials at once,
                // including the shared glow material if AddBodyGlow ran on the body first.
                renderer.sharedMaterial = original.defaultMaterial;
                fixedRenderers.Add(info);
            }
            model.baseRendererInfos = fixedRenderers.ToArray();
        }
    }
}
