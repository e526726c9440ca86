using System;
using System.Collections.Generic;
using ElementalistMod.Survivors.Elementalist;
using ElementalistMod.Survivors.Elementalist.SkillStates;
using RoR2;
using Xunit;

namespace ElementalistMod.Tests
{
    public class BombTests : GameTest
    {
        // The hits other than Burn ticks (a crit bomb also burns, J19).
        private static List<DamageInfo> Blasts(CharacterBody victim, Action act) =>
            HitsOn(victim, act).FindAll(hit => hit.damageType.damageType != DamageType.DoT);

        // J49: the special key throws the bomb; on impact it deals 2.5 x 12 to every enemy within 16 m alike, none
        // beyond; the one charge recharges for 10 s; the description shows the coefficient.
        [Fact]
        public void J49_BombExplodesInSixteenMetresWithoutFalloff()
        {
            CharacterBody player = Respawn("ConflagrantAxe");
            CharacterBody golem = Spawn("GolemMaster", 0f, 0f, 12f);
            CharacterBody near = Spawn("GolemMaster", 10f, 0f, 12f);
            CharacterBody far = Spawn("GolemMaster", 0f, 0f, 40f);
            GameHost.SetAim(new UnityEngine.Vector3(0f, 0f, 12f));
            List<DamageInfo> farHits = null, nearHits = null;
            List<DamageInfo> hits = Blasts(golem, () => nearHits = Blasts(near, () => farHits = Blasts(far, () =>
            {
                GameHost.Press("special");
                Step(0.1f);
                GameHost.Release("special");
                Step(1.5f);
            })));
            Assert.Equal(30f, Assert.Single(hits).damage, 3);
            Assert.Equal(30f, Assert.Single(nearHits).damage, 3);
            Assert.Empty(farHits);
            GenericSkill special = player.skillLocator.special;
            Assert.Equal("ElementalistBomb", special.skillDef.skillName);
            Assert.Equal(0, special.stock);
            Assert.InRange(special.cooldownRemaining, 8f, 8.5f);
            Assert.Equal("Throw a bomb for <style=cIsDamage>250% damage</style>.",
                Language.GetString(ElementalistSurvivor.ELEMENTALIST_PREFIX + "SPECIAL_BOMB_DESCRIPTION"));
        }

        // J49: a press while recharging throws nothing; held, the key throws again as soon as the charge returns.
        [Fact]
        public void J49_BombRechargeAndHeldKey()
        {
            Respawn("InfernalSword");
            CharacterBody golem = Spawn("GolemMaster", 0f, 0f, 12f);
            GameHost.SetAim(new UnityEngine.Vector3(0f, 0f, 12f));
            List<DamageInfo> hits = Blasts(golem, () =>
            {
                GameHost.Press("special");
                Step(0.1f);
                GameHost.Release("special");
                Step(2f);
                GameHost.Press("special");
                Step(7.5f);
            });
            Assert.Single(hits);
            hits.AddRange(Blasts(golem, () => Step(3f)));
            Assert.Equal(2, hits.Count);
            Assert.All(hits, hit => Assert.Equal(ThrowBomb.DamageCoefficient * 12f, hit.damage, 3));
        }
    }
}
