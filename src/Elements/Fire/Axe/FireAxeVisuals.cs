using System;
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;
using ElementalistMod.Modules;
using ElementalistMod.Survivors.Elementalist.Components;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Axe
{
    // FireAxeVisuals: what the fire special looks like.

    // Deflagrating Strike's "fiery Weak" look:
    //  - FieryWeakEffect: the game's Weak particles, recoloured orange-yellow,
    //    plus a cloud of flames rising off the victim.
    //  - FieryWeakOverlay: the game's white "Weak" skin over the whole model becomes a
    //    fire overlay.
    //
    // Magma Cleft - the Fire special:
    //  - the ground cracks open and fills with fire (a thin hot line, a cloud of flames);
    //  - then magma spouts up from it - a big burst, then a drizzle;
    //  - then a rock rises: a crumpled slab (a hand-built displaced-strip mesh) breaking the
    //    ground, with flames licking up around it.
    // Plus the Executioner's looks:
    //  - a skull of fire over you - FireAxeVisuals.ExecutionerSkull;
    //  - and a blazing aura around you - the Solar Flare's own.
    public static class FireAxeVisuals
    {
        private static readonly Color hot    = new Color(1f, 0.85f, 0.35f);
        private static readonly Color orange = new Color(1f, 0.45f, 0.08f);

        // bodies that currently have the fiery Weak skin - UpdateOverlays patches each
        // one's material only while the skin is actually on them
        private static readonly HashSet<CharacterModel> fieryOverlay = new HashSet<CharacterModel>();

        // the Magma Cleft effect, registered as an effect def
        public static GameObject magmaCleftEffect;

        /// <summary>
        /// Each call returns a new Gradient, so callers may edit theirs freely.
        /// </summary>
        public static Gradient FireColors() => new Gradient
        {
            colorKeys = new[]
            {
                new GradientColorKey(new Color(1f, 0.92f, 0.50f), 0f),
                new GradientColorKey(new Color(1f, 0.50f, 0.10f), 0.4f),
                new GradientColorKey(new Color(0.8f, 0.12f, 0.03f), 1f),
            },
            alphaKeys = new[]
            {
                new GradientAlphaKey(0f, 0f),
                new GradientAlphaKey(1f, 0.1f),
                new GradientAlphaKey(0.8f, 0.6f),
                new GradientAlphaKey(0f, 1f),
            },
        };

        // --- Deflagrating Strike's fiery Weak ---
        private static GameObject fieryWeakEffect;   // cached, so the hook allocates nothing

        private static Texture2D skullTexture;       // the Executioner's icon, loaded once
        private static Mesh rockMesh;                // the cleft's crumpled slab
        private static Material fieryWeakOverlay;    // cached, so the hook sets no materials
        private static Vector3[] skullPoints;        // the skull's points, in icon order

        public static void Init()
        {
            CreateMagmaCleftEffect();
            On.RoR2.CharacterBody.UpdateAllTemporaryVisualEffects += CharacterBody_UpdateAllTemporaryVisualEffects;
            On.RoR2.CharacterModel.UpdateOverlays += CharacterModel_UpdateOverlays;
        }

        // one of the effect's particle clouds: flames - rising tongues or a drifting puff.
        private static ParticleSystem Flames(Transform parent, string name, float life, float size, float speed, int max)
        {
            var obj = new GameObject(name);
            obj.transform.SetParent(parent, false);
            var ps = obj.AddComponent<ParticleSystem>();
            // Unity rejects a duration change on a playing system. Stopping the fresh system here
            // lets callers set main.duration; it starts again through playOnAwake or an explicit
            // Play().
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.playOnAwake = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.6f, life);
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f, size);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.5f, speed);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.startColor = new ParticleSystem.MinMaxGradient(hot, orange);
            main.maxParticles = max;
            // Hierarchy scaling makes particles follow their parents' scale. The skull's
            // localScale sizes its flames this way.
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            var sizeOverLifetime = ps.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // the shape rides the lifetime: it swells a little, then fades to nothing
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.7f), new Keyframe(0.25f, 1f), new Keyframe(1f, 0f)));
            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            // fades in, runs from pale yellow through orange to dark red, fades out
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(FireColors());
            var renderer = obj.GetComponent<ParticleSystemRenderer>();
            // The material is shared, not copied, so every system drawn with it shows any change
            // made to it.
            renderer.sharedMaterial = ElementalistModel.FireMaterial;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            return ps;
        }

        // --- Magma Cleft's visuals: one effect, several shapes of fire (see the header) ---
        private static void CreateMagmaCleftEffect()
        {
            if (!ElementalistModel.FireMaterial)
            {
                Log.Error("Magma Cleft: no fire material, so no cleft effect (only the explosion)");
                return;
            }

            var holder = new GameObject("ElementalistMagmaCleftEffect");
            // The clone is made as a prefab without network registration. The throwaway holder is
            // destroyed once it has been copied.
            var effect = PrefabAPI.InstantiateClone(holder, "ElementalistMagmaCleftEffect", false);
            UnityEngine.Object.Destroy(holder);

            float len = FireAxeSkills.magmaCleftCrackLength;
            float wid = FireAxeSkills.magmaCleftCrackWidth;
            float life = FireAxeSkills.magmaCleftCrackLife;

            // the crack: a glowing slit lying flat along the ground, emitted in one burst
            var crack = Flames(effect.transform, "Crack", life, wid * 1.4f, 0f, 400);
            var cmain = crack.main;
            cmain.loop = false;
            cmain.duration = 0.1f;
            cmain.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.8f, life);
            cmain.startSize = new ParticleSystem.MinMaxCurve(wid * 0.8f, wid * 1.4f);
            // The crack is emitted once and lives in local space. The flames and spouts use world
            // space and stay where they were born.
            cmain.simulationSpace = ParticleSystemSimulationSpace.Local;   // moves with the effect
            var cemit = crack.emission;
            cemit.rateOverTime = 0f;
            // enough particles to fill the line, however long it is
            cemit.SetBursts(new[]
                { new ParticleSystem.Burst(0f, (short)Mathf.Max(8f, len / wid * 4f)) });
            var cShape = crack.shape;
            cShape.shapeType = ParticleSystemShapeType.Box;
            cShape.scale = new Vector3(wid * 0.4f, 0.01f, len);
            cShape.position = new Vector3(0f, 0.05f, 0f);
            var csize = crack.sizeOverLifetime;
            csize.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 0.3f), new Keyframe(0.08f, 1f),
                new Keyframe(0.8f, 0.85f), new Keyframe(1f, 0f)));
            // the glowing molten core: white-hot just born, bright orange
            // while fresh, dark red as it fades
            var ccolor = crack.colorOverLifetime;
            var coreColor = new Gradient();
            coreColor.SetKeys(
                new[] {
                    new GradientColorKey(new Color(1f, 0.95f, 0.60f), 0f),
                    new GradientColorKey(new Color(1f, 0.45f, 0.05f), 0.3f),
                    new GradientColorKey(new Color(0.55f, 0.06f, 0.02f), 1f),
                },
                new[] {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(1f, 0.6f),
                    new GradientAlphaKey(0f, 1f),
                });
            ccolor.color = new ParticleSystem.MinMaxGradient(coreColor);
            // lying flat on the ground
            crack.GetComponent<ParticleSystemRenderer>().renderMode = ParticleSystemRenderMode.HorizontalBillboard;

            // the flames: licking puffs along the line, thinning out over the cleft's life
            var flames = Flames(effect.transform, "CrackFlames", 0.6f,
                FireAxeSkills.magmaCleftFlameSize, 1.5f, 600);
            var flmain = flames.main;
            flmain.loop = false;
            flmain.duration = life * 0.85f;                                // the cleft's life
            flmain.simulationSpace = ParticleSystemSimulationSpace.World;  // they stay where they rose
            var flemit = flames.emission;
            // The rate scales with length and falls linearly to zero over the duration. An 8 m
            // crack starts at 240/s.
            flemit.rateOverTime = new ParticleSystem.MinMaxCurve(len * 30f,
                new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f)));
            var fShape = flames.shape;
            fShape.shapeType = ParticleSystemShapeType.Box;
            fShape.scale = new Vector3(wid * 0.5f, len, 0.05f);
            // Turning the box -90° about x lays its long y side along the cleft and points its
            // emission straight up. The spout and rock-flame boxes use the same turn.
            fShape.rotation = new Vector3(-90f, 0f, 0f);
            fShape.position = new Vector3(0f, 0.1f, 0f);

            // the spouts: magma shooting up from the line - a burst, then a drizzle
            var spouts = Flames(effect.transform, "MagmaSpouts", 1.1f,
                FireAxeSkills.magmaCleftSpoutSize, FireAxeSkills.magmaCleftSpoutSpeed, 300);
            var smain = spouts.main;
            smain.maxParticles = 600;
            smain.loop = false;
            smain.duration = FireAxeSkills.magmaCleftSpoutTime;
            smain.gravityModifier = 1.6f;                                 // they fall back down
            smain.simulationSpace = ParticleSystemSimulationSpace.World;
            var semit = spouts.emission;
            float burst = FireAxeSkills.magmaCleftSpouts / 3f;            // a third up front
            float drizzle = FireAxeSkills.magmaCleftSpouts - burst;
            // the drizzle fades out linearly over the spout time
            semit.rateOverTime = new ParticleSystem.MinMaxCurve(
                2f * drizzle / FireAxeSkills.magmaCleftSpoutTime,
                new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f)));
            semit.SetBursts(new[]
                { new ParticleSystem.Burst(0f, (short)burst) });
            var sShape = spouts.shape;
            sShape.shapeType = ParticleSystemShapeType.Box;
            sShape.scale = new Vector3(wid * 0.5f, len * 0.9f, 0.05f);
            sShape.rotation = new Vector3(-90f, 0f, 0f);
            sShape.randomDirectionAmount = 0.2f;                       // mostly straight up, but
            var scolor = spouts.colorOverLifetime;                     // not a marching wall
            var spoutColor = new Gradient();
            spoutColor.SetKeys(
                new[] {
                    new GradientColorKey(new Color(1f, 0.9f, 0.45f), 0f),
                    new GradientColorKey(new Color(1f, 0.4f, 0.05f), 0.5f),
                    new GradientColorKey(new Color(0.45f, 0.05f, 0.02f), 1f),
                },
                new[] {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(1f, 0.7f),
                    new GradientAlphaKey(0f, 1f),
                });
            scolor.color = new ParticleSystem.MinMaxGradient(spoutColor);
            var ssize = spouts.sizeOverLifetime;
            ssize.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                new Keyframe(0f, 1f), new Keyframe(1f, 0.4f)));
            var srenderer = spouts.GetComponent<ParticleSystemRenderer>();
            // stretched along their own travel
            srenderer.renderMode = ParticleSystemRenderMode.Stretch;
            // Each stretched spout's length comes from its size times lengthScale plus its speed
            // times velocityScale.
            srenderer.velocityScale = 0.06f;
            srenderer.lengthScale = 1.5f;

            // the slab: crumpled rock breaking the ground open along the cleft, flames
            // around it - a mesh (displaced strip geometry)
            AddRock(effect.transform, life);

            // the light at the cleft, flickering as it fades
            var lit = new GameObject("CleftLight");
            lit.transform.SetParent(effect.transform, false);
            lit.transform.localPosition = new Vector3(0f, 0.6f, 0f);
            var light = lit.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(1f, 0.45f, 0.12f);
            // The light reaches as far as the crack is long.
            light.range = len;
            light.intensity = FireAxeSkills.magmaCleftLight;
            light.shadows = LightShadows.None;

            // FadingLight finds the child light with GetComponentInChildren and fades it over the
            // crack's life.
            effect.AddComponent<FadingLight>().life = life;
            effect.AddComponent<EffectComponent>().applyScale = false;
            var vfx = effect.AddComponent<VFXAttributes>();
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            vfx.vfxIntensity = VFXAttributes.VFXIntensity.Medium;
            // The extra 1.5 s lets spouts and flames born late finish before the effect is
            // destroyed.
            effect.AddComponent<DestroyOnTimer>().duration = life + 1.5f;
            Modules.Content.CreateAndAddEffectDef(effect);

            // This stays null when the fire material is missing, so callers must handle a null
            // effect.
            magmaCleftEffect = effect;
            Log.Info($"Magma Cleft effect: a {len} m crack, " +
                     $"{FireAxeSkills.magmaCleftSpouts} magma spouts");
        }

        // the rock slab rising out of the cleft, with flames licking up around it once risen
        private static void AddRock(Transform parent, float life)
        {
            var material = ElementalistModel.PlainMaterial("matElementalistCleftRock");
            if (!material)
            {
                Log.Error("Magma Cleft: no material for the rock, so no rock");
                return;
            }
            material.SetColor("_Color", FireAxeSkills.magmaCleftRockColor);
            if (material.HasProperty("_Smoothness"))
                material.SetFloat("_Smoothness", 0.1f);

            var obj = new GameObject("CleftRock");
            obj.transform.SetParent(parent, false);
            obj.AddComponent<MeshFilter>().sharedMesh = RockMesh();
            obj.AddComponent<MeshRenderer>().sharedMaterial = material;
            var rock = obj.AddComponent<CleftRock>();
            rock.life = life;
            rock.scale = new Vector3(FireAxeSkills.magmaCleftRockWidth,
                FireAxeSkills.magmaCleftRockHeight, FireAxeSkills.magmaCleftCrackLength);

            var flames = Flames(parent, "RockFlames", 0.7f, FireAxeSkills.magmaCleftRockFlameSize, 0.5f, 400);
            // The flames start near the rock's top, at 0.9 of its height.
            flames.transform.localPosition = new Vector3(0f, FireAxeSkills.magmaCleftRockHeight * 0.9f, 0f);
            var main = flames.main;
            main.loop = false;
            main.duration = life * 0.9f;
            // The flames start only once the rock has finished rising.
            main.startDelay = FireAxeSkills.magmaCleftRockRise;            // once the rock is up
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var emit = flames.emission;
            // An 8 m cleft with a rockFlames of 20 gives 80/s.
            emit.rateOverTime = FireAxeSkills.magmaCleftRockFlames * FireAxeSkills.magmaCleftCrackLength / 2f;
            var shape = flames.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(FireAxeSkills.magmaCleftRockWidth * 0.3f,
                FireAxeSkills.magmaCleftCrackLength * 0.85f, 0.05f);
            shape.rotation = new Vector3(-90f, 0f, 0f);
            var velocity = flames.velocityOverLifetime;
            velocity.enabled = true;
            velocity.space = ParticleSystemSimulationSpace.World;
            velocity.x = new ParticleSystem.MinMaxCurve(0f, 0f);
            velocity.y = new ParticleSystem.MinMaxCurve(1.5f, 3f);
            velocity.z = new ParticleSystem.MinMaxCurve(0f, 0f);
        }

        // the displaced strip as a mesh: rows along the cleft, each a half-ring cross-section
        // (bulged up, tapered toward both ends) with its points crumpled at random - built once
        private static Mesh RockMesh()
        {
            // This one mesh is shared by every rock, so it must not be edited per instance.
            if (rockMesh) return rockMesh;

            const int rows = 24;      // along the cleft
            const int columns = 10;   // around the cross-section
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            // The fixed seed gives the same crumple every run.
            var random = new System.Random(7);   // the same crumple every time
            for (int row = 0; row <= rows; row++)
            {
                // z runs -0.5 to 0.5, and x spans -0.5 to 0.5. The mesh is unit-sized, so the
                // rock's scale gives its width, height and length directly.
                float z = row / (float)rows - 0.5f;
                // The taper is 1 along most of the slab and drops to 0 only near the ends. At z =
                // 0.25, |2z|^6 = 0.016, so the taper is about 0.99.
                float taper = Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow(Mathf.Abs(2f * z), 6f)));
                for (int column = 0; column <= columns; column++)
                {
                    float angle = Mathf.PI * column / columns;
                    // The end rows take a fixed 0.6 and draw no random number. The seeded sequence
                    // therefore covers only the inner rows.
                    float crumple = row == 0 || row == rows
                        ? 0.6f
                        : 0.85f + 0.3f * (float)random.NextDouble();
                    // With the taper at 0, the ends keep a half-width of 0.15 instead of pinching
                    // to a point.
                    float x = Mathf.Cos(angle) * 0.5f * (taper * crumple + (1f - taper) * 0.3f);
                    // Across each row the height runs from -0.25 at the sides to 1 at the top. The
                    // slab is one unit tall and sinks a quarter below the ground at its edges.
                    float y = (Mathf.Sin(angle) * 1.25f - 0.25f) * taper * crumple;
                    vertices.Add(new Vector3(x, y, z));
                }
            }
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    // Each row holds columns + 1 vertices. a and b are on this row, and c and d
                    // are the same columns on the next row. Each cell becomes two triangles.
                    int a = row * (columns + 1) + column;
                    int b = a + 1;
                    int c = a + columns + 1;
                    int d = c + 1;
                    triangles.Add(a);
                    triangles.Add(b);
                    triangles.Add(c);
                    triangles.Add(b);
                    triangles.Add(d);
                    triangles.Add(c);
                }
            }
            rockMesh = new Mesh { name = "ElementalistCleftRock" };
            rockMesh.SetVertices(vertices);
            rockMesh.SetTriangles(triangles, 0);
            rockMesh.RecalculateNormals();
            rockMesh.RecalculateBounds();
            return rockMesh;
        }

        // the rock rising out of the ground, then sinking back as the cleft ends
        public class CleftRock : MonoBehaviour
        {
            public float life = 2.5f;
            public Vector3 scale = Vector3.one;

            private float age;

            /// <summary>
            /// Re-enabling restarts the rise from nothing.
            /// </summary>
            private void OnEnable() { age = 0f; Apply(); }
            private void Update() { age += Time.deltaTime; Apply(); }

            private void Apply()
            {
                // The floor stops a zero rise time from dividing by zero.
                float rise = Mathf.Clamp01(age / Mathf.Max(0.01f, FireAxeSkills.magmaCleftRockRise));
                float fade = Mathf.Clamp01((life - age) / 0.25f);
                // The rise eases out as 1 - (1 - r)^2, so half the rise time gives 0.75 of the
                // height. Taking the min with the fade sinks it over the last 0.25 s of life.
                float progress = Mathf.Min(1f - (1f - rise) * (1f - rise), fade);
                // The height never reaches exactly zero, which would make a degenerate scale.
                transform.localScale = new Vector3(scale.x, Mathf.Max(0.001f, scale.y * progress), scale.z);
            }
        } // end CleftRock

        // a light settling down - dying over its life, flickering as it goes,
        // so it reads as flames dying
        public class FadingLight : MonoBehaviour
        {
            public float life = 1f;
            private Light glow;
            private float start;
            private float age;
            /// <summary>
            /// The peak is whatever intensity the light has at Start, so set it before the first
            /// frame.
            /// </summary>
            private void Start() { glow = GetComponentInChildren<Light>(); start = glow ? glow.intensity : 0f; }
            private void Update()
            {
                age += Time.deltaTime;
                // The flicker runs between 0.85 and 1 of the fading level, about four times a
                // second (25 rad/s). The clamp holds it at zero once the age passes the life.
                if (glow) glow.intensity = start * Mathf.Clamp01(1f - age / life) * (0.85f + 0.15f * Mathf.Sin(age * 25f));
            }
        } // end FadingLight

        // --- Deflagrating Strike's fiery Weak ---

        // while the victim is deflagrated, its Weak effect is swapped for the fiery one
        // just for this call
        private static void CharacterBody_UpdateAllTemporaryVisualEffects(
            On.RoR2.CharacterBody.orig_UpdateAllTemporaryVisualEffects orig, CharacterBody self)
        {
            var weak = CharacterBody.AssetReferences.weakTempEffectPrefab;
            // Outside a deflagrated body, or with any needed asset missing, the game's own path
            // runs untouched.
            if (!self || !weak || !FireAxeSkills.deflagratedBuff || !self.HasBuff(FireAxeSkills.deflagratedBuff))
            {
                orig(self);
                return;
            }
            var fiery = FieryWeak(weak);
            if (!fiery)
            {
                orig(self);
                return;
            }
            // the game's own Weak effect, already on the body, gives way to ours
            var current = self.weakTempEffectInstance;
            // The tag tells our instance from the game's. Ours is kept from frame to frame, and
            // only the plain Weak is torn down so that orig spawns the fiery one in its place.
            if (current && !current.GetComponent<FieryWeakTag>())
            {
                UnityEngine.Object.Destroy(current.gameObject);
                // Clearing the field lets orig see no Weak instance and create one from the
                // swapped prefab.
                self.weakTempEffectInstance = null;
            }
            // The static prefab is swapped only while orig runs. The finally puts the game's
            // prefab back even if orig throws, so other bodies never get the fiery copy.
            CharacterBody.AssetReferences.weakTempEffectPrefab = fiery;
            try
            {
                orig(self);
            }
            finally
            {
                CharacterBody.AssetReferences.weakTempEffectPrefab = weak;
            }
        }

        // while a deflagrated body is Weak, its white Weak skin is swapped for the fiery one
        private static void CharacterModel_UpdateOverlays(
            On.RoR2.CharacterModel.orig_UpdateOverlays orig, CharacterModel self)
        {
            var body = self ? self.body : null;
            // Only a body that has both the deflagrated buff and Weak gets the fiery skin.
            bool fiery = body && FireAxeSkills.deflagratedBuff
                && body.HasBuff(FireAxeSkills.deflagratedBuff) && body.HasBuff(RoR2Content.Buffs.Weak);
            // forceUpdate is set only when a model enters or leaves the fiery set. Steady frames
            // do not rebuild overlays.
            if (fiery != fieryOverlay.Contains(self))
            {
                // the overlays must be rebuilt whenever the skin changes
                self.forceUpdate = true;
                if (fiery)
                {
                    // Destroyed models compare false to Unity, so they are pruned before each add.
                    // Otherwise the set would keep every model that died while fiery.
                    fieryOverlay.RemoveWhere(m => !m);
                    fieryOverlay.Add(self);
                }
                else
                {
                    fieryOverlay.Remove(self);
                }
            }
            var weak = CharacterModel.weakMaterial;
            var overlay = fiery ? FieryWeakOverlay(weak) : null;
            if (!overlay)
            {
                orig(self);
                return;
            }
            // The shared static weakMaterial is swapped for this model's call only, and the
            // finally restores it.
            CharacterModel.weakMaterial = overlay;
            try
            {
                orig(self);
            }
            finally
            {
                CharacterModel.weakMaterial = weak;
            }
        }

        // FieryWeakOverlay - the game's heat overlay if it has one; otherwise the white
        // "Weak" skin recoloured orange, with the fire material's ramp where both take one
        private static Material FieryWeakOverlay(Material weak)
        {
            // Only a non-null result is cached. If neither source material exists, this returns
            // null on every call, and the hook then runs orig unchanged.
            if (fieryWeakOverlay) return fieryWeakOverlay;

            // The game's heat material is preferred whenever it exists.
            if (CharacterModel.yesChefHeatMaterial)
            {
                fieryWeakOverlay = CharacterModel.yesChefHeatMaterial;
            }
            else if (weak)
            {
                // This copies the game's material, so the plain Weak overlay elsewhere keeps its
                // look.
                var material = new Material(weak);
                foreach (var property in new[] { "_TintColor", "_Color" })
                {
                    if (material.HasProperty(property))
                        material.SetColor(property,
                            new Color(orange.r, orange.g, orange.b, material.GetColor(property).a));
                }
                var fire = ElementalistModel.FireMaterial;
                if (fire && fire.HasProperty("_RemapTex") && material.HasProperty("_RemapTex"))
                    material.SetTexture("_RemapTex", fire.GetTexture("_RemapTex"));
                fieryWeakOverlay = material;
            }
            if (fieryWeakOverlay)
                Log.Info("Deflagrating Strike's fiery Weak overlay: " + fieryWeakOverlay.name);
            return fieryWeakOverlay;
        }

        // FieryWeakEffect - a copy of the game's own Weak effect:
        //  - recoloured into fire: start colours and colour ramps go flame orange-yellow,
        //    material tints go orange (their alpha kept), and the fire material's ramp is
        //    put on any material that takes one
        //  - with a cloud of flames rising off the victim
        private static GameObject FieryWeak(GameObject weak)
        {
            // The clone is built once and shared by every deflagrated body.
            if (fieryWeakEffect) return fieryWeakEffect;

            var fire = ElementalistModel.FireMaterial;
            var effect = PrefabAPI.InstantiateClone(weak, "ElementalistDeflagratedEffect", false);
            effect.AddComponent<FieryWeakTag>();
            int systems = 0;
            int materials = 0;
            var ramp = fire && fire.HasProperty("_RemapTex") ? fire.GetTexture("_RemapTex") : null;

            foreach (var ps in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = ps.main;
                main.startColor = new ParticleSystem.MinMaxGradient(hot, orange);
                var color = ps.colorOverLifetime;
                if (color.enabled)
                    color.color = new ParticleSystem.MinMaxGradient(FireColors());
                systems++;
            }

            foreach (var renderer in effect.GetComponentsInChildren<Renderer>(true))
            {
                var shared = renderer.sharedMaterials;
                for (int i = 0; i < shared.Length; i++)
                {
                    if (!shared[i]) continue;
                    // Each material is copied so the game's own Weak prefab keeps its colours.
                    var material = new Material(shared[i]);
                    foreach (var property in new[] { "_TintColor", "_Color" })
                    {
                        if (material.HasProperty(property))
                            material.SetColor(property,
                                new Color(orange.r, orange.g, orange.b, material.GetColor(property).a));
                    }
                    if (ramp && material.HasProperty("_RemapTex"))
                        material.SetTexture("_RemapTex", ramp);
                    shared[i] = material;
                    materials++;
                }
                renderer.sharedMaterials = shared;
            }

            var temporary = effect.GetComponent<TemporaryVisualEffect>();
            // The flames sit on the effect's visual transform when it has one, else on its root.
            var anchor = temporary && temporary.visualTransform ? temporary.visualTransform : effect.transform;
            if (fire)
            {
                var flames = Flames(anchor, "DeflagratedFlames", 0.7f, 0.35f, 0.4f, 300);
                var main = flames.main;
                main.loop = true;
                main.duration = 1f;
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                var emit = flames.emission;
                emit.rateOverTime = FireAxeSkills.deflagratedFlames;
                var shape = flames.shape;
                shape.shapeType = ParticleSystemShapeType.Sphere;
                shape.radius = 0.6f;
                shape.radiusThickness = 0.3f;
                var velocity = flames.velocityOverLifetime;
                velocity.enabled = true;
                velocity.space = ParticleSystemSimulationSpace.World;
                velocity.x = new ParticleSystem.MinMaxCurve(0f, 0f);
                velocity.y = new ParticleSystem.MinMaxCurve(1f, 2f);
                velocity.z = new ParticleSystem.MinMaxCurve(0f, 0f);
                // Flames() left the system stopped, so it is started here to loop on the clone.
                flames.Play();
            }

            Log.Info($"Deflagrating Strike's fiery Weak: the game's {weak.name} recoloured " +
                     $"({systems} particle systems, {materials} materials, " +
                     "fire ramp " + (ramp ? ramp.name : "none") + ") with flames");
            fieryWeakEffect = effect;
            return effect;
        }

        // a tag so the UpdateAllTemporaryVisualEffects hook knows the effect it sees is
        // ours, and not the game's Weak, which it swaps
        public class FieryWeakTag : MonoBehaviour
        {
        }

        // --- the Executioner's looks ---

        public static void ExecutionerLooks(CharacterBody body, Transform model)
        {
            if (!body) return;
            SolarFlareAura.Begin(body, model, FireAxeSkills.executionerAuraParticleSize, FireAxeSkills.executionerBuff);
            ExecutionerSkull.Spawn(body);
        }

        // the Executioner's icon, as points - one per opaque pixel, sampled at about 48
        // across. Point order is the icon's rows.
        public static Vector3[] SkullPoints()
        {
            if (skullPoints != null) return skullPoints;

            if (!skullTexture)
                skullTexture = ElementalistIcons.LoadTexture("Buffs/texSuperheatedExecutioner.png", null) as Texture2D;
            // Nothing is cached on failure, so each later call tries the load again.
            if (!skullTexture) return null;

            var points = new List<Vector3>();
            int width = skullTexture.width;
            int height = skullTexture.height;
            // The step is width / 48 in whole pixels. A 128-wide icon gives a step of 2 (64
            // samples across), and a 256-wide one gives 5 (52 across).
            int step = Mathf.Max(1, width / 48);
            // GetPixels32 needs a CPU-readable texture.
            var pixels = skullTexture.GetPixels32();
            for (int y = 0; y < height; y += step)
            {
                for (int x = 0; x < width; x += step)
                {
                    if (pixels[y * width + x].a > 128)
                        points.Add(new Vector3((float)x / width - 0.5f, (float)y / height - 0.5f, 0f));
                }
            }
            skullPoints = points.ToArray();
            Log.Info($"Executioner skull: {points.Count} points from a {width}x{height} icon");
            return skullPoints;
        }

        // a skull of fire over the caster, drawn from the Executioner's icon
        public class ExecutionerSkull : MonoBehaviour
        {
            private CharacterBody body;
            private ParticleSystem flames;
            private float age;
            private ParticleSystem licks;
            private Vector3[] points;
            private float owed;
            private float owedLicks;

            // the skull: flames started at random points of the icon, so the skull
            // keeps re-tracing as it burns - with a second, random-point cloud
            // licking up off it to sell the flicker
            public static void Spawn(CharacterBody body)
            {
                var points = FireAxeVisuals.SkullPoints();
                // Without points or the fire material, no skull is spawned at all.
                if (points == null || points.Length == 0 || !ElementalistModel.FireMaterial)
                {
                    Log.Error("Executioner skull: no skull shape or fire material");
                    return;
                }

                var obj = new GameObject("ElementalistExecutionerSkull");
                var skull = obj.AddComponent<ExecutionerSkull>();
                skull.body = body;
                skull.points = points;

                // Speed 0 and a rate of 0 leave all placement to Emit(). 6000 allows for a high
                // point rate.
                skull.flames = FireAxeVisuals.Flames(obj.transform, "SkullFlames", 0.3f, 0.07f, 0f, 6000);
                var flamesMain = skull.flames.main;
                flamesMain.loop = true;
                flamesMain.simulationSpace = ParticleSystemSimulationSpace.Local; // they stay on the skull
                var flamesEmission = skull.flames.emission;
                flamesEmission.rateOverTime = 0f;                              // Emit() drives it
                var flamesVelocity = skull.flames.velocityOverLifetime;
                flamesVelocity.enabled = true;
                flamesVelocity.space = ParticleSystemSimulationSpace.Local;
                flamesVelocity.x = new ParticleSystem.MinMaxCurve(0f, 0f);
                flamesVelocity.y = new ParticleSystem.MinMaxCurve(0.05f, 0.15f); // licking upward
                flamesVelocity.z = new ParticleSystem.MinMaxCurve(0f, 0f);

                skull.licks = FireAxeVisuals.Flames(obj.transform, "SkullLicks", 0.5f, 0.3f, 0f, 400);
                var licksMain = skull.licks.main;
                licksMain.loop = true;
                licksMain.simulationSpace = ParticleSystemSimulationSpace.World; // left behind as it moves
                var licksEmission = skull.licks.emission;
                licksEmission.rateOverTime = 0f;
                var licksVelocity = skull.licks.velocityOverLifetime;
                licksVelocity.enabled = true;
                licksVelocity.space = ParticleSystemSimulationSpace.World;    // straight up
                licksVelocity.x = new ParticleSystem.MinMaxCurve(0f, 0f);
                licksVelocity.y = new ParticleSystem.MinMaxCurve(1f, 2f);
                licksVelocity.z = new ParticleSystem.MinMaxCurve(0f, 0f);

                var lit = new GameObject("SkullLight");
                lit.transform.SetParent(obj.transform, false);
                var light = lit.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(1f, 0.45f, 0.12f);
                light.range = 6f;
                light.intensity = 4f;
                light.shadows = LightShadows.None;
                obj.AddComponent<FadingLight>().life = FireAxeSkills.executionerSkullDuration;

                // Placing before Play keeps the first particles from appearing at the origin.
                skull.Place();
                skull.flames.Play();
                skull.licks.Play();
            }

            private void Emit()
            {
                if (age >= FireAxeSkills.executionerSkullDuration || points == null) return;
                // Fractional particles carry over between frames. With 500 points and a rate of 2,
                // that is 1000/s, or about 16.7 per frame at 60 fps, with the remainder owed to
                // the next frame.
                owed += points.Length * FireAxeSkills.executionerSkullPointRate * Time.deltaTime;
                var flameParams = new ParticleSystem.EmitParams { applyShapeToPosition = false };
                while (owed >= 1f)
                {
                    // The flames simulate in local space, so the icon's own coordinates place them
                    // on the skull. Since applyShapeToPosition is false, the emitter shape adds no
                    // offset.
                    flameParams.position = points[UnityEngine.Random.Range(0, points.Length)];
                    flames.Emit(flameParams, 1);
                    owed--;
                }
                owedLicks += FireAxeSkills.executionerSkullFlames * Time.deltaTime;
                var lickParams = new ParticleSystem.EmitParams { applyShapeToPosition = false };
                while (owedLicks >= 1f)
                {
                    // The licks simulate in world space, so each point is moved into world space
                    // first.
                    lickParams.position = transform.TransformPoint(points[UnityEngine.Random.Range(0, points.Length)]);
                    licks.Emit(lickParams, 1);
                    owedLicks--;
                }
            }

            // over their head, turned toward the camera, rising a little over its life
            private void Place()
            {
                if (body)
                {
                    // This is the capsule's top, or 1 m over the core for a body without a motor.
                    // If the body is gone, the skull stays where it last was.
                    float over = body.corePosition.y
                        + (body.characterMotor ? body.characterMotor.capsuleHeight * 0.5f : 1f);
                    float rise = FireAxeSkills.executionerSkullRise
                        * Mathf.Clamp01(age / FireAxeSkills.executionerSkullDuration);
                    transform.position = new Vector3(body.corePosition.x,
                        over + FireAxeSkills.executionerSkullHeight + rise, body.corePosition.z);
                }
                var cam = Camera.main;
                if (cam)
                {
                    Vector3 flat = cam.transform.position - transform.position;
                    flat.y = 0f;   // it only turns about the vertical
                    // The guard skips the turn when the camera is straight above, where the flat
                    // vector is nearly zero.
                    if (flat.sqrMagnitude > 0.0001f)
                        transform.rotation = Quaternion.LookRotation(-flat.normalized, Vector3.up);
                }
                // it grows in quickly, then shrinks slightly over the rest of its life
                float time = age / FireAxeSkills.executionerSkullDuration;
                // Size ramps from 0.6 to 1 over the first 15% of life, then to 0.85 at the end. At
                // time 0.075 the factor is 0.8. After the duration, Lerp clamps it at 0.85.
                var size = FireAxeSkills.executionerSkullSize
                    * (time < 0.15f ? Mathf.Lerp(0.6f, 1f, time / 0.15f)
                                    : Mathf.Lerp(1f, 0.85f, (time - 0.15f) / 0.85f));
                transform.localScale = Vector3.one * size;
            }

            private void LateUpdate()
            {
                // LateUpdate runs after the body has moved this frame, so the skull does not trail
                // a frame behind.
                age += Time.deltaTime;
                Place();
                Emit();
                // Emission stops at the skull's duration. The extra 0.6 s outlasts the longest
                // licks (0.5 s) and flames (0.3 s), so none are cut off.
                if (age >= FireAxeSkills.executionerSkullDuration + 0.6f) Destroy(gameObject);
            }
        } // end ExecutionerSkull
    }
}
