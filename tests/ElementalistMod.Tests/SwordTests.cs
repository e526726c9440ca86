using System;
using System.Collections.Generic;
using System.Linq;
using ElementalistMod.Survivors.Elementalist;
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
                cleaves = Effects("ElementalistFlourishCleaveSwingEffect");
                clip = Gesture().state;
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
            // The vertical speed and height at each step.
            var path = new List<(float speed, float height)>();
            bool noFallDamage = false;
            List<DamageReport> hits = Hits(() =>
            {
                Tap("secondary");
                Step(0.03f);
                noFallDamage = (Player.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0;
                for (int i = 0; i < 75; i++)
                {
                    Step(0.02f);
                    path.Add((Player.characterMotor.velocity.y, Player.transform.position.y));
                }
            });
            // jumpPower 15 × √2, less the first steps of gravity; a 0.1 s hover in the air; the slam at 60 m/s.
            Assert.InRange(path[0].speed, 15f * Mathf.Sqrt(2f) - 2.5f, 15f * Mathf.Sqrt(2f));
            Assert.InRange(path.Count(p => p.speed == 0f && p.height > 1f), 4, 6);
            Assert.Equal(-60f, path.Min(p => p.speed));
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
            List<DamageReport> hits = Hits(() => Taps("secondary", new[] { 0.05f }));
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

        private static Vector3 Flat(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z);
        }

        // J27: Ember Trail slides along the aim at 5 times move speed, hits 150% once, and leaves the game's fire
        // trail: 75% of damage per second within 2 m for 3 s, detached at the end and gone 3.5 s later.
        [Fact]
        public void J27_EmberTrailSlideAndBurningGround()
        {
            Respawn("InfernalSword");
            CharacterBody golem = Spawn("GolemMaster", 0f, 0f, 4f);
            CharacterBody aside = Spawn("GolemMaster", 6f, 0f, 6f);
            GameHost.SetAim(new Vector3(0f, 1.5f, 30f));
            Assert.Equal("ElementalistEmberTrail", Player.skillLocator.utility.skillDef.skillName);
            DamageTrail trail = null;
            Vector3 velocity = Vector3.zero;
            List<DamageReport> hits = Hits(() =>
            {
                Tap("utility");
                Step(0.05f);
                velocity = Player.characterMotor.velocity;
                trail = Assert.Single(UnityEngine.Object.FindObjectsOfType<DamageTrail>());
                Assert.Equal(("FireTrail(Clone)", Player.transform, Player.gameObject), (trail.name, trail.transform.parent, trail.owner));
                Assert.Equal((0.75f * Player.damage, 3f, 2f, true), (trail.damagePerSecond, trail.pointLifetime, trail.radius, trail.active));
                Step(0.66f);
                // Near the end of the 0.8 s, down to about 3 times move speed.
                Assert.InRange(Player.characterMotor.velocity.z, 3f * 7f, 3.3f * 7f);
                Step(0.34f);
                Assert.Equal((null, false), (trail.transform.parent, trail.active));
                Step(3f);
            });
            Assert.InRange(velocity.z, 4.8f * 7f, 5f * 7f);
            Assert.Equal(0f, Flat(velocity).normalized.x);
            DamageReport slide = Assert.Single(hits, hit => hit.damageInfo.inflictor == Player.gameObject);
            Assert.Equal((golem, 1.5f, DamageSource.Utility), (slide.victimBody, Coefficient(slide), slide.damageInfo.damageType.damageSource));
            DamageReport[] burning = hits.Where(hit => hit.damageInfo.inflictor == trail.gameObject).ToArray();
            Assert.All(burning, hit => Assert.Equal((golem, 0.15f), (hit.victimBody, Coefficient(hit))));
            // Every 0.2 s while the point the slide laid by the golem lasts (3 s).
            Assert.InRange(burning.Length, 14, 17);
            Assert.DoesNotContain(hits, hit => hit.victimBody == aside);
            Step(0.6f);
            Assert.True(trail == null);
        }

        // J28: Combusting Dash holds three charges, one back every 3 s; each dashes 0.2 s at 8 times move speed for
        // 100%, then the speed is clamped to move speed.
        [Fact]
        public void J28_CombustingDashCharges()
        {
            Respawn("InfernalSword", ("ElementalistInfernalSwordUtility", "ElementalistCombustingDash"));
            CharacterBody golem = Spawn("GolemMaster", 0f, 0f, 5f);
            GameHost.SetAim(new Vector3(0f, 1.5f, 60f));
            GenericSkill utility = Player.skillLocator.utility;
            var speeds = new List<float>();
            List<DamageReport> hits = Hits(() => Taps("utility", new[] { 0.05f, 0.3f, 0.3f, 0.3f, 0.3f }, i => speeds.Add(Player.characterMotor.velocity.magnitude)));
            Assert.Equal(8f * 7f, speeds[0], 0.01f);
            Assert.All(speeds.Skip(1), speed => Assert.True(speed <= 7.01f, speed.ToString()));
            DamageReport hit = Assert.Single(hits);
            Assert.Equal((golem, 1f, 0.5f, DamageSource.Utility), (hit.victimBody, Coefficient(hit), hit.damageInfo.procCoefficient, hit.damageInfo.damageType.damageSource));
            // Three dashes in: the fourth press found no charge and left the body where it stood.
            Assert.Equal(0, utility.stock);
            float z = Player.transform.position.z;
            Assert.InRange(z, 3f * 11.2f, 3f * 11.2f + 4f);
            Step(3.1f - 4 * 0.3f - 0.05f + 0.3f);
            Assert.Equal(1, utility.stock);
            Assert.Equal(z, Player.transform.position.z);
        }

        // J29: Solar Flare: for 1 s untargetable, flying, +100% move speed, debuffs cleansed, no skills; then +1.0 on
        // primary coefficients for 2 s, and the aura.
        [Fact]
        public void J29_SolarFlareOrbThenEmpower()
        {
            Respawn("InfernalSword", ("ElementalistInfernalSwordUtility", "ElementalistSolarFlare"));
            CharacterBody golem = Spawn("GolemMaster", 0f, 0f, 3f);
            GameHost.SetAim(new Vector3(0f, 1f, 3f));
            ElementalistBurn.Apply(Player, golem, 2);
            Tap("utility");
            Step(0.1f);
            Assert.True(Player.HasBuff(FireSwordSkills.solarFlareBuff));
            Assert.Equal(0, Burn(Player));
            Assert.Equal(7f * 2f * 1.45f, Player.moveSpeed, 0.01f);
            Assert.True(Player.characterMotor.isFlying);
            List<DamageReport> during = GameTest.Hits(() =>
            {
                new BlastAttack { attacker = golem.gameObject, teamIndex = TeamIndex.Monster, position = Player.corePosition, radius = 5f, baseDamage = 50f }.Fire();
                Tap("primary");
                Tap("secondary");
                Step(0.3f);
            });
            Assert.Empty(during);
            Assert.Equal(1, Player.skillLocator.secondary.stock);
            Step(0.6f);
            Assert.False(Player.HasBuff(FireSwordSkills.solarFlareBuff));
            Assert.True(Player.HasBuff(FireSwordSkills.solarFlareEmpowerBuff));
            Assert.False(Player.characterMotor.isFlying);
            Assert.NotNull(Player.GetComponent<SolarFlareAura>());
            List<DamageReport> empowered = Hits(() => Taps("primary", new[] { 0.7f }));
            Assert.Equal(new[] { 2.2f }, empowered.Select(Coefficient).ToArray());
            Step(1.4f);
            Assert.False(Player.HasBuff(FireSwordSkills.solarFlareEmpowerBuff));
        }

        // Steps 0.02 s at a time for the seconds and gives the time (from now) of each step in which the player hit.
        private static List<float> HitTimes(float seconds)
        {
            var times = new List<float>();
            for (float t = 0.02f; t <= seconds + 0.001f; t += 0.02f)
            {
                if (Hits(() => Step(0.02f)).Count > 0)
                {
                    times.Add(t);
                }
            }
            return times;
        }

        private static (string state, float time, float rate) Gesture()
        {
            Animator animator = PlayerAnimator;
            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(animator.GetLayerIndex("Gesture, Override"));
            string name = new[] { "Slash1", "Slash2", "BufferEmpty", "FlourishCleave" }.FirstOrDefault(info.IsName);
            return (name, (float)Math.Round(info.normalizedTime, 2), animator.GetFloat("Slash.playbackRate"));
        }

        // J20: chained with no pause, the finisher first holds Slash2 at 0.6 for its 0.45 s wait; after time outside
        // the swing it skips the wait and hits at once.
        [Fact]
        public void J20_FinisherWaitsUnlessResumedAfterPause()
        {
            RespawnNoCrit("InfernalSword");
            Spawn("GolemMaster", 0f, 0f, 3f);
            GameHost.SetAim(new Vector3(0f, 1f, 3f));
            GameHost.Press("primary");
            List<float> held = HitTimes(1f);
            Assert.Equal((0, 0f), (Combo.step, Combo.sinceSwing));
            Assert.Equal(("Slash2", 0.6f, 0f), Gesture());
            held.AddRange(HitTimes(0.4f).Select(t => t + 1f));
            GameHost.Release("primary");
            Assert.Equal(3, held.Count);
            // Swing 1 leaves at 60% of 0.65 s; the finisher hits 0.45 s + 20% of 0.65 s after it enters.
            Assert.InRange(held[2] - held[1], 0.8f, 0.9f);

            Step(1.5f);
            Taps("primary", new[] { 0.7f, 0.7f });
            Tap("primary");
            List<float> resumed = HitTimes(0.3f);
            Assert.InRange(Assert.Single(resumed), 0.05f, 0.2f);
        }

        // J20: between swings the end pose holds (Slash1 at 0.72, rate 0); when the combo breaks (0.5 s) or the body
        // sprints, it fades to BufferEmpty and the rate goes back to 1.
        [Fact]
        public void J20_EndPoseHeldThenReleasedOnBreakOrSprint()
        {
            Respawn("InfernalSword");
            Taps("primary", new[] { 0.85f });
            Assert.Equal(("Slash1", 0.72f, 0f), Gesture());
            Step(0.7f);
            Assert.Equal(("BufferEmpty", 1f), (Gesture().state, Gesture().rate));

            Taps("primary", new[] { 0.85f });
            Assert.Equal(("Slash1", 0.72f, 0f), Gesture());
            GameHost.Press("sprint");
            GameHost.SetMove(0f, 1f);
            Step(0.3f);
            Assert.True(Player.isSprinting);
            Assert.Equal(("BufferEmpty", 1f), (Gesture().state, Gesture().rate));
        }

        // Respawns with the utility, sets aim and movement, taps Utility and gives the velocity's direction 0.05 s in.
        private static Vector3 Dash(string utility, Vector3 aim, float moveX, float moveZ)
        {
            Respawn("InfernalSword", ("ElementalistInfernalSwordUtility", utility));
            GameHost.SetAim(aim);
            GameHost.SetMove(moveX, moveZ);
            Tap("utility");
            Step(0.05f);
            return Player.characterMotor.velocity.normalized;
        }

        // J27, J28: the heading each dash takes from aim and movement, and what a Primary press does mid-dash.
        [Fact]
        public void J27_J28_DashHeadingAndPrimaryPress()
        {
            Vector3 up45 = new Vector3(0f, 11.5f, 10f);
            Vector3 aim45 = new Vector3(0f, 1f, 1f).normalized;
            // Ember Trail: no movement takes the full aim and leaves the ground; movement within 45° of the aim takes
            // the aim too; movement further off is followed level.
            Near(aim45, Dash("ElementalistEmberTrail", up45, 0f, 0f), 0.02f);
            Assert.False(Player.characterMotor.isGrounded);
            Near(aim45, Dash("ElementalistEmberTrail", up45, 0.5f, 1f), 0.02f);
            Near(Vector3.right, Dash("ElementalistEmberTrail", up45, 1f, 0f), 0.02f);
            // Combusting Dash follows the movement, pitched by the aim as far as the movement goes along it.
            Near(Vector3.right, Dash("ElementalistCombustingDash", up45, 1f, 0f), 0.02f);
            Near(aim45, Dash("ElementalistCombustingDash", up45, 0f, 1f), 0.02f);

            // A Primary press stops Ember Trail dead and fades its dive out.
            Dash("ElementalistEmberTrail", new Vector3(0f, 1.5f, 60f), 0f, 0f);
            Tap("primary");
            Step(0.04f);
            Assert.Equal(0f, Player.characterMotor.velocity.magnitude, 0.5f);
            Step(0.15f);
            Animator animator = PlayerAnimator;
            Assert.True(animator.GetCurrentAnimatorStateInfo(animator.GetLayerIndex("FullBody, Override")).IsName("BufferEmpty"));
            // It ends Combusting Dash early, at move speed.
            Dash("ElementalistCombustingDash", new Vector3(0f, 1.5f, 60f), 0f, 0f);
            Tap("primary");
            Step(0.04f);
            Assert.IsNotType<CombustingDash>(Machine(Player, "Body").state);
            Assert.InRange(Player.characterMotor.velocity.magnitude, 3f, 7.01f);
        }

        private static bool FallImmune => (Player.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0;

        // J25, J29: Solar Flare cuts a swing short, only death interrupts it, and on exit it leaves a fall immunity it
        // did not add; Ignited Inscription clears the immunity on exit whatever set it.
        [Fact]
        public void J25_J29_FlareInterruptsAndFallImmunityOnExit()
        {
            (string, string)[] loadout = { ("ElementalistInfernalSwordSecondary", "ElementalistIgnitedInscription"), ("ElementalistInfernalSwordUtility", "ElementalistSolarFlare") };
            Respawn("InfernalSword", loadout);
            GameHost.Press("primary");
            Step(0.1f);
            Assert.IsType<BurningBlade>(Machine(Player, "Weapon").state);
            GameHost.Release("primary");
            Tap("utility");
            Step(0.04f);
            Assert.IsType<SolarFlare>(Machine(Player, "Body").state);
            Assert.IsNotType<BurningBlade>(Machine(Player, "Weapon").state);
            EntityStateMachine body = Machine(Player, "Body");
            Assert.False(body.SetInterruptState(new EntityStates.StunState(), EntityStates.InterruptPriority.Frozen));
            Assert.True(body.SetInterruptState(new EntityStates.Idle(), EntityStates.InterruptPriority.Death));
            Step(0.05f);
            Assert.False(FallImmune);

            Respawn("InfernalSword", loadout);
            Player.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            Tap("utility");
            Step(1.1f);
            Assert.True(FallImmune);
            Tap("secondary");
            Step(1.5f);
            Assert.False(FallImmune);
        }

        // The names of the effects spawned while act runs.
        private static string[] Spawned(Action act)
        {
            EffectComponent[] before = UnityEngine.Object.FindObjectsOfType<EffectComponent>();
            act();
            return UnityEngine.Object.FindObjectsOfType<EffectComponent>().Except(before).Select(e => e.name.Replace("(Clone)", "")).ToArray();
        }

        // J22, J24, J26: the Searing Uppercut's upright swing stands at 1.4 m up and 0.15 m right; without their own
        // effects the cleave falls back to the swing's, the uppercut to Henry's swing and Thermal Vent to the fire burst.
        [Fact]
        public void J22_J24_J26_EffectFallbacks()
        {
            Respawn("InfernalSword");
            GameHost.SetAim(new Vector3(0f, 1f, 3f));
            Assert.Contains("ElementalistUppercutSwingEffect", Spawned(() => Taps("secondary", new[] { 0.05f })));
            EffectComponent upright = Effects("ElementalistUppercutSwingEffect").Last();
            Assert.Equal(new Vector3(0.15f, 1.4f, 0f), upright.transform.position);

            GameObject cleave = ElementalistAssets.flourishCleaveSwingEffect;
            GameObject uppercut = ElementalistAssets.uppercutSwingEffect;
            GameObject vent = FireSwordSkills.thermalVentEffect;
            ElementalistAssets.flourishCleaveSwingEffect = ElementalistAssets.uppercutSwingEffect = FireSwordSkills.thermalVentEffect = null;
            try
            {
                Respawn("InfernalSword", ("ElementalistInfernalSwordPrimary", "ElementalistFieryFlourish"), ("ElementalistInfernalSwordSecondary", "ElementalistThermalVent"));
                Taps("primary", new[] { 1.05f, 1.05f });
                Assert.Equal(new[] { "ElementalistBurningBladeSwingEffect" }, Spawned(() => Taps("primary", new[] { 0.4f })));
                Assert.Contains("ElementalistFireBurst", Spawned(() => Taps("secondary", new[] { 0.05f })));
                Respawn("InfernalSword");
                Assert.Contains("HenrySwordSwingEffect", Spawned(() => Taps("secondary", new[] { 0.05f })));
            }
            finally
            {
                ElementalistAssets.flourishCleaveSwingEffect = cleave;
                ElementalistAssets.uppercutSwingEffect = uppercut;
                FireSwordSkills.thermalVentEffect = vent;
            }
        }
    }
}
