/*
 * Checks the Elementalist body after a sword Respawn from the shared GameTest setup: its level-1
 * base stats, its name and subtitle texts, portrait, crosshair and pod prefabs, and that
 * ElementalistSurvivor.IsElementalist tells it apart from a Golem.
 */
using ElementalistMod.Survivors.Elementalist;
using RoR2;
using Xunit;

namespace ElementalistMod.Tests
{
    public class SurvivorTests : GameTest
    {
        // J1: the body's base stats at level 1, its name and subtitle, portrait, crosshair and pod, and IsElementalist.
        [Fact]
        public void J1_BodyStatsNameAndIdentity()
        {
            CharacterBody body = Respawn("InfernalSword");
            Assert.Equal("ElementalistBody", BodyCatalog.GetBodyPrefab(body.bodyIndex).name);
            Assert.Equal(110f, body.maxHealth);
            Assert.Equal(1.5f, body.regen);
            Assert.Equal(12f, body.damage);
            Assert.Equal(5f, body.crit);
            Assert.Equal(7f, body.moveSpeed);
            Assert.Equal(2, body.maxJumpCount);
            Assert.Equal("Elementalist", Language.GetString(body.baseNameToken));
            Assert.Equal("Wielder of Elements", Language.GetString(body.subtitleNameToken));
            Assert.Equal(4, body.portraitIcon.width);
            Assert.Equal("StandardCrosshair", body.defaultCrosshairPrefab.name);
            Assert.Equal("SurvivorPod", body.preferredPodPrefab.name);
            Assert.True(ElementalistSurvivor.IsElementalist(body));
            // The Golem spawned at (0, 0, 10) is the negative case and must not count as an
            // Elementalist.
            Assert.False(ElementalistSurvivor.IsElementalist(Spawn("GolemMaster", 0f, 0f, 10f)));
        }
    }
}
