using System.Linq;
using ElementalistMod.Survivors.Elementalist;
using ElementalistMod.Survivors.Elementalist.Components;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Axe;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ElementalistMod.Tests
{
    // V13–V27: the skills' effects, used through the start and read as they run.
    public class EffectVisualTests : GameTest
    {
        private const string Sword = "ElementalistInfernalSword";

        // Steps frame by frame until a live T (that matches) shows up, and returns it.
        private static T Await<T>(System.Func<T, bool> match = null) where T : Component
        {
            T found = null;
            while (!found)
            {
                Step(1f / 60f);
                found = Object.FindObjectsOfType<T>().FirstOrDefault(match ?? (_ => true));
            }
            return found;
        }

        private static void Tap(string button, float seconds)
        {
            Tap(button);
            Step(seconds);
        }

        // V13: Burning Blade's arc in fire colours with a one-shot flame burst over the trail; the upright swings
        // rolled ±90° and shrunk to 0.6.
        [Fact]
        public void V13_SwingEffects_FlameArcAndUprightSwings()
        {
            Respawn("InfernalSword", (Sword + "Primary", "ElementalistBurningBlade"), (Sword + "Secondary", "ElementalistSearingUppercut"));
            GameHost.SetAim(new Vector3(0f, 1f, 5f));
            Tap("primary", 0.2f);
            GameObject arc = Live("ElementalistBurningBladeSwingEffect").Single();
            ParticleSystem trail = arc.transform.Find("SwingTrail").GetComponent<ParticleSystem>();
            Assert.Equal(new Color(1f, 0.6f, 0.15f), trail.main.startColor.color);
            Assert.Equal(0.1f, trail.colorOverLifetime.color.gradient.Evaluate(1f).g, 4);
            ParticleSystem flames = trail.transform.Find("BurningBladeFlames").GetComponent<ParticleSystem>();
            Assert.Equal((200, 1, false), (flames.main.maxParticles, flames.emission.burstCount, flames.main.loop));
            Assert.Equal(0.27f, flames.main.startLifetime.constantMin, 4);
            Assert.Equal(0.585f, flames.main.startLifetime.constantMax, 4);
            Assert.Equal(0.21f, flames.main.startSize.constantMin, 4);
            Assert.Equal(0.49f, flames.main.startSize.constantMax, 4);
            Assert.Equal(1.2f, flames.velocityOverLifetime.y.constantMax, 4);
            // The engine rejects velocity axes in mixed modes, and the flames would not rise.
            Assert.Equal((ParticleSystemCurveMode.TwoConstants, ParticleSystemCurveMode.TwoConstants), (flames.velocityOverLifetime.x.mode, flames.velocityOverLifetime.z.mode));
            Step(1f);

            Tap("secondary", 0.1f);
            Transform upright = Live("ElementalistUppercutSwingEffect").Single().transform.Find("Upright");
            // Rolled about its forward: +90° turns its up to -x, -90° to +x.
            Assert.Equal(1f, (upright.localRotation * Vector3.up).x, 4);
            Assert.Equal(0.6f, upright.Find("SwingTrail").GetComponent<ParticleSystem>().main.startSize.constant, 4);
            Assert.Equal(0.6f, upright.Find("SwingTrail/BurningBladeFlames").GetComponent<ParticleSystem>().shape.scale.x, 4);
            Assert.Equal(-1f, (ElementalistAssets.flourishCleaveSwingEffect.transform.Find("Upright").localRotation * Vector3.up).x, 4);
            Step(2f);
        }

        // V14: the fire burst sized by its radius (Incinerating Vault's 8 m): counts ×8/3.5, sizes, light, shake, and
        // gone after 1.4 s.
        [Fact]
        public void V14_FireBurst_ScaledByRadius()
        {
            Respawn("ConflagrantAxe", ("ElementalistConflagrantAxeUtility", "ElementalistIncineratingVault"));
            Tap("utility", 0.05f);
            FireBurst burst = Object.FindObjectsOfType<FireBurst>().Single();
            Assert.Equal((160, 69), (burst.flames.particleCount, burst.embers.particleCount));
            Assert.Equal(3.6f, burst.flames.main.startSize.constantMax, 4);
            Assert.Equal(9.6f, burst.flash.main.startSize.constantMax, 4);
            Light light = burst.GetComponentInChildren<Light>();
            Assert.Equal(20f, light.range, 4);
            Assert.InRange(light.intensity, 3f, 6f);
            ShakeEmitter shake = burst.GetComponent<ShakeEmitter>();
            Assert.Equal((30f, 0.3f), (shake.radius, shake.duration));
            Step(0.5f);
            Assert.False(light.enabled);
            Step(1f);
            Assert.False(burst);
        }

        // V15: the rune drawn in over 0.2 s at the top of the leap, laid 0.04 m over the ground at 6 m, glowing 3 and
        // hidden after 2.8 s; the landing's rune whole at once, 0.06 m up, flaring from 9.
        [Fact]
        public void V15_InscriptionRune_DrawnGlowingBurningOut()
        {
            Respawn("InfernalSword", (Sword + "Secondary", "ElementalistIgnitedInscription"));
            Tap("secondary", 0f);
            GameObject rune = Await<Transform>(t => t.name.StartsWith("ElementalistInscriptionEffect")).gameObject;
            Assert.Equal(6f, rune.transform.localScale.x);
            MeshFilter strokes = rune.GetComponentInChildren<MeshFilter>();
            MeshRenderer renderer = rune.GetComponentInChildren<MeshRenderer>();
            int all = FireSwordSkills.inscriptionEffect.GetComponentInChildren<MeshFilter>().sharedMesh.triangles.Length;
            Assert.Equal(0, all % 6);
            Step(0.1f);
            Assert.InRange(strokes.mesh.triangles.Length, 1, all - 1);
            Assert.All(strokes.mesh.vertices, v => Assert.Equal(0.04f, strokes.transform.TransformPoint(v).y, 3));
            Step(0.2f);
            Assert.Equal(all, strokes.mesh.triangles.Length);
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            Assert.Equal(3f, block.GetFloat(Shader.PropertyToID("_EmPower")));

            GameObject landing = Live("ElementalistInscriptionEffect").Last();
            Assert.NotSame(rune, landing);
            MeshFilter landed = landing.GetComponentInChildren<MeshFilter>();
            Assert.Equal(all, landed.mesh.triangles.Length);
            Assert.Equal(0.06f, landed.transform.TransformPoint(landed.mesh.vertices[0]).y, 3);
            landing.GetComponentInChildren<MeshRenderer>().GetPropertyBlock(block);
            Assert.InRange(block.GetFloat(Shader.PropertyToID("_EmPower")), 3.1f, 9f);

            Step(2.2f);
            renderer.GetPropertyBlock(block);
            Assert.InRange(block.GetFloat(Shader.PropertyToID("_EmPower")), 0.01f, 2.9f);
            Assert.True(block.GetColor(Shader.PropertyToID("_Color")).r < 1f);
            Step(0.4f);
            Assert.False(renderer.enabled);
            Step(0.3f);
            Assert.False(rune);
        }

        // V16: the Thermal Vent ring racing out to 15 m in 0.35 s with 2500 flames/s and a light of 8, then gone.
        [Fact]
        public void V16_ThermalVentBurst()
        {
            Respawn("InfernalSword", (Sword + "Secondary", "ElementalistThermalVent"));
            Tap("secondary", 0.1f);
            ThermalVentSphere.Wave wave = Object.FindObjectsOfType<ThermalVentSphere.Wave>().Single();
            Vector3[] ring = wave.ring.GetComponent<MeshFilter>().sharedMesh.vertices;
            Assert.Equal(192, ring.Length);
            Assert.InRange(ring[0].magnitude, 5f, 14.9f);
            Assert.InRange(wave.flames.particleCount, 200, 400);
            Assert.InRange(wave.flash.intensity, 0.1f, 8f);
            Step(0.3f);
            Assert.False(wave.ring.enabled);
            Assert.False(wave.flash.enabled);
            Assert.Equal(15f, wave.ring.GetComponent<MeshFilter>().sharedMesh.bounds.extents.x, 1);
            Step(1f);
            Assert.False(wave);
        }

        // V17: the wave ghost's 150° arc mesh, 125 flames at once then 500/s, embers, its light; hidden in the hitbox view.
        [Fact]
        public void V17_BlazingWaveGhost_ArcFlamesLightHiddenInHitboxView()
        {
            Respawn("InfernalSword", (Sword + "Primary", "ElementalistBlazingBlast"));
            GameHost.SetAim(new Vector3(0f, 1f, 20f));
            GameHost.Press("primary");
            BlazingWaveGhost ghost = Await<BlazingWaveGhost>();
            GameHost.Release("primary");
            Mesh mesh = ghost.GetComponentInChildren<MeshFilter>().sharedMesh;
            Assert.Equal((164, 960), (mesh.vertexCount, mesh.triangles.Length));
            Assert.Equal(150f, ghost.arc);
            Assert.Equal((238, 110), (ghost.flames.main.maxParticles, ghost.embers.main.maxParticles));
            Assert.InRange(ghost.flames.particleCount, 125, 134);
            Step(0.1f);
            Assert.InRange(ghost.flames.particleCount, 170, 184);
            Assert.InRange(ghost.embers.particleCount, 5, 7);
            Light light = ghost.GetComponentInChildren<Light>();
            Assert.Equal((7.5f, 3f, true), (light.range, light.intensity, light.enabled));
            ElementalistHitboxView.Toggle();
            try
            {
                Step(1f / 60f);
                Assert.False(light.enabled);
                Assert.All(ghost.GetComponentsInChildren<Renderer>(true), r => Assert.False(r.enabled));
            }
            finally
            {
                ElementalistHitboxView.Toggle();
            }
            Step(1f / 60f);
            Assert.True(light.enabled);
        }

        // V18: the glow overlay for the dash and its linger; three fire trails on the core, 0.6 m × {1, 0.6, 0.25},
        // whiter toward the middle, opaque to 65 %; left behind on exit and gone 0.45 s later.
        [Fact]
        public void V18_CombustingDash_GlowAndStreak()
        {
            CharacterBody body = Respawn("InfernalSword", (Sword + "Utility", "ElementalistCombustingDash"));
            Tap("utility", 0.05f);
            var overlays = (System.Collections.IList)typeof(TemporaryOverlayManager)
                .GetField("overlays", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            TemporaryOverlayInstance glow = overlays.Cast<TemporaryOverlayInstance>().Last();
            Assert.Same(ElementalistModel.ElementGlowMaterial, glow.originalMaterial);
            Assert.Equal(0.35f, glow.duration, 4);
            // The body has no core transform, so the streak rides its root.
            Transform streak = body.transform.Find("ElementalistCombustingDashStreak");
            TrailRenderer[] trails = streak.GetComponentsInChildren<TrailRenderer>();
            Assert.Equal(new[] { 0.6f, 0.36f, 0.15f }, trails.Select(t => (float)System.Math.Round(t.widthMultiplier, 4)));
            Assert.Equal(new Color(1f, 0.4f, 0.08f), trails[0].colorGradient.Evaluate(0f));
            Assert.Equal(0.356f, trails[1].colorGradient.Evaluate(0f).b, 4);
            Assert.Equal(0.448f, trails[2].colorGradient.Evaluate(1f).b, 3);
            Assert.Equal((1f, 0f, 0.35f), (trails[2].colorGradient.Evaluate(0.65f).a, trails[2].colorGradient.Evaluate(1f).a, trails[2].time));
            Step(0.3f);
            Assert.Null(streak.parent);
            Assert.All(trails, t => Assert.False(t.emitting));
            Step(0.5f);
            Assert.False(streak);
        }

        // V19: Solar Flare's orb form hides the model, lights an orb of 0.3 m with two moons 1 m out wheeling at 720°/s;
        // on leaving it the model comes back and the flame aura with its two shoulder spikes burns for the 2 s window.
        [Fact]
        public void V19_SolarFlare_OrbFormAndAura()
        {
            CharacterBody body = Respawn("InfernalSword", (Sword + "Utility", "ElementalistSolarFlare"));
            Transform model = body.modelLocator.modelTransform;
            Renderer[] shown = model.GetComponentsInChildren<Renderer>().Where(r => r.enabled).ToArray();
            Tap("utility", 0.05f);
            Assert.Equal(1, model.GetComponent<CharacterModel>().invisibilityCount);
            Assert.All(shown, r => Assert.False(r.enabled));
            Transform orb = body.transform.Find("ElementalistSolarFlareOrb");
            Assert.Equal((8f, 6f), (orb.GetComponentInChildren<Light>().range, orb.GetComponentInChildren<Light>().intensity));
            Assert.Equal(160f, orb.Find("Flames").GetComponent<ParticleSystem>().emission.rateOverTime.constant);
            Transform moon = orb.Find("Orbit0/Moon");
            Vector3 before = moon.position - orb.position;
            Assert.Equal(1f, before.magnitude, 3);
            Assert.Equal(56f, moon.Find("Flames").GetComponent<ParticleSystem>().emission.rateOverTime.constant, 3);
            Step(0.25f);
            // Half a turn in a quarter second.
            Assert.Equal(-1f, Vector3.Dot(before, moon.position - orb.position), 2);

            Step(1f);
            Assert.False(orb);
            Assert.Equal(0, model.GetComponent<CharacterModel>().invisibilityCount);
            Assert.All(shown, r => Assert.True(r.enabled));
            SolarFlareAura aura = body.GetComponent<SolarFlareAura>();
            Assert.NotNull(aura);
            Transform[] spikes = model.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("AuraSpike.")).ToArray();
            Assert.Equal(new[] { "AuraSpike.l", "AuraSpike.r" }, spikes.Select(t => t.name));
            Assert.All(spikes, t => Assert.Equal("chest", t.parent.name));
            Assert.True(spikes[0].forward.y > 0.7f && spikes[0].forward.x < 0f && spikes[0].forward.z < 0f);
            Step(2f);
            Assert.False(aura);
            Assert.All(spikes, t => Assert.False(t));
        }

        // V20: Magma Cleft's 6 m crack: a burst, flames 180/s, spouts (a burst, then 100/s) falling back, the seeded rock
        // (275 vertices, 480 triangles) rising to (1.4, 0.8, 6) in 0.15 s and sinking at the end, a fading light.
        [Fact]
        public void V20_MagmaCleft_CrackSpoutsRockLight()
        {
            Respawn("ConflagrantAxe", ("ElementalistConflagrantAxeSecondary", "ElementalistMagmaCleft"));
            GameHost.Press("secondary");
            Transform cleft = Await<Transform>(t => t.name.StartsWith("ElementalistMagmaCleftEffect"));
            GameHost.Release("secondary");
            ParticleSystem Part(string name) => cleft.Find(name).GetComponent<ParticleSystem>();
            Assert.Equal(1, Part("Crack").emission.burstCount);
            Assert.Equal(180f, Part("CrackFlames").emission.rateOverTime.curveMultiplier);
            ParticleSystem spouts = Part("MagmaSpouts");
            Assert.Equal((1, 100f, 1.6f), (spouts.emission.burstCount, spouts.emission.rateOverTime.curveMultiplier, spouts.main.gravityModifier.constant));
            Assert.Equal((4.5f, 9f), (spouts.main.startSpeed.constantMin, spouts.main.startSpeed.constantMax));
            Assert.Equal((180f, 0.15f), (Part("RockFlames").emission.rateOverTime.constant, Part("RockFlames").main.startDelay.constant));
            Transform rock = cleft.Find("CleftRock");
            Mesh mesh = rock.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal((275, 1440), (mesh.vertexCount, mesh.triangles.Length));
            Light light = cleft.GetComponentInChildren<Light>();
            Assert.Equal(6f, light.range);
            Assert.InRange(light.intensity, 6.7f, 8f);
            Step(0.2f);
            Assert.Equal(new Vector3(1.4f, 0.8f, 6f), rock.localScale);
            Step(2.2f);
            Assert.InRange(rock.localScale.y, 0.001f, 0.5f);
            Assert.InRange(light.intensity, 0f, 0.5f);
            Step(1.7f);
            Assert.False(cleft);
        }

        // V21: while a body is Deflagrated its Weak effect is the orange clone with flames rising at 30/s and its Weak
        // overlay the game's heat material; the game's prefab and material stay its own.
        [Fact]
        public void V21_DeflagratingStrike_FieryWeak()
        {
            GameObject weakEffect = CharacterBody.AssetReferences.weakTempEffectPrefab;
            Material weakMaterial = CharacterModel.weakMaterial;
            CharacterBody golem = Spawn("GolemMaster", 0f, 0f, 2.5f);
            Respawn("ConflagrantAxe", ("ElementalistConflagrantAxeSecondary", "ElementalistDeflagratingStrike"));
            GameHost.SetAim(new Vector3(0f, 1f, 2.5f));
            Tap("secondary", 1.5f);
            Assert.True(golem.HasBuff(RoR2Content.Buffs.Weak));
            TemporaryVisualEffect fiery = golem.weakTempEffectInstance;
            Assert.StartsWith("ElementalistDeflagratedEffect", fiery.name);
            Assert.NotNull(fiery.GetComponent<FireAxeVisuals.FieryWeakTag>());
            ParticleSystem flames = fiery.GetComponentsInChildren<ParticleSystem>().Single(p => p.name == "DeflagratedFlames");
            Assert.Equal(30f, flames.emission.rateOverTime.constant);
            Assert.Equal(new Color(1f, 0.45f, 0.08f), fiery.GetComponentsInChildren<ParticleSystem>().First().main.startColor.colorMax);
            Assert.Contains(CharacterModel.yesChefHeatMaterial, golem.modelLocator.modelTransform.GetComponent<CharacterModel>().currentOverlays);
            Assert.Same(weakEffect, CharacterBody.AssetReferences.weakTempEffectPrefab);
            Assert.Same(weakMaterial, CharacterModel.weakMaterial);
        }

        // V22: the skull of the 16×16 placeholder icon's 122 opaque pixels, 1.6 m over the head and rising, turned to the
        // camera, growing from 0.6 of 1.6 m, spewing 5 flames a point a second and 45 licks; gone at 1.8 s.
        [Fact]
        public void V22_ExecutionerSkull_FromTheIconsPixels()
        {
            Transform camera = Camera.main.transform;
            camera.position = new Vector3(10f, 0f, 0f);
            try
            {
                CharacterBody body = Respawn("ConflagrantAxe", ("ElementalistConflagrantAxeUtility", "ElementalistSuperheatedExecutioner"));
                Assert.Equal(122, FireAxeVisuals.SkullPoints().Length);
                Tap("utility", 0f);
                Transform skull = Live("ElementalistExecutionerSkull").Single().transform;
                float over = body.corePosition.y + body.characterMotor.capsuleHeight * 0.5f + 1.6f;
                Assert.InRange(skull.position.y, over, over + 0.05f);
                Assert.InRange(skull.localScale.x, 0.96f, 1.1f);
                Assert.Equal(-1f, skull.forward.x, 3);
                Step(0.5f);
                Assert.InRange(skull.Find("SkullFlames").GetComponent<ParticleSystem>().particleCount, 300, 340);
                Assert.InRange(skull.Find("SkullLicks").GetComponent<ParticleSystem>().particleCount, 22, 26);
                Assert.NotNull(body.GetComponent<SolarFlareAura>());
                Step(0.7f);
                Assert.InRange(skull.position.y, over + 0.75f, over + 0.8f);
                Assert.Equal(1.36f, skull.localScale.x, 2);
                Step(0.7f);
                Assert.False(skull);
            }
            finally
            {
                camera.position = Vector3.zero;
            }
        }

        // V23: the bolt's ghost is the model's bolt (three meshes and a trail) following the bolt; on the ground it
        // leaves the embedded bolt, sunk along its flight, for 5 s; the Flaring piercing ghost ×2, Pyrobolt's ×1.5,
        // Volatile's meshes under "Shake".
        [Fact]
        public void V23_CrossbowBoltGhosts()
        {
            Respawn("SmolderingCrossbow");
            GameHost.SetAim(new Vector3(0f, 0f, 8f));
            Tap("primary", 0f);
            ProjectileController bolt = Await<ProjectileController>(p => p.ghost);
            Transform ghost = bolt.ghost.transform;
            Assert.StartsWith("ElementalistCrossbowBoltGhost", ghost.name);
            string[] meshes = { "CrossbowBolt", "CrossbowBoltOrange", "CrossbowBoltGlow" };
            Assert.Equal(meshes, ghost.GetComponentsInChildren<MeshFilter>().Select(m => m.name));
            Assert.NotNull(ghost.Find("Trail"));
            Step(1f / 60f);
            Assert.Equal(bolt.transform.position, ghost.position);
            Transform embedded = Await<Transform>(t => t.name.StartsWith("ElementalistEmbeddedBolt"));
            Assert.Equal(meshes, embedded.GetComponentsInChildren<MeshFilter>().Select(m => m.name));
            Assert.InRange(embedded.position.y, -0.1f, -0.01f);
            Step(5.1f);
            Assert.False(embedded);

            float Scale(GameObject projectile) => projectile.GetComponent<ProjectileController>().ghostPrefab.transform.localScale.x;
            float one = FireCrossbowSkills.boltGhost.transform.localScale.x;
            Assert.Equal((2f * one, 1.5f * one), (Scale(FireCrossbowSkills.flaringBoltPiercingProjectile), Scale(FireCrossbowSkills.pyroboltProjectile)));
            Transform shake = FireCrossbowSkills.volatileBoltProjectile.GetComponent<ProjectileController>().ghostPrefab.transform.Find("Shake");
            Assert.Equal(meshes, shake.GetComponentsInChildren<MeshFilter>().Select(m => m.name));
        }

        // V24: the bola's three weights on 1.2 m cords; once it has snared, at progress k the spin quickens, the weights
        // close to 1.2(1 − 0.7k(2 − k)), glow 3(1 + 2k), the knot light grows to 2(1 + 3k) over 3 + 6k m, and the
        // ground ring closes from 15 m as 15(1 − k²) with its flames.
        [Fact]
        public void V24_BlazingBolaGhost_WeightsAndClosingRing()
        {
            Spawn("GolemMaster", 0f, 0f, 8f);
            Respawn("SmolderingCrossbow", ("ElementalistSmolderingCrossbowSecondary", "ElementalistBlazingBola"));
            GameHost.SetAim(new Vector3(0f, 1f, 8f));
            Tap("secondary", 0f);
            BlazingBolaGhost bola = Await<BlazingBolaGhost>();
            Step(1f / 60f);
            Assert.Equal(3, bola.weights.Length);
            Assert.All(bola.weights, w => Assert.Equal(1.2f, w.localPosition.magnitude, 3));
            Assert.NotNull(BlazingBolaGhost.TetherMaterial);
            while (!bola.ring.enabled)
            {
                Step(1f / 60f);
            }
            Step(0.2f);
            float k = (bola.knotLight.range - 3f) / 6f;
            Assert.InRange(k, 0.3f, 0.6f);
            Vector3 weight = bola.weights[0].localPosition;
            Assert.Equal(1.2f * (1f - 0.7f * k * (2f - k)), new Vector2(weight.x, weight.z).magnitude, 3);
            Assert.Equal(2f * (1f + 3f * k), bola.knotLight.intensity, 3);
            var block = new MaterialPropertyBlock();
            bola.weights[0].GetComponent<Renderer>().GetPropertyBlock(block);
            Assert.Equal(3f * (1f + 2f * k), block.GetFloat(Shader.PropertyToID("_EmPower")), 3);
            Vector3 edge = bola.ring.GetPosition(0);
            Assert.Equal(0.15f, edge.y, 3);
            Assert.Equal(15f * (1f - k * k), Vector2.Distance(new Vector2(edge.x, edge.z), new Vector2(bola.transform.position.x, bola.transform.position.z)), 2);
            Assert.Equal(0.3f * (0.5f + k), bola.ring.widthMultiplier, 3);
            Assert.True(bola.ringFlames.particleCount > 50);
        }

        // V25: Pyrobolt's ghost wheels three glowing orbs of 0.12 m, 0.3 m out and 120° apart, half a bolt back, once
        // every 0.25 s.
        [Fact]
        public void V25_PyroboltOrbs()
        {
            Respawn("SmolderingCrossbow", ("ElementalistSmolderingCrossbowSecondary", "ElementalistPyrobolt"));
            GameHost.SetAim(new Vector3(0f, 20f, 100f));
            Tap("secondary", 0f);
            BoltOrbs wheel = Await<BoltOrbs>();
            Step(1f / 60f);
            Assert.Equal(3, wheel.orbs.Length);
            Transform orb = wheel.orbs[0];
            Assert.Equal(0.12f, orb.lossyScale.x, 4);
            Vector3 spot = orb.position;
            Assert.Equal(0.3f, Vector3.Distance(orb.position, wheel.transform.TransformPoint(new Vector3(0f, 0f, wheel.centerZ))), 3);
            Assert.Equal(-FireCrossbowSkills.boltLength * 0.5f, wheel.orbs[2].localPosition.z, 4);
            Assert.Equal(120f, Vector3.Angle(orb.localPosition - new Vector3(0f, 0f, wheel.centerZ), wheel.orbs[1].localPosition - new Vector3(0f, 0f, wheel.centerZ)), 1);
            Material glow = orb.GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Equal((new Color(1f, 0.5f, 0.1f), 4f), (glow.GetColor("_Color"), glow.GetFloat("_EmPower")));
            Step(0.25f);
            Assert.Equal(orb.localPosition.x, wheel.transform.InverseTransformPoint(spot).x, 1);
        }

        // V26: Flaring Bolt's orange orb grows at the muzzle with the charge, 0.2 m × charge across; gone on release.
        [Fact]
        public void V26_FlaringBoltChargeOrb()
        {
            Respawn("SmolderingCrossbow", ("ElementalistSmolderingCrossbowPrimary", "ElementalistFlaringBolt"));
            GameHost.Press("primary");
            Step(0.5f);
            FlaringBoltChargeOrb orb = Object.FindObjectsOfType<FlaringBoltChargeOrb>().Single();
            Assert.Equal("CrossbowMuzzle", orb.transform.parent.name);
            Assert.InRange(orb.charge, 0.4f, 0.55f);
            // The bomb is 0.3 across as made.
            Assert.Equal(0.2f * orb.charge / 0.3f, orb.transform.lossyScale.x, 3);
            GameHost.Release("primary");
            Step(0.1f);
            Assert.False(orb);
        }

        // V27: the smoke cloud's see-through material, its 55-puff opening and 22 puffs/s; the local player's vignette
        // fading in to 0.75 while inside and out when the cloud thins at 4 s; the cloud gone at 4.5 s.
        [Fact]
        public void V27_SmokeCloudAndVignette()
        {
            Respawn("SmolderingCrossbow", ("ElementalistSmolderingCrossbowUtility", "ElementalistSmokeBomb"));
            Tap("utility", 0f);
            ParticleSystem cloud = Live("ElementalistSmokeCloud").Single().GetComponent<ParticleSystem>();
            Assert.InRange(cloud.particleCount, 55, 57);
            Material smoke = cloud.GetComponent<ParticleSystemRenderer>().sharedMaterial;
            Assert.Equal(("Hopoo Games/FX/Cloud Remap", 3000, 0.85f), (smoke.shader.name, smoke.renderQueue, smoke.GetColor("_TintColor").a));
            Assert.Equal((128, 256, 1), (smoke.GetTexture("_MainTex").width, smoke.GetTexture("_RemapTex").width, smoke.GetTexture("_RemapTex").height));
            // One whole puff: the smoke's 2x2 sprite sheet is not replayed on it.
            Assert.False(cloud.textureSheetAnimation.enabled);
            Step(1f);
            Assert.InRange(cloud.particleCount, 75, 79);
            GameObject screen = Live("ElementalistSmokeVignette").Single();
            RawImage image = screen.GetComponentInChildren<RawImage>();
            Assert.True(screen.GetComponent<Canvas>().enabled);
            Assert.Equal(0.75f, image.color.a, 3);
            Texture2D vignette = (Texture2D)image.texture;
            Assert.Equal((0f, 0.04f), (vignette.GetPixel(128, 128).a, vignette.GetPixel(0, 0).r));
            Step(3.4f);
            Assert.False(screen.GetComponent<Canvas>().enabled);
            Step(0.2f);
            Assert.False(cloud);
        }
    }
}
