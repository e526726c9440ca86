// The tests' shared start: the game started once, as the example starts it, and the few helpers the tests use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine;
using Xunit;

// The engine and the game are global, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElementalistMod.Tests
{
    public abstract class GameTest : IDisposable
    {
        private readonly List<CharacterMaster> spawned = new List<CharacterMaster>();

        // Once per process: the plug-in loaded from the DLL beside the tests as the loader does, the content load
        // and a run with the local player's Elementalist.
        static GameTest()
        {
            Chainloader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "ElementalistMod.dll"));
            GameHost.LoadContent();
            GameHost.StartRun();
        }

        protected static CharacterBody Player => GameHost.localUser.cachedBody;

        // A monster of the named master with its body's feet at (x, y, z); removed when the test ends.
        protected CharacterBody Spawn(string masterName, float x, float y, float z)
        {
            CharacterMaster master = GameHost.SpawnMaster(masterName, new Vector3(x, y, z));
            spawned.Add(master);
            return master.GetBody();
        }

        // Respawns the player from the default loadout with this weapon and these (row, skill name) choices, where
        // a row is a GenericSkill name, then waits out the 0.5 s spawn state so the body is in its main state.
        protected static CharacterBody Respawn(string weapon, params (string row, string skill)[] choices)
        {
            GameHost.localUser.userProfile.SetLoadout(new Loadout());
            Assert.True(GameHost.SetSkillVariant("ElementalistWeapon", "Elementalist" + weapon));
            foreach ((string row, string skill) in choices)
            {
                Assert.True(GameHost.SetSkillVariant(row, skill), row + " " + skill);
            }
            CharacterBody body = GameHost.SpawnPlayer();
            Step(0.6f);
            return body;
        }

        // As Respawn, with the body's crit chance at 0 so no hit rolls a crit.
        protected static CharacterBody RespawnNoCrit(string weapon, params (string row, string skill)[] choices)
        {
            CharacterBody body = Respawn(weapon, choices);
            body.baseCrit = 0f;
            body.RecalculateStats();
            return body;
        }

        protected static Transform Model(CharacterBody body)
        {
            return body.modelLocator.modelTransform;
        }

        // The body's state machine of this name (Body, Weapon, Weapon2).
        protected static EntityStateMachine Machine(CharacterBody body, string name)
        {
            return EntityStateMachine.FindByCustomName(body.gameObject, name);
        }

        protected static void Step(float seconds)
        {
            GameHost.Step(seconds);
        }

        // Holds the button over two frames, so at least one fixed step reads it.
        protected static void Tap(string button)
        {
            GameHost.Press(button);
            Step(1f / 30f);
            GameHost.Release(button);
        }

        // The damage reports dealt while act runs.
        protected static List<DamageReport> Hits(Action act)
        {
            var hits = new List<DamageReport>();
            Action<DamageReport> record = hits.Add;
            GlobalEventManager.onServerDamageDealt += record;
            try
            {
                act();
            }
            finally
            {
                GlobalEventManager.onServerDamageDealt -= record;
            }
            return hits;
        }

        // The damage dealt to this victim while act runs.
        protected static List<DamageInfo> HitsOn(CharacterBody victim, Action act)
        {
            return Hits(act).Where(report => report.victimBody == victim).Select(report => report.damageInfo).ToList();
        }

        // The damage reports dealt while the button is tapped and the seconds pass.
        protected static List<DamageReport> TapHits(string button, float seconds)
        {
            return Hits(() =>
            {
                Tap(button);
                Step(seconds);
            });
        }

        // The lines printed while act runs: the mod's log lines and chat messages.
        protected static string[] Capture(Action act)
        {
            TextWriter console = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                act();
            }
            finally
            {
                Console.SetOut(console);
            }
            return captured.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        // The live (running) objects of this name or its prefab's clones, oldest first.
        protected static GameObject[] Live(string name)
        {
            return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(o => o.name == name || o.name == name + "(Clone)").ToArray();
        }

        // Fails unless actual is within this distance of expected.
        protected static void Near(Vector3 expected, Vector3 actual, float within = 1e-3f)
        {
            Assert.True((expected - actual).magnitude < within, $"expected {expected}, got {actual}");
        }

        // Removes what the test spawned, lets go of the buttons, and fails the test on an error the frames caught.
        public void Dispose()
        {
            foreach (CharacterMaster master in spawned)
            {
                UnityEngine.Object.Destroy(master.GetBodyObject());
                UnityEngine.Object.Destroy(master.gameObject);
            }
            foreach (string button in new[] { "primary", "secondary", "utility", "special", "jump", "sprint" })
            {
                GameHost.Release(button);
            }
            GameHost.SetMove(0f, 0f);
            Step(0.02f);
            Exception[] errors = EngineLoop.errors.ToArray();
            EngineLoop.errors.Clear();
            Assert.Empty(errors);
        }
    }
}
