// J39-J48: the Smoldering Crossbow's shot and its nine skills, each through the start with the variant chosen.
using System;
using System.Collections.Generic;
using System.Linq;
using ElementalistMod.Survivors.Elementalist.Components;
using ElementalistMod.Survivors.Elementalist.Elements.Fire;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace ElementalistMod.Tests
{
    public class CrossbowTests : GameTest
    {
        // The player with the crossbow and these variants, its crit chance at 0 so no hit rolls a crit (and adds
        // Burn through the passive), after 10 s in which earlier tests' bolts (10 s at most), embedded bolts and
        // smoke have gone.
        private static CharacterBody Crossbow(params (string row, string skill)[] choices)
        {
            Step(10f);
            return RespawnNoCrit("SmolderingCrossbow", choices);
        }

        // A Golem 10 m ahead, aimed at.
        private CharacterBody GolemAhead()
        {
            CharacterBody golem = Spawn("GolemMaster", 0f, 0f, 10f);
            GameHost.SetAim(golem.corePosition);
            return golem;
        }

        // J39: a bolt flies as its projectile with the model's bolt as ghost, hits for coefficient x damage with force
        // 200 and its source and modded type; a bolt that meets the ground embeds there for 5 s.
        [Fact]
        public void J39_CrossbowShot_BoltFliesWithModelGhostAndEmbedsInGround()
        {
            CharacterBody player = Crossbow();
            CharacterBody golem = GolemAhead();
            List<DamageReport> hits = Hits(() =>
            {
                Tap("primary");
                GameObject bolt = Assert.Single(Live("ElementalistBlisteringBolt"));
                Assert.Equal("ElementalistCrossbowBoltGhost(Clone)", bolt.GetComponent<ProjectileController>().ghost.name);
                Assert.Equal(200f, bolt.GetComponent<ProjectileDamage>().force);
                Step(0.5f);
            });
            DamageReport hit = Assert.Single(hits);
            Assert.Same(golem, hit.victimBody);
            Assert.Same(player, hit.attackerBody);
            Assert.Equal(15f, hit.damageInfo.damage);
            Assert.Equal(200f, hit.damageInfo.force.magnitude, 3);
            Assert.Equal(DamageSource.Primary, hit.damageInfo.damageType.damageSource);
            Assert.True(hit.damageInfo.HasModdedDamageType(FireCrossbowSkills.blisteringBoltsDamageType));
            Assert.Empty(Live("ElementalistEmbeddedBolt"));

            GameHost.SetAim(new Vector3(0f, 0f, 4f));
            Tap("primary");
            Step(0.5f);
            GameObject embedded = Assert.Single(Live("ElementalistEmbeddedBolt"));
            Assert.Equal(3, embedded.GetComponentsInChildren<MeshRenderer>().Length);
            Assert.True(embedded.transform.position.y < 0f && embedded.transform.position.z > 2f, "sunk in the ground ahead");
            Step(5f);
            Assert.Empty(Live("ElementalistEmbeddedBolt"));
        }

        // J39: only terrain embeds a bolt; the piercing Flaring Bolt's embedded bolt is twice the size; bolts not
        // built as primaries (Pyrobolt) never embed.
        [Fact]
        public void J39_EmbedOnlyOnTerrainScaledByBolt()
        {
            Crossbow(("ElementalistSmolderingCrossbowPrimary", "ElementalistFlaringBolt"),
                ("ElementalistSmolderingCrossbowSecondary", "ElementalistPyrobolt"));
            GameHost.SetAim(new Vector3(0f, 0f, 6f));
            GameHost.Press("primary");
            Step(1.2f);
            GameHost.Release("primary");
            Step(0.5f);
            Assert.Equal(2f, Assert.Single(Live("ElementalistEmbeddedBolt")).transform.localScale.x);
            Step(5f);

            Tap("secondary");
            Step(0.5f);
            Assert.Empty(Live("ElementalistEmbeddedBolt"));
        }

        // J40: each hit gives +1% attack speed up to 15 stacks; all stacks go 2 s after the last hit.
        [Fact]
        public void J40_BlisteringBolts_HitsStackAttackSpeedThenClearTogether()
        {
            CharacterBody player = Crossbow();
            GolemAhead();
            List<DamageReport> hits = Hits(() =>
            {
                GameHost.Press("primary");
                Step(0.4f);
                Assert.Equal(1, player.GetBuffCount(FireCrossbowSkills.blisteringBoltsBuff));
                Step(5.5f);
                GameHost.Release("primary");
                Step(0.5f);
            });
            Assert.True(hits.Count > 15, hits.Count + " hits");
            Assert.All(hits, hit => Assert.Equal(15f, hit.damageInfo.damage));
            Assert.Equal(15, player.GetBuffCount(FireCrossbowSkills.blisteringBoltsBuff));
            Assert.Equal(1.15f, player.attackSpeed, 4);
            Step(1.2f);
            Assert.Equal(15, player.GetBuffCount(FireCrossbowSkills.blisteringBoltsBuff));
            Step(0.5f);
            Assert.Equal(0, player.GetBuffCount(FireCrossbowSkills.blisteringBoltsBuff));
            Step(0.1f);
            Assert.Equal(1f, player.attackSpeed);
        }

        // J41: a full charge fires the piercing bolt for 500%, hitting each target in its path once.
        [Fact]
        public void J41_FlaringBolt_FullChargePiercesFor500()
        {
            Crossbow(("ElementalistSmolderingCrossbowPrimary", "ElementalistFlaringBolt"));
            CharacterBody near = Spawn("GolemMaster", 0f, 0f, 10f);
            CharacterBody far = Spawn("GolemMaster", 0f, 0f, 20f);
            GameHost.SetAim(new Vector3(0f, near.corePosition.y, 30f));
            List<DamageReport> hits = Hits(() =>
            {
                GameHost.Press("primary");
                Step(1.2f);
                Assert.Empty(Live("ElementalistFlaringBoltPiercing"));
                GameHost.Release("primary");
                Step(0.1f);
                Assert.Single(Live("ElementalistFlaringBoltPiercing"));
                Step(1f);
            });
            Assert.Equal(new[] { near, far }, hits.Select(hit => hit.victimBody));
            Assert.All(hits, hit => Assert.Equal(60f, hit.damageInfo.damage, 3));
        }

        // J41: a tap fires at once near 150%, the plain bolt stopping at the first target; half a charge gives the
        // midpoint of 150% and 500%.
        [Fact]
        public void J41_TapFiresAtOnceAndDamageFollowsCharge()
        {
            Crossbow(("ElementalistSmolderingCrossbowPrimary", "ElementalistFlaringBolt"));
            CharacterBody near = Spawn("GolemMaster", 0f, 0f, 10f);
            Spawn("GolemMaster", 0f, 0f, 20f);
            GameHost.SetAim(new Vector3(0f, near.corePosition.y, 30f));
            List<DamageReport> tapped = Hits(() =>
            {
                Tap("primary");
                Step(0.05f);
                Assert.Single(Live("ElementalistFlaringBolt"));
                Step(1f);
            });
            Assert.Same(near, Assert.Single(tapped).victimBody);
            Assert.InRange(tapped[0].damageInfo.damage, 18f, 21f);

            List<DamageReport> half = Hits(() =>
            {
                GameHost.Press("primary");
                Step(0.5f);
                GameHost.Release("primary");
                Step(1f);
            });
            Assert.InRange(Assert.Single(half).damageInfo.damage, 36f, 42f);
        }

        // J42: 50% on impact, the bolt sticks and shakes, and 1 s later explodes for 150% within 3.5 m.
        [Fact]
        public void J42_VolatileBolt_SticksThenExplodes()
        {
            Crossbow(("ElementalistSmolderingCrossbowPrimary", "ElementalistVolatileBolt"));
            CharacterBody struck = GolemAhead();
            CharacterBody beside = Spawn("GolemMaster", 2f, 0f, 10f);
            Spawn("GolemMaster", 8f, 0f, 10f);
            List<DamageReport> impact = TapHits("primary", 0.4f);
            Assert.Same(struck, Assert.Single(impact).victimBody);
            Assert.Equal(6f, impact[0].damageInfo.damage);
            GameObject bolt = Assert.Single(Live("ElementalistVolatileBolt"));
            Assert.True(bolt.GetComponent<ProjectileStickOnImpact>().stuck);
            Assert.NotEqual(Vector3.zero, bolt.GetComponent<ProjectileController>().ghost.transform.Find("Shake").localPosition);

            List<DamageReport> blast = Hits(() => Step(1f));
            Assert.Equal(new[] { struck, beside }, blast.Select(hit => hit.victimBody).OrderBy(body => body.transform.position.x));
            Assert.All(blast, hit => Assert.Equal(18f, hit.damageInfo.damage));
            Assert.False(bolt);
        }

        // J43: five 100% bolts over 0.6 s at base attack speed, then a 4 s cooldown that a second press can't skip.
        [Fact]
        public void J43_SizzlingVolley_FiveBoltsThenCooldown()
        {
            CharacterBody player = Crossbow();
            GolemAhead();
            List<DamageReport> hits = Hits(() =>
            {
                Tap("secondary");
                Step(0.4f);
                Assert.InRange(Live("ElementalistSizzlingVolleyBolt").Length, 1, 3);
                Step(0.6f);
                Tap("secondary");
                Step(1f);
            });
            Assert.Equal(5, hits.Count);
            Assert.All(hits, hit => Assert.Equal(12f, hit.damageInfo.damage));
            Assert.All(hits, hit => Assert.Equal(DamageSource.Secondary, hit.damageInfo.damageType.damageSource));
            Assert.Equal(0, player.skillLocator.secondary.stock);
            Assert.InRange(player.skillLocator.secondary.cooldownRemaining, 1.8f, 2f);
        }

        // J43: the bolt count is floor(5 x attack speed): 6 at +30% attack speed.
        [Fact]
        public void J43_MoreBoltsWithAttackSpeed()
        {
            CharacterBody player = Crossbow();
            GolemAhead();
            player.AddTimedBuff(FireCrossbowSkills.overheatedBuff, 3f);
            Step(0.05f);
            Assert.Equal(1.3f, player.attackSpeed, 4);
            Assert.Equal(6, TapHits("secondary", 1f).Count);
        }

        // J44: the bola does nothing on impact; 0.5 s after sticking it pulls the non-boss enemies within 15 m to it,
        // then blasts for 200% in 15 m, stunning.
        [Fact]
        public void J44_BlazingBola_PullsNonBossEnemiesThenStunningBlast()
        {
            Crossbow(("ElementalistSmolderingCrossbowSecondary", "ElementalistBlazingBola"));
            CharacterBody struck = GolemAhead();
            CharacterBody side = Spawn("GolemMaster", 10f, 0f, 12f);
            CharacterBody boss = Spawn("GolemMaster", -8f, 0f, 10f);
            boss.isChampion = true;
            CharacterBody away = Spawn("GolemMaster", 0f, 0f, 30f);
            string[] log = null;
            List<DamageReport> hits = Hits(() =>
            {
                Tap("secondary");
                Step(0.4f);
                Assert.True(Assert.Single(Live("ElementalistBlazingBola")).GetComponent<ProjectileStickOnImpact>().stuck);
                Assert.Equal(480f, struck.healthComponent.health);
                log = Capture(() => Step(0.5f));
            });
            Assert.Contains(log, line => line.Contains("Blazing Bola: pulling 2 enemies over 0.1 s, stuck in an enemy"));
            Assert.True(Vector3.Distance(side.footPosition, struck.footPosition) < 2f, "pulled in: " + side.footPosition);
            Assert.Equal(new Vector3(-8f, 0f, 10f), boss.footPosition);
            Assert.Equal(new HashSet<CharacterBody> { boss, side, struck }, hits.Select(hit => hit.victimBody).ToHashSet());
            Assert.Equal(3, hits.Count);
            Assert.All(hits, hit => Assert.Equal(24f, hit.damageInfo.damage));
            Assert.All(hits, hit => Assert.Equal(DamageType.Stun1s, hit.damageInfo.damageType.damageType));
            Assert.IsType<EntityStates.StunState>(Machine(side, "Body").state);
            Assert.Equal(480f, away.healthComponent.health);
            Assert.Empty(Live("ElementalistBlazingBola"));
        }

        // J44: a bola stuck in the ground pulls from 1 m above it; one that never sticks does nothing and goes.
        [Fact]
        public void J44_BolaStuckInMapOrNeverStuck()
        {
            Crossbow(("ElementalistSmolderingCrossbowSecondary", "ElementalistBlazingBola"));
            CharacterBody golem = Spawn("GolemMaster", 0f, 0f, 10f);
            GameHost.SetAim(new Vector3(0f, 0f, 4f));
            string[] log = null;
            Assert.Single(Hits(() => log = Capture(() =>
            {
                Tap("secondary");
                Step(1f);
            })));
            Assert.Contains(log, line => line.Contains("stuck in the map, ground 1.0 m under it"));
            Assert.InRange(golem.footPosition.z, 4f, 6f);

            Step(5f);
            GameHost.SetAim(new Vector3(0f, 50f, -10f));
            Assert.Empty(Hits(() => log = Capture(() =>
            {
                Tap("secondary");
                Step(2f);
                Assert.Single(Live("ElementalistBlazingBola"));
                Step(4.5f);
            })));
            Assert.DoesNotContain(log, line => line.Contains("Blazing Bola: pulling"));
            Assert.Empty(Live("ElementalistBlazingBola"));
        }

        // J45: a 150% bolt that gives the target 3 Burn stacks.
        [Fact]
        public void J45_Pyrobolt_Inflicts3BurnStacks()
        {
            Crossbow(("ElementalistSmolderingCrossbowSecondary", "ElementalistPyrobolt"));
            CharacterBody golem = GolemAhead();
            DamageReport hit = Assert.Single(TapHits("secondary", 0.5f), hit => hit.damageInfo.procCoefficient > 0f);
            Assert.Equal(18f, hit.damageInfo.damage);
            Assert.Equal(DamageSource.Secondary, hit.damageInfo.damageType.damageSource);
            Assert.Equal(3, ElementalistBurn.GetStacks(golem));
        }

        // J46: a 10 m blast at the feet for 150%, the body launched up 26 and back 32 m/s, facing held on the aim.
        [Fact]
        public void J46_ExplosiveBlast_BlastsAtFeetAndLaunchesUpAndBack()
        {
            CharacterBody player = Crossbow();
            CharacterBody near = Spawn("GolemMaster", 0f, 0f, 6f);
            Spawn("GolemMaster", 0f, 0f, 15f);
            GameHost.SetAim(new Vector3(0f, 1.5f, 10f));
            GameHost.SetMove(1f, 0f);
            DamageReport hit = Assert.Single(TapHits("utility", 0.05f));
            Assert.Same(near, hit.victimBody);
            Assert.Equal(18f, hit.damageInfo.damage);
            Assert.Equal(DamageSource.Utility, hit.damageInfo.damageType.damageSource);
            Vector3 velocity = player.characterMotor.velocity;
            Assert.InRange(velocity.y, 22f, 26f);
            Assert.InRange(velocity.z, -32f, -29f);
            Step(0.5f);
            Assert.True(player.transform.position.y > 5f && player.transform.position.z < -8f, "launched to " + player.transform.position);
            // Held on the aim (+z) while moving along +x, then free to turn to the move.
            Assert.InRange(Vector3.Angle(Vector3.forward, player.characterDirection.forward), 0f, 2f);
            Step(0.5f);
            Assert.InRange(Vector3.Angle(Vector3.right, player.characterDirection.forward), 0f, 2f);
        }

        // J47: a 10 m blast for 100%, then smoke that cloaks the caster inside it and makes the enemy AI drop it as
        // target, with the vignette; all of it gone after 4 s.
        [Fact]
        public void J47_SmokeBomb_CloaksAndDropsEnemyTarget()
        {
            CharacterBody player = Crossbow(("ElementalistSmolderingCrossbowUtility", "ElementalistSmokeBomb"));
            CharacterBody golem = Spawn("GolemMaster", 0f, 0f, 6f);
            BaseAI ai = golem.master.GetComponent<BaseAI>();
            Step(0.1f);
            Assert.Same(player, ai.currentEnemy.characterBody);
            DamageReport hit = Assert.Single(TapHits("utility", 0.5f));
            Assert.Same(golem, hit.victimBody);
            Assert.Equal(12f, hit.damageInfo.damage);
            Assert.True(player.HasBuff(RoR2Content.Buffs.Cloak));
            Assert.Null(ai.currentEnemy.characterBody);
            Canvas vignette = UnityEngine.Object.FindObjectsOfType<SmokeVignette>().Single().GetComponent<Canvas>();
            Assert.True(vignette.enabled);
            Step(4f);
            Assert.False(player.HasBuff(RoR2Content.Buffs.Cloak));
            Assert.Same(player, ai.currentEnemy.characterBody);
            Assert.False(vignette.enabled);
            Assert.Empty(Live("ElementalistSmokeBombZone"));
        }

        // J47: only a body whose core is within 10 m of the zone stays cloaked; one that walks out loses it.
        [Fact]
        public void J47_CloakOnlyInsideZone()
        {
            CharacterBody player = Crossbow(("ElementalistSmolderingCrossbowUtility", "ElementalistSmokeBomb"));
            Tap("utility");
            GameHost.SetMove(0f, -1f);
            Step(1f);
            Assert.True(player.HasBuff(RoR2Content.Buffs.Cloak), "inside at " + player.transform.position);
            Step(1.5f);
            Assert.True(player.transform.position.z < -10.5f);
            Assert.False(player.HasBuff(RoR2Content.Buffs.Cloak));
        }

        // J48: 4 s of +30% attack speed and +50% move speed, with the aura; all gone after.
        [Fact]
        public void J48_OverheatedSystems_SpeedsUpFor4Seconds()
        {
            CharacterBody player = Crossbow(("ElementalistSmolderingCrossbowUtility", "ElementalistOverheatedSystems"));
            Tap("utility");
            Step(0.1f);
            Assert.True(player.HasBuff(FireCrossbowSkills.overheatedBuff));
            Assert.Equal(1.3f, player.attackSpeed, 4);
            Assert.Equal(10.5f, player.moveSpeed, 4);
            Assert.NotNull(player.GetComponent<SolarFlareAura>());
            Step(4f);
            Assert.False(player.HasBuff(FireCrossbowSkills.overheatedBuff));
            Assert.Equal(1f, player.attackSpeed);
            Assert.Equal(7f, player.moveSpeed);
            Assert.Null(player.GetComponent<SolarFlareAura>());
        }
    }
}
