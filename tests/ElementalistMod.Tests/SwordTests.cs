using System;
using System.Collections.Generic;
using System.Linq;
using ElementalistMod.Survivors.Elementalist.Components;
using ElementalistMod.Survivors.Elementalist.Elements.Fire;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;

namespace ElementalistMod.Tests
{
    // J20-J29: the Infernal Sword's combo and its nine skills, from the loadout through the keys.
    public class SwordTests : GameTest
    {
        // The player's hits while act runs, Burn ticks left out.
        private static new List<DamageReport> Hits(Action act)
        {
            return GameTest.Hits(act).Where(report => report.attackerBody == Player && report.damageInfo.damageType.damageType != DamageType.DoT).ToList();
        }

        // A hit's damage as a coefficient of the player's damage (before crit and armour).
        private static float Coefficient(DamageReport hit)
        {
            return (float)Math.Round(hit.damageInfo.damage / Player.damage, 3);
        }

        // Taps the button once per wait, stepping that long after each tap, and calls after (with the tap's
        // index) each time.
        private static void Taps(string button, float[] waits, Action<int> after = null)
        {
            for (int i = 0; i < waits.Length; i++)
            {
                Tap(button);
                Step(waits[i]);
                after?.Invoke(i);
            }
        }

        private static ComboSkillDef.ComboInstanceData Combo => (ComboSkillDef.ComboInstanceData)Player.skillLocator.primary.skillInstanceData;

        private static Animator PlayerAnimator => Player.modelLocator.modelTransform.GetComponent<Animator>();

        private static int Burn(CharacterBody body)
        {
            return ElementalistBurn.GetStacks(body);
        }

        private static EntityStateMachine Machine(CharacterBody body, string name)
        {
            return EntityStateMachine.FindByCustomName(body.gameObject, name);
        }

        // J20: each press advances the step 0, 1, 2 and wraps; more than 0.5 s outside the swing resets it.
        [Fact]
        public void J20_ComboStepsWrapAndResetAfterGrace()
        {
            Respawn("InfernalSword");
            Spawn("GolemMaster", 0f, 0f, 3f);
            GameHost.SetAim(new Vector3(0f, 1f, 3f));
            var steps = new List<int>();
            List<DamageReport> hits = Hits(() =>
            {
                Taps("primary", new[] { 0.7f, 0.7f, 1.2f, 0.7f }, i => steps.Add(Combo.step));
                Step(0.6f);
                steps.Add(Combo.step);
            });
            Assert.Equal(new[] { 1, 2, 0, 1, 0 }, steps);
            Assert.Equal(new[] { 1.2f, 1.2f, 1.5f, 1.2f }, hits.Select(Coefficient).ToArray());
        }

        // J21: Burning Blade swings 120%, 120%, 150% on a target in front, none behind; the finisher adds a Burn stack.
        [Fact]
        public void J21_BurningBladeSwingsAndFinisherBurns()
        {
            Respawn("InfernalSword", ("ElementalistInfernalSwordPrimary", "ElementalistBurningBlade"));
            CharacterBody front = Spawn("GolemMaster", 0f, 0f, 3f);
            CharacterBody behind = Spawn("GolemMaster", 0f, 0f, -3f);
            GameHost.SetAim(new Vector3(0f, 1f, 3f));
            var burn = new List<int>();
            List<DamageReport> hits = Hits(() => Taps("primary", new[] { 0.7f, 0.7f, 1.2f }, i => burn.Add(Burn(front))));
            Assert.All(hits, hit => Assert.Equal(front, hit.victimBody));
            Assert.Equal(new[] { 1.2f, 1.2f, 1.5f }, hits.Select(Coefficient).ToArray());
            Assert.Equal(new[] { 1f, 1f, 1f }, hits.Select(hit => hit.damageInfo.procCoefficient).ToArray());
            // A crit adds a stack of its own (J19), so the finisher's one is counted past them.
            int crits = hits.Count(hit => hit.damageInfo.crit);
            Assert.Equal(1 + crits, burn[2]);
            Assert.Equal(hits.Take(2).Count(hit => hit.damageInfo.crit), burn[1]);
            Assert.True(hits[2].damageInfo.HasModdedDamageType(ElementalistBurn.applyBurnDamageType));
            Assert.False(hits[0].damageInfo.HasModdedDamageType(ElementalistBurn.applyBurnDamageType));
            Assert.Equal(0, Burn(behind));
        }

        // J22: Fiery Flourish slices 150%, 150%, then cleaves 250% at proc 1.3 with its upright effect and clip.
        [Fact]
        public void J22_FieryFlourishCleave()
        {
            Respawn("InfernalSword", ("ElementalistInfernalSwordPrimary", "ElementalistFieryFlourish"));
            Spawn("GolemMaster", 0f, 0f, 3f);
            GameHost.SetAim(new Vector3(0f, 1f, 3f));
            EffectComponent[] cleaves = null;
            string clip = null;
            List<DamageReport> hits = Hits(() => Taps("primary", new[] { 1.05f, 1.05f, 0.4f }, i =>
            {
                cleaves = UnityEngine.Object.FindObjectsOfType<EffectComponent>().Where(e => e.name.StartsWith("ElementalistFlourishCleaveSwingEffect")).ToArray();
                var gesture = PlayerAnimator.GetCurrentAnimatorStateInfo(PlayerAnimator.GetLayerIndex("Gesture, Override"));
                clip = gesture.IsName("FlourishCleave") ? "FlourishCleave" : gesture.IsName("Slash1") ? "Slash1" : "other";
            }));
            Assert.Equal(new[] { 1.5f, 1.5f, 2.5f }, hits.Select(Coefficient).ToArray());
            Assert.Equal(new[] { 1f, 1f, 1.3f }, hits.Select(hit => hit.damageInfo.procCoefficient).ToArray());
            Assert.Equal("FlourishCleave", clip);
            EffectComponent cleave = Assert.Single(cleaves);
            Assert.Equal(new Vector3(0.15f, 1.4f, 0f), cleave.transform.position);
            Assert.Equal(Vector3.forward, cleave.transform.forward);
        }

        private static int Waves => UnityEngine.Object.FindObjectsOfType<RoR2.Projectile.ProjectileController>().Count(p => p.name.StartsWith("ElementalistBlazingBlastProjectile"));

        // J23: three 120% slices; the third fires the wave for 180%, hitting each target in its arc once; aimed
        // at the ground it ends there.
        [Fact]
        public void J23_BlazingBlastWave()
        {
            Respawn("InfernalSword", ("ElementalistInfernalSwordPrimary", "ElementalistBlazingBlast"));
            CharacterBody near = Spawn("GolemMaster", 0f, 0f, 3f);
            CharacterBody far = Spawn("GolemMaster", 1.5f, 0f, 15f);
            CharacterBody aside = Spawn("GolemMaster", -20f, 0f, 12f);
            GameHost.SetAim(new Vector3(0f, 1.5f, 30f));
            List<DamageReport> hits = Hits(() => Taps("primary", new[] { 0.85f, 0.85f, 1.5f }));
            Assert.Equal(new[] { 1.2f, 1.2f, 1.2f }, hits.Where(hit => hit.damageInfo.inflictor == Player.gameObject).Select(Coefficient).ToArray());
            DamageReport[] wave = hits.Where(hit => hit.damageInfo.inflictor != Player.gameObject).ToArray();
            Assert.Equal(new[] { near, far }, wave.Select(hit => hit.victimBody).OrderBy(body => body.transform.position.z).ToArray());
            Assert.All(wave, hit => Assert.Equal((1.8f, 0.8f, DamageSource.Primary), (Coefficient(hit), hit.damageInfo.procCoefficient, hit.damageInfo.damageType.damageSource)));
            Assert.DoesNotContain(hits, hit => hit.victimBody == aside);

            Assert.Equal(1, Waves);
            GameHost.SetAim(new Vector3(0f, 0f, 2f));
            Step(4f);
            Assert.Equal(0, Waves);
            Taps("primary", new[] { 0.85f, 0.85f, 0.7f });
            Assert.Equal(0, Waves);
        }

        private static EffectComponent[] Effects(string name)
        {
            return UnityEngine.Object.FindObjectsOfType<EffectComponent>().Where(e => e.name.StartsWith(name)).ToArray();
        }

        private static bool Stunned(CharacterBody body)
        {
            return Machine(body, "Body").state is EntityStates.StunState;
        }

        // J24: Searing Uppercut hits for 300% with a stun, and the body flies up 22 m/s and back 4 m/s; 3 s cooldown.
        [Fact]
        public void J24_SearingUppercutStunsAndBackflips()
        {
            Respawn("InfernalSword");
            CharacterBody golem = Spawn("GolemMaster", 0f, 0f, 3f);
            GameHost.SetAim(new Vector3(0f, 1f, 3f));
            // Past the golem's spawn state, which a stun does not interrupt.
            Step(0.6f);
            GenericSkill secondary = Player.skillLocator.secondary;
            Assert.Equal("ElementalistSearingUppercut", secondary.skillDef.skillName);
            Vector3 velocity = Vector3.zero;
            bool stunned = false;
            List<DamageReport> hits = Hits(() =>
            {
                Tap("secondary");
                Step(0.05f);
                velocity = Player.characterMotor.velocity;
                Step(0.05f);
                stunned = Stunned(golem);
            });
            DamageReport hit = Assert.Single(hits);
            Assert.Equal((3f, DamageSource.Secondary), (Coefficient(hit), hit.damageInfo.damageType.damageSource));
            Assert.True((hit.damageInfo.damageType.damageType & DamageType.Stun1s) != 0);
            Assert.True(stunned);
            // Gravity and air control have had their first steps at it.
            Assert.InRange(velocity.y, 19f, 22f);
            Assert.InRange(velocity.z, -4f, -2.5f);
            Assert.False(Player.characterMotor.isGrounded);
            Assert.Equal(0, secondary.stock);
            Assert.InRange(secondary.cooldownRemaining, 2.8f, 2.9f);
        }

        // J25: Ignited Inscription rises, hovers, slams, and on landing blasts 700% in 6 m at the feet on a rune.
        [Fact]
        public void J25_IgnitedInscriptionSlam()
        {
            Respawn("InfernalSword", ("ElementalistInfernalSwordSecondary", "ElementalistIgnitedInscription"));
            CharacterBody inside = Spawn("GolemMaster", 0f, 0f, 3f);
            Spawn("GolemMaster", 0f, 0f, 9f);
            GameHost.SetAim(new Vector3(0f, 1f, 3f));
            var rise = new List<float>();
            bool noFallDamage = false;
            List<DamageReport> hits = Hits(() =>
            {
                Tap("secondary");
                Step(0.05f);
                rise.Add(Player.characterMotor.velocity.y);
                noFallDamage = (Player.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0;
                Step(1.5f);
            });
            // jumpPower 15 × √2, less the first steps of gravity.
            Assert.InRange(rise[0], 15f * Mathf.Sqrt(2f) - 2.5f, 15f * Mathf.Sqrt(2f));
            Assert.True(noFallDamage);
            DamageReport hit = Assert.Single(hits);
            Assert.Equal((inside, 7f, DamageSource.Secondary), (hit.victimBody, Coefficient(hit), hit.damageInfo.damageType.damageSource));
            Assert.Equal(0f, Player.transform.position.y);
            Assert.Equal(new[] { 0f, 1f }, Effects("ElementalistInscriptionEffect").Select(e => e.effectData.genericFloat).OrderBy(f => f).ToArray());
            Assert.Equal(0, (int)(Player.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage));
            Assert.InRange(Player.skillLocator.secondary.cooldownRemaining, 5.35f, 5.45f);
        }

        // J26: Thermal Vent, cast while sprinting, blasts 300% in 15 m with a stun and one Burn stack on each enemy hit.
        [Fact]
        public void J26_ThermalVentWhileSprinting()
        {
            Respawn("InfernalSword", ("ElementalistInfernalSwordSecondary", "ElementalistThermalVent"));
            CharacterBody[] inside = { Spawn("GolemMaster", 0f, 0f, 3f), Spawn("GolemMaster", 10f, 0f, 0f) };
            CharacterBody outside = Spawn("GolemMaster", -20f, 0f, 0f);
            GameHost.SetAim(new Vector3(0f, 1f, 10f));
            GameHost.Press("sprint");
            GameHost.SetMove(0f, 1f);
            Step(0.6f);
            Assert.True(Player.isSprinting);
            List<DamageReport> hits = Hits(() => Tap("secondary"));
            Assert.Equal(inside, hits.Select(hit => hit.victimBody).OrderBy(body => body.transform.position.x).ToArray());
            Assert.All(hits, hit =>
            {
                Assert.Equal((3f, 0.5f, DamageSource.Secondary), (Coefficient(hit), hit.damageInfo.procCoefficient, hit.damageInfo.damageType.damageSource));
                Assert.True((hit.damageInfo.damageType.damageType & DamageType.Stun1s) != 0);
                Assert.Equal(hit.damageInfo.crit ? 2 : 1, Burn(hit.victimBody));
                Assert.True(Stunned(hit.victimBody));
            });
            Assert.Equal(0, Burn(outside));
            Assert.Single(Effects("ElementalistThermalVentEffect"));
            Assert.True(Player.isSprinting);
            Assert.InRange(Player.skillLocator.secondary.cooldownRemaining, 5.9f, 6f);
        }
    }
}
