using System;
using System.Collections.Generic;
using System.Linq;
using ElementalistMod.Survivors.Elementalist;
using ElementalistMod.Survivors.Elementalist.Elements.Fire;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Axe;
using EntityStates;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;

namespace ElementalistMod.Tests
{
    // The Conflagrant Axe's nine skills (J30-J38), each pressed from the start with Golems in reach.
    public class AxeTests : GameTest
    {
        // Golem: armour 20, so a hit lands at 100/120 of its damage. The player's damage is 12.
        private const float GolemArmorFactor = 100f / 120f;

        // The player with the axe and these variants, its crit chance at 0 so no hit rolls a crit.
        private static CharacterBody Axe(params (string row, string skill)[] choices)
        {
            return RespawnNoCrit("ConflagrantAxe", choices);
        }

        // A Golem 2 m ahead, aimed at.
        private CharacterBody GolemAhead()
        {
            CharacterBody golem = Spawn("GolemMaster", 0f, 0f, 2f);
            GameHost.SetAim(new Vector3(0f, 1f, 3f));
            return golem;
        }

        // Golems this far ahead, the aim along them.
        private (CharacterBody, CharacterBody) GolemsAt(float near, float far)
        {
            GameHost.SetAim(new Vector3(0f, 1f, 5f));
            return (Spawn("GolemMaster", 0f, 0f, near), Spawn("GolemMaster", 0f, 0f, far));
        }

        // One hit of damage straight through the victim's TakeDamage, as the game's attacks deal it, tagged with the
        // modded type when given; no proc, so the Burn passive stays out of it. The report it made.
        private static DamageReport Deal(CharacterBody victim, GameObject attacker, float damage, bool crit, DamageAPI.ModdedDamageType? type)
        {
            var info = new DamageInfo { attacker = attacker, damage = damage, crit = crit, procCoefficient = 0f, position = victim.corePosition };
            if (type.HasValue)
            {
                info.AddModdedDamageType(type.Value);
            }
            return Assert.Single(Hits(() => victim.healthComponent.TakeDamage(info)));
        }

        private static List<DamageReport> On(List<DamageReport> hits, CharacterBody victim)
        {
            return hits.Where(hit => hit.victimBody == victim && hit.damageInfo.procCoefficient > 0f).ToList();
        }

        // The hits act gives with the player's every hit a crit (the debug toggle), the toggle put back after.
        private static List<DamageReport> Critting(Func<List<DamageReport>> act)
        {
            ElementalistDebug.alwaysCrit = true;
            Player.RecalculateStats();
            try
            {
                return act();
            }
            finally
            {
                ElementalistDebug.alwaysCrit = false;
                Player.RecalculateStats();
            }
        }

        private static EntityState WeaponState => Machine(Player, "Weapon").state;

        [Fact]
        public void J30_IgnitingChop_GrowsWithTheTargetsBurn()
        {
            Axe();
            CharacterBody golem = GolemAhead();
            ElementalistBurn.Apply(golem, null, 4);
            List<DamageReport> hits = On(TapHits("primary", 1.1f), golem);
            DamageReport hit = Assert.Single(hits);
            // 250% plus 4 × 25% = 350% of 12.
            Assert.Equal(42f * GolemArmorFactor, hit.damageDealt, 3);
            Assert.True(hit.damageInfo.HasModdedDamageType(FireAxeSkills.ignitingChopDamageType));
            Assert.Equal(DamageSource.Primary, hit.damageInfo.damageType.damageSource);
        }

        [Fact]
        public void J31_BlisteringCleave_CloseHitsMoreAndCritsGiveBarrier()
        {
            Axe(("ElementalistConflagrantAxePrimary", "ElementalistBlisteringCleave"));
            CharacterBody golem = GolemAhead();
            float barrier = -1f;
            List<DamageReport> hits = On(Critting(() => Hits(() =>
            {
                GlobalEventManager.onServerDamageDealt += ReadBarrier;
                Tap("primary");
                Step(1.2f);
                GlobalEventManager.onServerDamageDealt -= ReadBarrier;
            })), golem);
            DamageReport hit = Assert.Single(hits);
            // 300% × 4/3 at 2 m, doubled by the crit.
            Assert.True(hit.damageInfo.crit);
            Assert.Equal(36f * 4f / 3f * 2f * GolemArmorFactor, hit.damageDealt, 3);
            Assert.Equal(1.2f, hit.damageInfo.procCoefficient);
            // 3% of 110, given as the crit landed.
            Assert.Equal(3.3f, barrier, 3);

            // Read at the swing's hit, before the Burn ticks its crit started.
            void ReadBarrier(DamageReport report)
            {
                if (report.damageInfo.procCoefficient > 0f)
                {
                    barrier = Player.healthComponent.barrier;
                }
            }
        }

        [Fact]
        public void J32_FlaringRend_WideArcAndBurnOnNonCrits()
        {
            Axe(("ElementalistConflagrantAxePrimary", "ElementalistFlaringRend"));
            CharacterBody ahead = GolemAhead();
            // Beside the sword's reach (its box is 2.5 m wide), inside the doubled one.
            CharacterBody beside = Spawn("GolemMaster", 2f, 0f, 1.5f);
            List<DamageReport> hits = Hits(() =>
            {
                GameHost.Press("primary");
                Step(5f);
                GameHost.Release("primary");
            });
            // Held, each swing is cut at 75% by the next: 7 swings in 5 s, each hitting both.
            List<DamageReport> swings = On(hits, ahead).Concat(On(hits, beside)).ToList();
            Assert.Equal(14, swings.Count);
            Assert.All(swings, hit => Assert.Equal(21f * GolemArmorFactor, hit.damageDealt, 3));
            // Fourteen non-crit hits at 50% each, one stack per success; each swing refreshes the Burn.
            int stacks = ElementalistBurn.GetStacks(ahead) + ElementalistBurn.GetStacks(beside);
            Assert.InRange(stacks, 1, 13);
        }

        [Fact]
        public void J33_BlazingGuillotine_CripplingSmashHeldAgainstPrimary()
        {
            Axe();
            CharacterBody golem = GolemAhead();
            List<DamageReport> hits = On(Hits(() =>
            {
                Tap("secondary");
                Step(0.5f);
                // A primary press before 75% of the 1.2 s swing does not cut it.
                Tap("primary");
                Assert.IsType<BlazingGuillotine>(WeaponState);
            }), golem);
            DamageReport hit = Assert.Single(hits);
            Assert.Equal(60f * GolemArmorFactor, hit.damageDealt, 3);
            Assert.Equal(1.2f, hit.damageInfo.procCoefficient);
            Assert.Equal(DamageType.CrippleOnHit, hit.damageInfo.damageType.damageType);
            Assert.Equal(DamageSource.Secondary, hit.damageInfo.damageType.damageSource);
            Assert.True(golem.HasBuff(RoR2Content.Buffs.Cripple));
            Assert.Equal(0, Player.skillLocator.secondary.stock);
            Assert.InRange(Player.skillLocator.secondary.cooldownRemaining, 5.3f, 5.5f);
            // From 75% on, a primary press takes over.
            Step(0.45f);
            Tap("primary");
            Assert.IsType<IgnitingChop>(WeaponState);
        }

        [Fact]
        public void J34_DeflagratingStrike_WeakensForFiveSeconds()
        {
            Axe(("ElementalistConflagrantAxeSecondary", "ElementalistDeflagratingStrike"));
            CharacterBody golem = GolemAhead();
            List<DamageReport> hits = On(TapHits("secondary", 0.5f), golem);
            DamageReport hit = Assert.Single(hits);
            Assert.Equal(48f * GolemArmorFactor, hit.damageDealt, 3);
            Assert.Equal(DamageSource.Secondary, hit.damageInfo.damageType.damageSource);
            Assert.True(golem.HasBuff(RoR2Content.Buffs.Weak));
            Assert.True(golem.HasBuff(FireAxeSkills.deflagratedBuff));
            Assert.True(FireAxeSkills.deflagratedBuff.isHidden);
            Assert.InRange(Player.skillLocator.secondary.cooldownRemaining, 3.3f, 3.5f);
            Step(4.6f);
            Assert.True(golem.HasBuff(RoR2Content.Buffs.Weak));
            Step(0.2f);
            Assert.False(golem.HasBuff(RoR2Content.Buffs.Weak));
            Assert.False(golem.HasBuff(FireAxeSkills.deflagratedBuff));
        }

        [Fact]
        public void J35_MagmaCleft_BlastThreeMetresAhead()
        {
            Axe(("ElementalistConflagrantAxeSecondary", "ElementalistMagmaCleft"));
            // The blast's centre is 3 m ahead of the feet: 2 m from the first, 6 m from the second.
            (CharacterBody near, CharacterBody far) = GolemsAt(5f, 9f);
            int cracks = UnityEngine.Object.FindObjectsOfType<FireAxeVisuals.CleftRock>().Length;
            List<DamageReport> hits = TapHits("secondary", 0.5f);
            DamageReport hit = Assert.Single(On(hits, near));
            Assert.Equal(72f * GolemArmorFactor, hit.damageDealt, 3);
            Assert.Equal(DamageSource.Secondary, hit.damageInfo.damageType.damageSource);
            Assert.Empty(On(hits, far));
            Assert.True(UnityEngine.Object.FindObjectsOfType<FireAxeVisuals.CleftRock>().Length > cracks);
            Assert.InRange(Player.skillLocator.secondary.cooldownRemaining, 6.3f, 6.5f);
        }

        [Fact]
        public void J36_FieryCharge_RunsOverArmouredAndBouncesOffHeavies()
        {
            Axe();
            // A Commando (mass 100) in the way is run over once; a Golem (mass 1000) stops the charge.
            CharacterBody commando = Spawn("CommandoMonsterMaster", 0f, 0f, 6f);
            GameHost.SetAim(new Vector3(0f, 1f, 1000f));
            float armor = Player.armor;
            List<DamageReport> hits = Hits(() =>
            {
                Tap("utility");
                Step(0.3f);
                Assert.Equal(21f, Player.characterMotor.velocity.z, 3);
                Assert.Equal(armor + 30f, Player.armor);
                Step(1.25f);
            });
            DamageReport hit = Assert.Single(On(hits, commando));
            Assert.Equal(30f, hit.damageDealt, 3);
            Assert.Equal(DamageSource.Utility, hit.damageInfo.damageType.damageSource);
            // Ended at 1.5 s: the armour gone, the speed carried on and fading over 0.5 s.
            Assert.Equal(armor, Player.armor);
            Assert.InRange(Player.characterMotor.velocity.z, 15f, 21f);
            Step(0.5f);
            Assert.Equal(0f, Player.characterMotor.velocity.z, 3);

            CharacterBody golem = Spawn("GolemMaster", 0f, 0f, Player.transform.position.z + 4f);
            Player.skillLocator.utility.stock = 1;
            hits = TapHits("utility", 0.2f);
            Assert.Single(On(hits, golem));
            Assert.IsNotType<FieryCharge>(Machine(Player, "Body").state);
            Assert.True(Player.characterMotor.velocity.z < 0f);
            Assert.True(Player.characterMotor.velocity.y > 0f);
        }

        [Fact]
        public void J37_IncineratingVault_BlastsAndLaunchesUp()
        {
            Axe(("ElementalistConflagrantAxeUtility", "ElementalistIncineratingVault"));
            (CharacterBody near, CharacterBody far) = GolemsAt(4f, 12f);
            List<DamageReport> hits = TapHits("utility", 0.1f);
            DamageReport hit = Assert.Single(On(hits, near));
            Assert.Equal(24f * GolemArmorFactor, hit.damageDealt, 3);
            Assert.Equal(DamageSource.Utility, hit.damageInfo.damageType.damageSource);
            Assert.NotEqual(Vector3.zero, hit.damageInfo.force);
            Assert.Empty(On(hits, far));
            // Launched at 30 m/s, less what gravity took since.
            Assert.InRange(Player.characterMotor.velocity.y, 26f, 28f);
            Assert.True(Player.transform.position.y > 2f);
            Assert.Equal(0, Player.skillLocator.utility.stock);
        }

        [Fact]
        public void J38_SuperheatedExecutioner_DoublesHitsOnLowHealthTargets()
        {
            Axe(("ElementalistConflagrantAxeUtility", "ElementalistSuperheatedExecutioner"));
            CharacterBody golem = GolemAhead();
            golem.healthComponent.health = 100f;
            Tap("utility");
            Step(0.2f);
            Assert.True(Player.HasBuff(FireAxeSkills.executionerBuff));
            Assert.Equal(10.5f, Player.moveSpeed, 3);
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<FireAxeVisuals.ExecutionerSkull>());
            List<DamageReport> hits = On(TapHits("primary", 1f), golem);
            DamageReport hit = Assert.Single(hits);
            // Below 25% (120 of 480): 250% doubled.
            Assert.Equal(60f * GolemArmorFactor, hit.damageDealt, 3);
            Assert.Equal(DamageColorIndex.WeakPoint, hit.damageInfo.damageColorIndex);
            Step(3f);
            Assert.False(Player.HasBuff(FireAxeSkills.executionerBuff));
            Assert.Equal(7f, Player.moveSpeed, 3);
        }

        // J30/J31 rules: the Chop's bonus stops at six stacks and needs an attacker body; the Cleave falls from 4/3 at
        // 2 m to 1 at 6 m, and a non-crit gives no barrier.
        [Fact]
        public void J30_J31_ChopCapAndAttackerCleaveFalloffAndNoCritBarrier()
        {
            Axe();
            (CharacterBody near, CharacterBody far) = GolemsAt(4f, 8f);
            ElementalistBurn.Apply(near, null, 8);
            Assert.Equal(30f * 1.6f * GolemArmorFactor, Deal(near, Player.gameObject, 30f, false, FireAxeSkills.ignitingChopDamageType).damageDealt, 3);
            Assert.Equal(30f * GolemArmorFactor, Deal(near, null, 30f, false, FireAxeSkills.ignitingChopDamageType).damageDealt, 3);
            Assert.Equal(30f * GolemArmorFactor, Deal(far, Player.gameObject, 30f, false, FireAxeSkills.ignitingChopDamageType).damageDealt, 3);

            Assert.Equal(36f * 3.5f / 3f * GolemArmorFactor, Deal(near, Player.gameObject, 36f, false, FireAxeSkills.blisteringCleaveDamageType).damageDealt, 3);
            Assert.Equal(36f * GolemArmorFactor, Deal(far, Player.gameObject, 36f, false, FireAxeSkills.blisteringCleaveDamageType).damageDealt, 3);
            Assert.Equal(0f, Player.healthComponent.barrier);
        }

        // J38 rules: strictly below 25% only; on top of the Chop's factor; any hit the buffed attacker deals, Burn
        // ticks included; none once the buff is gone.
        [Fact]
        public void J38_Executioner_StrictThresholdStacksWithChopAndBurnTicks()
        {
            Axe(("ElementalistConflagrantAxeUtility", "ElementalistSuperheatedExecutioner"));
            (CharacterBody low, CharacterBody quarter) = GolemsAt(4f, 8f);
            Tap("utility");
            quarter.healthComponent.health = 120f;
            low.healthComponent.health = 119f;
            Assert.Equal(30f * GolemArmorFactor, Deal(quarter, Player.gameObject, 30f, false, null).damageDealt, 3);
            DamageReport plain = Deal(low, Player.gameObject, 30f, false, null);
            Assert.Equal(60f * GolemArmorFactor, plain.damageDealt, 3);
            Assert.Equal(DamageColorIndex.WeakPoint, plain.damageInfo.damageColorIndex);
            ElementalistBurn.Apply(low, Player, 4);
            Assert.Equal(30f * 1.4f * 2f * GolemArmorFactor, Deal(low, Player.gameObject, 30f, false, FireAxeSkills.ignitingChopDamageType).damageDealt, 3);

            low.healthComponent.health = 119f;
            List<DamageReport> ticks = Hits(() => Step(1f)).Where(hit => hit.victimBody == low).ToList();
            Assert.NotEmpty(ticks);
            Assert.All(ticks, tick => Assert.Equal(DamageColorIndex.WeakPoint, tick.damageInfo.damageColorIndex));
            ElementalistBurn.ConsumeAll(low);
            Step(3.2f);
            Assert.False(Player.HasBuff(FireAxeSkills.executionerBuff));
            low.healthComponent.health = 100f;
            Assert.Equal(30f * GolemArmorFactor, Deal(low, Player.gameObject, 30f, false, null).damageDealt, 3);
        }

        // J32 rule: a crit never rolls the Rend's own Burn; it gets just the one stack every crit gives (J19).
        [Fact]
        public void J32_FlaringRend_CritsBurnOnlyThroughThePassive()
        {
            Axe(("ElementalistConflagrantAxePrimary", "ElementalistFlaringRend"));
            var golems = new[] { GolemAhead(), Spawn("GolemMaster", 2f, 0f, 1.5f), Spawn("GolemMaster", -2f, 0f, 1.5f) };
            Assert.Equal(3, Critting(() => TapHits("primary", 0.5f)).Count(hit => hit.damageInfo.crit));
            Assert.All(golems, golem => Assert.Equal(1, ElementalistBurn.GetStacks(golem)));
        }

        // J36 rules: a primary press ends the charge early; a mass right at the threshold counts as heavy.
        [Fact]
        public void J36_FieryCharge_PrimaryEndsItAndTheThresholdIsHeavy()
        {
            Axe();
            GameHost.SetAim(new Vector3(0f, 1f, 1000f));
            Tap("utility");
            Step(0.3f);
            Tap("primary");
            Step(0.05f);
            Assert.IsNotType<FieryCharge>(Machine(Player, "Body").state);
            Assert.False(Player.HasBuff(FireAxeSkills.fieryChargeArmorBuff));

            CharacterBody commando = Spawn("CommandoMonsterMaster", 0f, 0f, Player.transform.position.z + 4f);
            commando.characterMotor.mass = FireAxeSkills.HeavyMassThreshold;
            Step(6f);
            Assert.Single(On(TapHits("utility", 0.2f), commando));
            Assert.True(Player.characterMotor.velocity.z < 0f);
        }

        // J35/J36: aiming straight down puts the Cleft's blast at the feet; aiming straight up charges along the
        // body's facing.
        [Fact]
        public void J35_J36_StraightDownOrUpAim()
        {
            Axe(("ElementalistConflagrantAxeSecondary", "ElementalistMagmaCleft"));
            CharacterBody behind = Spawn("GolemMaster", 0f, 0f, -4f);
            GameHost.SetAim(new Vector3(0f, -10f, 0f));
            Assert.Single(On(TapHits("secondary", 0.5f), behind));

            Axe();
            GameHost.SetAim(new Vector3(0f, 100f, 0f));
            Tap("utility");
            Step(0.3f);
            Assert.Equal(21f, Vector3.Dot(Player.characterMotor.velocity, Player.characterDirection.forward), 3);
            Assert.Equal(0f, Player.characterMotor.velocity.y);
        }
    }
}
