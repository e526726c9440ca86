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
                for (int i = 0; i < 4; i++)
                {
                    Tap("primary");
                    Step(i == 2 ? 1.2f : 0.7f);
                    steps.Add(Combo.step);
                }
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
            List<DamageReport> hits = Hits(() =>
            {
                for (int i = 0; i < 3; i++)
                {
                    Tap("primary");
                    Step(i == 2 ? 1.2f : 0.7f);
                    burn.Add(Burn(front));
                }
            });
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
    }
}
