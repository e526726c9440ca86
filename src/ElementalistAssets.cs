/*
 * Builds the survivor's shared visual and projectile assets once at load and keeps them in static
 * fields for skills to read. Init stores the asset bundle and registers the hit sound. It then
 * creates the effects before the projectiles, because the bomb projectile points at the explosion
 * effect. The Burning Blade swing is a recoloured clone of the loaded sword swing, with a burst of
 * fire particles laid over its trail mesh. Both upright swings are clones of that Burning Blade
 * effect, so a missing base swing leaves all three null. SpawnUprightSwing places such an effect
 * in the world at runtime.
 */
using RoR2;
using RoR2.Projectile;
using ElementalistMod.Modules;
using UnityEngine;
using R2API;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword;

namespace ElementalistMod.Survivors.Elementalist
{
    public static class ElementalistAssets
    {
        // particle effects
        public static GameObject swordSwingEffect;
        public static GameObject swordHitImpactEffect;
        public static GameObject bombExplosionEffect;

        public static NetworkSoundEventDef swordHitSoundEvent;

        public static GameObject bombProjectilePrefab;

        /// <summary>
        /// Set by Init and read by every loader below, so Init must run before any of them.
        /// </summary>
        private static AssetBundle _assetBundle;

        public static GameObject burningBladeSwingEffect;
        public static GameObject flourishCleaveSwingEffect;
        public static GameObject uppercutSwingEffect;

        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;

            swordHitSoundEvent = Content.CreateAndAddNetworkSoundEventDef("HenrySwordHit");

            // Effects come before projectiles: CreateBombProjectile copies bombExplosionEffect
            // into the impact explosion, and that field would still be null if the order were
            // swapped.
            CreateEffects();
            CreateProjectiles();
        }

        #region effects
        private static void CreateEffects()
        {
            CreateBombExplosionEffect();
            // sword effects
            swordSwingEffect = Asset.LoadEffect(_assetBundle, "HenrySwordSwingEffect", true);
            swordHitImpactEffect = Asset.LoadEffect(_assetBundle, "ImpactHenrySlash", "", false);

            // Order matters here. The Burning Blade effect must exist before the two upright
            // swings, which clone it and return null without it. The uppercut reuses the flourish
            // roll negated, so it leans the mirrored way.
            CreateBurningBladeSwingEffect();
            CreateFlourishCleaveSwingEffect();
            uppercutSwingEffect = MakeUprightSwing("ElementalistUppercutSwingEffect", -FireSwordSkills.fieryFlourishCleaveEffectRoll);
        }

        private static void CreateBurningBladeSwingEffect()
        {
            // Without the loaded base swing there is nothing to clone. burningBladeSwingEffect
            // then stays null, and so do both upright swings.
            if (!swordSwingEffect) return;

            // The false keeps the clone out of network registration; it is registered as an effect
            // def at the end instead.
            GameObject effect = PrefabAPI.InstantiateClone(swordSwingEffect, "ElementalistBurningBladeSwingEffect", false);

            // the arc wears the Burning Blade's colours: hot white-yellow core, orange, then deep red as it fades
            Gradient flameArc = new Gradient();
            flameArc.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(1f, 0.92f, 0.5f), 0f),
                    new GradientColorKey(new Color(1f, 0.5f, 0.1f), 0.35f),
                    new GradientColorKey(new Color(0.75f, 0.1f, 0.02f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0.9f, 0.5f),
                    new GradientAlphaKey(0f, 1f)
                });

            // remember the trail's mesh so the flames can ride along it
            ParticleSystem trailParticles = null;
            Mesh trailMesh = null;
            // The true argument includes inactive children. Every particle system gets a flat
            // orange start colour, tinted over its life by the flame gradient. Alongside this, the
            // first system drawn as a mesh with a mesh assigned is kept as the trail, and the
            // !trailMesh check stops later matches from replacing it.
            foreach (ParticleSystem particles in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                var particleMain = particles.main;
                particleMain.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.6f, 0.15f));

                var color = particles.colorOverLifetime;
                color.enabled = true;
                color.color = new ParticleSystem.MinMaxGradient(flameArc);

                ParticleSystemRenderer renderer = particles.GetComponent<ParticleSystemRenderer>();
                if (renderer && renderer.renderMode == ParticleSystemRenderMode.Mesh && renderer.mesh && !trailMesh)
                {
                    trailParticles = particles;
                    trailMesh = renderer.mesh;
                }
            }

            Material fireMaterial = ElementalistModel.FireMaterial;
            // Flames are added only when a trail, its mesh and the fire material all exist.
            // Otherwise the effect still registers with just the recoloured arc, and an error is
            // logged.
            if (trailParticles && trailMesh && fireMaterial)
            {
                var trailMain = trailParticles.main;
                // The trail mesh is drawn at the particle's start size, so that size is reused to
                // scale the emission shape to match. When sizes are per-axis only the x size is
                // taken, and only the constant part of the curve is read.
                float meshScale = trailMain.startSize3D ? trailMain.startSizeX.constant : trailMain.startSize.constant;

                GameObject flameObject = new GameObject("BurningBladeFlames");
                // Parented under the trail with local coordinates kept, so it inherits the trail's
                // placement inside the prefab.
                flameObject.transform.SetParent(trailParticles.transform, false);

                ParticleSystem flames = flameObject.AddComponent<ParticleSystem>();
                // The freshly added system is stopped and cleared so that its main-module
                // settings, duration among them, are changed on an idle system.
                flames.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

                var flameMain = flames.main;
                flameMain.loop = false;
                flameMain.playOnAwake = true;
                // just long enough to cover the swing clip
                flameMain.duration = 0.15f;
                float life = FireSwordSkills.burningBladeSwingFlameLife;
                // Each flame lives between 0.6 and 1.3 times the configured life; a life of 0.5
                // gives 0.3 to 0.65 seconds. Size below spreads the same way, from 0.6 to 1.4
                // times.
                flameMain.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.6f, life * 1.3f);
                flameMain.startSpeed = new ParticleSystem.MinMaxCurve(0f, 0.6f);
                float size = FireSwordSkills.burningBladeSwingFlameSize;
                flameMain.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f, size * 1.4f);
                flameMain.startRotation = new ParticleSystem.MinMaxCurve(0f, 2f * Mathf.PI);
                flameMain.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.85f, 0.35f), new Color(1f, 0.5f, 0.1f));
                // flames hang where they spawned while the swing clip sweeps through, so they streak
                flameMain.simulationSpace = ParticleSystemSimulationSpace.World;
                flameMain.maxParticles = 200;

                var flameEmission = flames.emission;
                flameEmission.rateOverTime = 0f;
                // There is no steady rate: every flame comes from one burst at time zero, with its
                // count cast to short for the Burst constructor.
                flameEmission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)FireSwordSkills.burningBladeSwingFlames) });

                // spread across the trail's mesh
                var flameShape = flames.shape;
                flameShape.shapeType = ParticleSystemShapeType.Mesh;
                flameShape.mesh = trailMesh;
                flameShape.meshShapeType = ParticleSystemMeshShapeType.Triangle;
                // Scaling the shape by the trail's size makes the spawn points cover the mesh as
                // it is drawn rather than at the mesh's raw size.
                flameShape.scale = Vector3.one * meshScale;

                // gently rise and shrink as they fade
                var flameVelocity = flames.velocityOverLifetime;
                flameVelocity.enabled = true;
                flameVelocity.space = ParticleSystemSimulationSpace.World;
                flameVelocity.x = new ParticleSystem.MinMaxCurve(0f, 0f);
                // Only the vertical component moves, between 60% and 100% of the configured rise.
                // It runs in world space, so flames rise straight up whatever the swing's
                // orientation.
                flameVelocity.y = new ParticleSystem.MinMaxCurve(FireSwordSkills.burningBladeSwingFlameRise * 0.6f, FireSwordSkills.burningBladeSwingFlameRise);
                flameVelocity.z = new ParticleSystem.MinMaxCurve(0f, 0f);

                var flameSize = flames.sizeOverLifetime;
                flameSize.enabled = true;
                // Size starts at 70%, reaches full size a fifth of the way through life, then
                // shrinks to nothing.
                flameSize.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                    new Keyframe(0f, 0.7f),
                    new Keyframe(0.2f, 1f),
                    new Keyframe(1f, 0f)));

                // flare in, then burn down the Burning Blade's own colours
                var flameColor = flames.colorOverLifetime;
                flameColor.enabled = true;
                Gradient flameArcColors = new Gradient();
                // Alpha starts at zero and reaches full at 10% of life, so each flame fades in
                // rather than popping.
                flameArcColors.SetKeys(
                    new[]
                    {
                        new GradientColorKey(new Color(1f, 0.9f, 0.4f), 0f),
                        new GradientColorKey(new Color(1f, 0.45f, 0.08f), 0.45f),
                        new GradientColorKey(new Color(0.8f, 0.12f, 0.03f), 1f)
                    },
                    new[]
                    {
                        new GradientAlphaKey(0f, 0f),
                        new GradientAlphaKey(1f, 0.1f),
                        new GradientAlphaKey(0.8f, 0.6f),
                        new GradientAlphaKey(0f, 1f)
                    });
                flameColor.color = new ParticleSystem.MinMaxGradient(flameArcColors);

                // Adding a ParticleSystem brings its renderer along, so the renderer is fetched
                // here rather than added.
                ParticleSystemRenderer flameRenderer = flameObject.GetComponent<ParticleSystemRenderer>();
                flameRenderer.sharedMaterial = fireMaterial;
                flameRenderer.renderMode = ParticleSystemRenderMode.Billboard;
                Log.Info($"Burning Blade swing effect: flames over the trail's mesh {trailMesh.name} ({trailMesh.vertexCount} vertices, bounds {trailMesh.bounds.size}) at size {meshScale} on {trailParticles.name}");
            }
            else Log.Error($"Burning Blade swing effect: no flames (trail {(trailParticles ? trailParticles.name : "none")}, mesh {(trailMesh ? trailMesh.name : "none")}, fire material {(fireMaterial ? fireMaterial.name : "none")}); it's only the coloured arc");

            // Registered whether or not flames were added, so the field is set for any loaded base
            // swing.
            Content.CreateAndAddEffectDef(effect);
            burningBladeSwingEffect = effect;
        }

        private static void CreateFlourishCleaveSwingEffect()
        {
            // upright in world space, not leaned like the drawn sword: the slam windup faces the Elementalist and rides the aim
            flourishCleaveSwingEffect = MakeUprightSwing("ElementalistFlourishCleaveSwingEffect", FireSwordSkills.fieryFlourishCleaveEffectRoll);
        }

        /// <summary>
        /// Returns null when the Burning Blade effect is missing, so anything reading the stored
        /// fields must cope with null; SpawnUprightSwing does.
        /// </summary>
        private static GameObject MakeUprightSwing(string name, float rollDegrees)
        {
            if (!burningBladeSwingEffect) return null;

            // the clone sticks straight out in its own space; tilt the whole effect to whatever the cast needs
            GameObject effect = PrefabAPI.InstantiateClone(burningBladeSwingEffect, name, false);
            // The children are copied to a list first, because reparenting them while enumerating
            // effect.transform would change the collection being walked.
            var kids = new System.Collections.Generic.List<Transform>();
            foreach (Transform kid in effect.transform) kids.Add(kid);
            Transform rig = new GameObject("Upright").transform;
            rig.SetParent(effect.transform, false);
            foreach (Transform kid in kids) kid.SetParent(rig, false);
            // Rolls the whole rig about its local forward axis. The uppercut passes the flourish
            // roll negated, so the two swings lean opposite ways.
            rig.localRotation = Quaternion.AngleAxis(rollDegrees, Vector3.forward);

            // the flames came cloned off the drawn sword's arc and stay that size without this
            float scale = FireSwordSkills.fieryFlourishCleaveEffectScale;
            // The flame burst is found by the name given in CreateBurningBladeSwingEffect. It
            // spawns over a mesh shape, so its shape is scaled. Every other system grows through
            // its start-size multipliers, per axis when sizes are 3D.
            foreach (ParticleSystem particles in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (particles.name == "BurningBladeFlames")
                {
                    var shape = particles.shape;
                    shape.scale *= scale;
                    continue;
                }
                var main = particles.main;
                if (main.startSize3D)
                {
                    main.startSizeXMultiplier *= scale;
                    main.startSizeYMultiplier *= scale;
                    main.startSizeZMultiplier *= scale;
                }
                else main.startSizeMultiplier *= scale;
            }

            Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        // stands an effect up on the footing, squared to the aim: forward is the caller's problem, never assumed
        public static bool SpawnUprightSwing(GameObject effect, CharacterBody body, Vector3 forward, float height, float side, float ahead)
        {
            if (!effect || !body) return false;

            // Flattened to the horizontal so the effect stands upright. A near-vertical aim leaves
            // almost nothing, so below 0.0001 squared length world forward is used. Example: aim
            // (0,1,0) flattens to zero and falls back to (0,0,1), which gives right = (1,0,0).
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
            Vector3 right = Vector3.Cross(Vector3.up, forward);

            // Offsets are measured from the feet: height goes up, side along right, ahead along
            // forward. The final false spawns the effect without transmitting it.
            EffectManager.SpawnEffect(effect, new EffectData
            {
                origin = body.footPosition + Vector3.up * height + right * side + forward * ahead,
                rotation = Quaternion.LookRotation(forward, Vector3.up)
            }, false);
            return true;
        }

        private static void CreateBombExplosionEffect()
        {
            bombExplosionEffect = Asset.LoadEffect(_assetBundle, "BombExplosionEffect", "HenryBombExplosion", false);

            // A missing effect stays null, and the bomb then explodes with no impact effect.
            if (!bombExplosionEffect) return;

            // The shake reaches 200 units from the blast, decays over half a second and ignores
            // the effect's scale.
            ShakeEmitter shakeEmitter = bombExplosionEffect.AddComponent<ShakeEmitter>();
            shakeEmitter.amplitudeTimeDecay = true;
            shakeEmitter.duration = 0.5f;
            shakeEmitter.radius = 200f;
            shakeEmitter.scaleShakeRadiusWithLocalScale = false;

            shakeEmitter.wave = new Wave
            {
                amplitude = 1f,
                frequency = 40f,
                cycleOffset = 0f
            };
        }
        #endregion

        #region projectiles
        private static void CreateProjectiles()
        {
            CreateBombProjectile();
            // Registered after creation, so the content pack holds the fully configured prefab.
            Content.AddProjectilePrefab(bombProjectilePrefab);
        }

        private static void CreateBombProjectile()
        {
            bombProjectilePrefab = Asset.CloneProjectilePrefab("CommandoGrenadeProjectile", "ElementalistBombProjectile");

            // The grenade's own impact explosion is removed and a fresh one is added, so only the
            // settings below apply to the new component.
            UnityEngine.Object.Destroy(bombProjectilePrefab.GetComponent<ProjectileImpactExplosion>());
            ProjectileImpactExplosion bombImpactExplosion = bombProjectilePrefab.AddComponent<ProjectileImpactExplosion>();

            bombImpactExplosion.blastRadius = 16f;
            bombImpactExplosion.blastDamageCoefficient = 1f;
            bombImpactExplosion.falloffModel = BlastAttack.FalloffModel.None;
            // The bomb detonates on touching an enemy, or after 12 seconds at the latest.
            // timerAfterImpact with 0.1 seconds sets it off shortly after any impact.
            bombImpactExplosion.destroyOnEnemy = true;
            bombImpactExplosion.lifetime = 12f;
            bombImpactExplosion.impactEffect = bombExplosionEffect;
            bombImpactExplosion.lifetimeExpiredSound = Content.CreateAndAddNetworkSoundEventDef("HenryBombExplosion");
            bombImpactExplosion.timerAfterImpact = true;
            bombImpactExplosion.lifetimeAfterImpact = 0.1f;

            ProjectileController bombController = bombProjectilePrefab.GetComponent<ProjectileController>();

            // The bundle's ghost replaces the grenade's only when the bundle has one; otherwise
            // the cloned ghost stays. The inherited ghost address is cleared along with the swap.
            if (_assetBundle.LoadAsset<GameObject>("HenryBombGhost") != null)
            {
                bombController.ghostPrefab = Asset.CreateProjectileGhostPrefab(_assetBundle, "HenryBombGhost");
                bombController.ghostPrefabAddress = null;
            }

            // Clears the sound the cloned grenade plays on launch.
            bombController.startSound = "";
        }
        #endregion
    }
}
