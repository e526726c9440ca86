using System;
using System.Linq;
using ElementalistMod.Survivors.Elementalist;
using ElementalistMod.Survivors.Elementalist.Elements.Fire;
using RoR2;
using RoR2.UI.LogBook;
using UnityEngine;
using Xunit;

namespace ElementalistMod.Tests
{
    public class DebugTests : GameTest
    {
        // As a user with `Enable Debug Keys = true` in the config; the setting, the crit toggle and the view are put
        // back as they were.
        private static void WithDebugKeys(bool enabled, Action act)
        {
            bool was = ElementalistDebug.debugKeysEnabled.Value;
            ElementalistDebug.debugKeysEnabled.Value = enabled;
            try
            {
                act();
            }
            finally
            {
                ElementalistDebug.debugKeysEnabled.Value = was;
                ElementalistDebug.alwaysCrit = false;
                if (ElementalistHitboxView.Active)
                {
                    ElementalistHitboxView.Toggle();
                }
                Player.MarkAllStatsDirty();
            }
        }

        // One frame with the key down, as the example's `key` command; the lines printed.
        private static string[] Key(KeyCode key) => Capture(() =>
        {
            Input.PressKey(key);
            EngineLoop.Frame();
        });

        private const string Debug = "[Chat] [Elementalist debug] ";

        // J50: with the setting on, F3 burns the Monsters within 40 m (3 stacks), F4 toggles +100 crit, F5 summons a
        // Golem 10 m ahead facing the player, F6 toggles the hitbox view, each said in chat; the logbook unlocks.
        [Fact]
        public void J50_DebugKeysBurnCritSummonAndView()
        {
            CharacterBody player = Respawn("InfernalSword");
            CharacterBody near = Spawn("GolemMaster", 0f, 0f, 30f);
            CharacterBody far = Spawn("GolemMaster", 0f, 0f, 50f);
            GameHost.SetAim(new Vector3(0f, 1f, 5f));
            WithDebugKeys(true, () =>
            {
                Assert.Equal(EntryStatus.Available, GameHost.GetLogbookStatus());
                Assert.Contains(Debug + "Applied 3 Burn stacks to 1 enemies", Key(KeyCode.F3));
                Assert.Equal(3, ElementalistBurn.GetStacks(near));
                Assert.Equal(0, ElementalistBurn.GetStacks(far));

                Assert.Contains(Debug + "Guaranteed crits: ON", Key(KeyCode.F4));
                Step(0.05f);
                Assert.Equal(105f, player.crit);
                Assert.Contains(Debug + "Guaranteed crits: OFF", Key(KeyCode.F4));
                Step(0.05f);
                Assert.Equal(5f, player.crit);

                CharacterMaster[] before = CharacterMaster.readOnlyInstancesList.ToArray();
                Key(KeyCode.F5);
                CharacterMaster summoned = CharacterMaster.readOnlyInstancesList.Except(before).Single();
                CharacterBody golem = summoned.GetBody();
                UnityEngine.Object.Destroy(golem.gameObject);
                UnityEngine.Object.Destroy(summoned.gameObject);
                Assert.Equal("GolemBody(Clone)", golem.name);
                Assert.Equal(TeamIndex.Monster, summoned.teamIndex);
                Assert.True(Vector3.Distance(new Vector3(0f, 0f, 10f), golem.footPosition) < 0.01f);
                Assert.True(Vector3.Distance(Vector3.back, golem.transform.forward) < 0.01f);

                Assert.Contains(Debug + "Hitboxes (red) and hurtboxes (green, weak points yellow): ON", Key(KeyCode.F6));
                Assert.True(ElementalistHitboxView.Active);
                Assert.Contains(Debug + "Hitboxes (red) and hurtboxes (green, weak points yellow): OFF", Key(KeyCode.F6));
                Assert.False(ElementalistHitboxView.Active);
            });
        }

        // J50: with the setting off (the default) the keys do nothing and the logbook entry stays unencountered.
        [Fact]
        public void J50_KeysDoNothingWithTheSettingOff()
        {
            CharacterBody player = Respawn("InfernalSword");
            CharacterBody near = Spawn("GolemMaster", 0f, 0f, 5f);
            WithDebugKeys(false, () =>
            {
                Assert.Equal(EntryStatus.Unencountered, GameHost.GetLogbookStatus());
                int masters = CharacterMaster.readOnlyInstancesList.Count;
                foreach (KeyCode key in new[] { KeyCode.F3, KeyCode.F4, KeyCode.F5, KeyCode.F6 })
                {
                    Assert.DoesNotContain(Key(key), line => line.StartsWith(Debug));
                }
                Step(0.05f);
                Assert.Equal(0, ElementalistBurn.GetStacks(near));
                Assert.Equal(5f, player.crit);
                Assert.False(ElementalistHitboxView.Active);
                Assert.Equal(masters, CharacterMaster.readOnlyInstancesList.Count);
            });
        }

        // J51: F6 on, the view logs its line shader and each frame draws the scene's hitboxes in red (12 edges each) and
        // the bodies' hurtboxes: the golem's capsule in green, its weak point in yellow; F6 off, it is gone.
        [Fact]
        public void J51_HitboxViewDrawsHitboxesAndHurtboxes()
        {
            Respawn("InfernalSword");
            CharacterBody golem = Spawn("GolemMaster", 40f, 0f, 0f);
            WithDebugKeys(true, () =>
            {
                Assert.Contains(Key(KeyCode.F6), line => line.Contains("Hitbox view: drawing with the shader "));
                EngineLoop.Frame();
                Color[] colors = GL.vertices.Select(vertex => vertex.color).ToArray();
                int hitBoxes = UnityEngine.Object.FindObjectsOfType<HitBox>().Count(box => box.gameObject.activeInHierarchy);
                Assert.True(hitBoxes > 0);
                Assert.Equal(24 * hitBoxes, colors.Count(color => color == new Color(1f, 0.15f, 0.1f)));
                // A capsule: two rings, four side lines and four half circles, 148 lines.
                Assert.Equal(296, Near(new Color(0.2f, 1f, 0.3f)));
                Assert.Equal(296, Near(new Color(1f, 0.9f, 0.1f)));

                // Hurtboxes are taken every frame: a disabled collider is no longer drawn, nor a body that is gone.
                golem.hurtBoxGroup.hurtBoxes.Single(box => box.isSniperTarget).collider.enabled = false;
                EngineLoop.Frame();
                Assert.Equal(0, Near(new Color(1f, 0.9f, 0.1f)));
                UnityEngine.Object.Destroy(golem.gameObject);
                EngineLoop.Frame();
                EngineLoop.Frame();
                Assert.Equal(0, Near(new Color(0.2f, 1f, 0.3f)));

                Key(KeyCode.F6);
                GL.vertices.Clear();
                EngineLoop.Frame();
                Assert.Empty(GL.vertices);
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<ElementalistHitboxView>());
            });
        }

        // The vertices of this colour drawn within 5 m of the golem at (40, 0, 0).
        private static int Near(Color color) =>
            GL.vertices.Count(vertex => vertex.color == color && Vector3.Distance(vertex.position, new Vector3(40f, 1f, 0f)) < 5f);
    }
}
