using System.Linq;
using ElementalistMod.Survivors.Elementalist;
using RoR2;
using UnityEngine;
using Xunit;
using static ElementalistMod.Tests.ModelVisualTests;

namespace ElementalistMod.Tests
{
    // V12: the character-select display, shown on the user's mannequin slot as the lobby shows it.
    public class LobbyDisplayTests : GameTest
    {
        private static Light LightOf(Component effect)
        {
            return effect.GetComponent<Light>();
        }

        // V12: the display descends with the chosen weapon's state, the orb shown at its seat and the weapon hidden,
        // under a chest fire column that burns from 0.0667 s to 1.9667 s of the descent, then fades and is removed; a
        // loadout change replays it for the new weapon, the same weapon does not.
        [Fact]
        public void V12_LobbyDescendsWithChosenWeaponUnderFireColumn()
        {
            Respawn("InfernalSword");
            GameObject display = null;
            string[] log = Capture(() =>
            {
                display = GameHost.ShowLobbyDisplay();
                Step(0.1f);
            });
            Transform model = display.transform;
            Animator animator = display.GetComponent<Animator>();
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("LobbyDescend"));
            Assert.Contains(log, line => line.EndsWith(" s of the descent (LobbyDescend)") && line.Contains("Descent fire started at 0.0"));
            Transform orb = Child(model, "Orb");
            Assert.Equal((true, "SwordBase"), (orb.gameObject.activeSelf, orb.parent.name));
            Assert.All(new[] { "GunModel", "SwordModel", "AxeModel", "CrossbowModel" }, part => Assert.False(Child(model, part).gameObject.activeSelf));
            Assert.False(display.GetComponent<SwordInFist>().enabled);

            DescendInferno inferno = Bone(model, "chest").GetComponentInChildren<DescendInferno>();
            var fire = inferno.GetComponent<ParticleSystem>();
            Assert.True(fire.isEmitting);
            Assert.Equal(2000, fire.main.maxParticles);
            Same(new[] { 340f, 22f, 0.9f, 0.55f, 1.1f, 1.08f, 2.34f, 8f, 8f }, fire.emission.rateOverTime.constant, fire.emission.rateOverDistance.constant,
                fire.shape.radius, fire.main.startSize.constantMin, fire.main.startSize.constantMax, fire.velocityOverLifetime.y.constantMin,
                fire.velocityOverLifetime.y.constantMax, LightOf(inferno).range, LightOf(inferno).intensity);
            Step(1.9f);
            Assert.False(DescendInferno.Burning(model) || fire.isEmitting);
            Step(0.5f);
            Assert.Equal(0f, LightOf(inferno).intensity);
            Step(1.1f);
            Assert.False(inferno);

            GameHost.SetSkillVariant("ElementalistWeapon", "ElementalistSmolderingCrossbow");
            Step(0.05f);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("LobbyDescendCrossbow"));
            Assert.Equal((true, "gun"), (orb.gameObject.activeSelf, orb.parent.name));
            float timeBefore = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
            GameHost.SetSkillVariant("ElementalistWeapon", "ElementalistSmolderingCrossbow");
            Step(0.05f);
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).normalizedTime > timeBefore);
            Object.Destroy(model.parent.gameObject);

            // A display on no user's slot shows the sword, whatever the loadout.
            SurvivorDef survivor = SurvivorCatalog.allSurvivorDefs.First(def => def.bodyPrefab == BodyCatalog.GetBodyPrefab(Player.bodyIndex));
            GameObject loose = Object.Instantiate(survivor.displayPrefab);
            Step(0.05f);
            Assert.True(loose.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("LobbyDescend"));
            Object.Destroy(loose);
        }

        // V12: the lobby's animation events (LobbyCue), raised as the Animator would: the clicks show the pieces and
        // snap the orb to 2/3, 1/3, 0 (the holding bone's scale divided out); Catch seats the sword (not for the
        // crossbow), Float lets go; OrbGone; Descended plays the weapon's strike; the axe's Impact and Land bursts; the
        // crossbow's Shoot.
        [Fact]
        public void V12_LobbyCuesFromTheAnimation()
        {
            Respawn("InfernalSword");
            GameObject display = GameHost.ShowLobbyDisplay();
            Step(0.1f);
            Transform model = display.transform;
            var lobby = display.GetComponent<ElementalistLobbyAnimator>();
            var orb = Child(model, "Orb").GetComponent<OrbSize>();
            lobby.LobbyCue("Click1");
            Assert.Equal(new[] { true, false, false }, ElementalistModel.swordPieceNames.Select(piece => Child(model, piece).gameObject.activeSelf));
            Assert.True(Child(model, "SwordModel").gameObject.activeSelf);
            for (int frame = 0; frame < 5; frame++)
            {
                Step(1f / 60f);
            }
            // Two thirds into the 0.125 s snap the stepped curve is at 1.06: past the target, then it settles.
            Assert.Equal(1f + (2f / 3f - 1f) * 1.06f, orb.Size, 3);
            Step(0.2f);
            Assert.Equal(2f / 3f, orb.Size, 4);
            orb.transform.parent.localScale = Vector3.one * 2f;
            Step(1f / 60f);
            Near(Vector3.one / 3f, orb.transform.localScale);
            orb.transform.parent.localScale = Vector3.one;
            lobby.LobbyCue("Click3");
            Step(0.2f);
            Assert.All(ElementalistModel.swordPieceNames, piece => Assert.True(Child(model, piece).gameObject.activeSelf));
            Assert.Equal(0f, orb.Size, 4);
            var fist = display.GetComponent<SwordInFist>();
            lobby.LobbyCue("Catch");
            Assert.True(fist.enabled);
            lobby.LobbyCue("Float");
            Assert.False(fist.enabled);
            lobby.LobbyCue("OrbGone");
            Assert.False(orb.gameObject.activeSelf);
            lobby.LobbyCue("Descended");
            Assert.True(display.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("LobbySword"));

            GameHost.SetSkillVariant("ElementalistWeapon", "ElementalistConflagrantAxe");
            Step(0.1f);
            Assert.Contains(Capture(() => lobby.LobbyCue("Impact")), line => line.EndsWith("Axe impact at (0.30, 0.00, 0.60) (dust loaded, fire loaded)"));
            AxeImpactBurst burst = Object.FindObjectsOfType<AxeImpactBurst>().Single();
            Near(new Vector3(0.3f, 0.3f, 0.6f), burst.transform.position);
            var flames = burst.GetComponent<ParticleSystem>();
            Assert.Equal((1, 75f, 6f), (flames.emission.burstCount, flames.shape.angle, LightOf(burst).intensity));
            lobby.LobbyCue("Land");
            Assert.False(DescendInferno.Burning(model));
            Near(new Vector3(0f, 0.3f, 0f), Object.FindObjectsOfType<AxeImpactBurst>().Single(other => other != burst).transform.position);
            Step(0.165f);
            Assert.Equal(3f, LightOf(burst).intensity, 1);
            Step(1.9f);
            Assert.Empty(Object.FindObjectsOfType<AxeImpactBurst>());

            GameHost.SetSkillVariant("ElementalistWeapon", "ElementalistSmolderingCrossbow");
            Step(0.1f);
            lobby.LobbyCue("Catch");
            Assert.False(fist.enabled);
            Transform bolt = Child(model, "CrossbowBolt");
            Vector3 tip = bolt.TransformPoint(new Vector3(0f, 0.5f, 0f)), along = bolt.up;
            lobby.LobbyCue("Shoot");
            CrossbowShot shot = Object.FindObjectsOfType<CrossbowShot>().Single();
            Assert.Equal((false, 4f), (bolt.gameObject.activeSelf, LightOf(shot).intensity));
            Near(tip, shot.transform.position);
            Step(0.2f);
            Near(tip + along * 45f * 0.2f, shot.transform.position, 0.01f);
            Step(0.15f);
            Assert.True(bolt.gameObject.activeSelf);
            Step(0.2f);
            Assert.False(LightOf(shot).enabled);
            Step(0.6f);
            Assert.False(shot);
            Object.Destroy(model.parent.gameObject);
        }
    }
}
