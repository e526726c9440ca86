using System.Collections.Generic;
using System.Linq;
using ElementalistMod.Survivors.Elementalist.Elements.Fire;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;

namespace ElementalistMod.Tests
{
    public class BurnTests : GameTest
    {
        // A hit as the game deals it, through the victim's TakeDamage and the server damage event.
        internal static void Hit(CharacterBody attacker, CharacterBody victim, bool crit, float proc, bool burnTag = false)
        {
            var info = new DamageInfo { attacker = attacker.gameObject, damage = 1f, crit = crit, procCoefficient = proc };
            if (burnTag)
            {
                info.AddModdedDamageType(ElementalistBurn.applyBurnDamageType);
            }
            victim.healthComponent.TakeDamage(info);
        }

        private static bool Burning(CharacterBody body) => body.GetComponent<ElementalistBurnController>();

        // J18: three Burn-tagged hits from the 12-damage Elementalist give 3 stacks: 18 damage a second in 0.25 s
        // DoT ticks (proc 0, no crit, no tag); one stack falls 2 s after the last refresh, then one each 2 s.
        [Fact]
        public void J18_TaggedHitsStackBurnThatTicksAndDecays()
        {
            CharacterBody player = Respawn("InfernalSword");
            CharacterBody golem = Spawn("GolemMaster", 30f, 0f, 0f);
            List<DamageInfo> ticks = HitsOn(golem, () =>
            {
                for (int i = 0; i < 3; i++)
                {
                    Hit(player, golem, false, 0f, true);
                }
                Assert.Equal(3, ElementalistBurn.GetStacks(golem));
                Step(1.9f);
            }).Skip(3).ToList();
            Assert.Equal(3, ElementalistBurn.GetStacks(golem));
            // 7 ticks on the 0.25 s grid: 1.75 s at 18 a second.
            Assert.Equal(7, ticks.Count);
            Assert.InRange(ticks.Sum(tick => tick.damage), 31.3f, 31.8f);
            Assert.All(ticks, tick =>
            {
                Assert.Equal(DamageType.DoT, tick.damageType.damageType);
                Assert.Equal(0f, tick.procCoefficient);
                Assert.False(tick.crit);
                Assert.Same(player.gameObject, tick.attacker);
                Assert.Equal(DamageColorIndex.Item, tick.damageColorIndex);
                Assert.False(tick.HasModdedDamageType(ElementalistBurn.applyBurnDamageType));
            });
            Step(0.2f);
            Assert.Equal(2, ElementalistBurn.GetStacks(golem));
            Step(2f);
            Assert.Equal(1, ElementalistBurn.GetStacks(golem));
            Step(2.1f);
            Assert.Equal(0, ElementalistBurn.GetStacks(golem));
            Assert.False(Burning(golem));
        }

        // J18: the guards of Apply, Refresh and Consume; a Burn with no attacker yet deals nothing; Consume flushes the
        // pool before taking stacks; a dead victim gains none.
        [Fact]
        public void J18_ApplyRefreshConsumeGuards()
        {
            CharacterBody player = Respawn("InfernalSword");
            CharacterBody golem = Spawn("GolemMaster", 30f, 0f, 0f);
            ElementalistBurn.Apply(golem, player, 0);
            ElementalistBurn.Refresh(golem, player);
            Assert.Equal(0, ElementalistBurn.GetStacks(golem));
            Assert.False(Burning(golem));
            Assert.Equal(0, ElementalistBurn.GetStacks(null));

            Assert.Empty(HitsOn(golem, () =>
            {
                ElementalistBurn.Apply(golem, null, 2);
                Step(0.6f);
            }));
            Assert.Equal(2, ElementalistBurn.GetStacks(golem));
            ElementalistBurn.Refresh(golem, player);
            List<DamageInfo> flushed = HitsOn(golem, () =>
            {
                Step(0.1f);
                Assert.Equal(2, ElementalistBurn.Consume(golem, 5));
            });
            Assert.Single(flushed);
            Assert.InRange(flushed[0].damage, 1.1f, 1.3f);
            Assert.Equal(0, ElementalistBurn.Consume(golem, 1));
            Assert.Equal(0, ElementalistBurn.ConsumeAll(golem));

            golem.healthComponent.TakeDamage(new DamageInfo { damage = 10000f });
            ElementalistBurn.Apply(golem, player, 3);
            Assert.Equal(0, ElementalistBurn.GetStacks(golem));
        }

        // J18: the ticks follow the attacker's live damage and keep its last value after it is gone; the controller
        // goes when the victim dies, stacks and all.
        [Fact]
        public void J18_BurnFollowsAttackerAndEndsWithVictim()
        {
            CharacterBody attacker = Spawn("GolemMaster", 30f, 0f, 0f);
            CharacterBody golem = Spawn("GolemMaster", -30f, 0f, 0f);
            ElementalistBurn.Apply(golem, attacker, 1);
            attacker.baseDamage = 40f;
            attacker.MarkAllStatsDirty();
            Step(0.3f);
            // 1 stack of 40 damage: 5 a tick (20 a tick with the golem's 20); then the attacker goes and it stays 5.
            List<DamageInfo> ticks = HitsOn(golem, () =>
            {
                Step(0.5f);
                UnityEngine.Object.Destroy(attacker.gameObject);
                Step(0.6f);
            });
            Assert.InRange(ticks.Count, 4, 5);
            Assert.All(ticks, tick => Assert.InRange(tick.damage, 4.7f, 5.3f));

            golem.healthComponent.TakeDamage(new DamageInfo { damage = 10000f });
            Step(0.1f);
            Assert.False(Burning(golem));
        }

        // J19: an Elementalist crit adds a stack; a non-crit hit adds none and only refreshes a Burn already there,
        // restarting its 2 s; the ticks never feed it.
        [Fact]
        public void J19_CritsStackBurnOtherHitsRefreshIt()
        {
            CharacterBody player = Respawn("InfernalSword");
            CharacterBody golem = Spawn("GolemMaster", 30f, 0f, 0f);
            CharacterBody other = Spawn("GolemMaster", -30f, 0f, 0f);
            Hit(player, golem, true, 1f);
            Hit(player, other, false, 1f);
            Assert.Equal(1, ElementalistBurn.GetStacks(golem));
            Assert.Equal(0, ElementalistBurn.GetStacks(other));
            Assert.False(Burning(other));
            Step(1.5f);
            Hit(player, golem, false, 1f);
            Step(1.5f);
            // Without the refresh the stack would have fallen at 2 s; the ticks between added none.
            Assert.Equal(1, ElementalistBurn.GetStacks(golem));
            Step(0.6f);
            Assert.Equal(0, ElementalistBurn.GetStacks(golem));
        }

        // J19: a crit that carries the Burn tag adds 2 stacks; hits with proc 0 and hits by others feed nothing.
        [Fact]
        public void J19_TaggedCritsProcZeroAndOtherAttackers()
        {
            CharacterBody player = Respawn("InfernalSword");
            CharacterBody golem = Spawn("GolemMaster", 30f, 0f, 0f);
            CharacterBody other = Spawn("GolemMaster", -30f, 0f, 0f);
            Hit(player, golem, true, 1f, true);
            Assert.Equal(2, ElementalistBurn.GetStacks(golem));
            Hit(player, other, true, 0f);
            Hit(golem, other, true, 1f);
            Assert.Equal(0, ElementalistBurn.GetStacks(other));
        }
    }
}
