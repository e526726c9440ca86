// Stand-in only: the host's side of the game, for the example and the tests (RoR2.GameHost): the content load, a
// run on a flat stage with one local player, spawning monsters, the player's input and the passing of time, and
// the menus a player opens (loadout choice and panel, character-select strip and lobby display, logbook and its
// model). Not part of the game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ContentManagement;
using RoR2.Skills;
using RoR2.UI;
using RoR2.UI.LogBook;
using UnityEngine;

namespace RoR2
{
    public static class GameHost
    {
        private static bool contentLoaded;
        private static CharacterMaster playerMaster;
        private static readonly bool[] held = new bool[6];
        private static Vector3? aimPoint;
        private static Vector3 move;
        private static LoadoutPanelController loadoutPanel;

        public static LocalUser localUser { get; private set; }

        // The display shown in the lobby, if any.
        public static GameObject lobbyDisplay { get; private set; }

        // The game's content load: vanilla content, then every provider's pack; once.
        public static void LoadContent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            ContentManager.LoadContent(VanillaAssets.BuildPack());
            VanillaAssets.ApplyStaticFields();
        }

        // Starts a run on the flat stage with the local player as the first modded survivor's body (else the first
        // survivor's), built from the profile's loadout.
        public static void StartRun()
        {
            LoadContent();
            if (localUser == null)
            {
                var profile = new UserProfile();
                localUser = new LocalUser { userProfile = profile };
                var networkUser = new GameObject("NetworkUser").AddComponent<NetworkUser>();
                networkUser.localUser = localUser;
                networkUser.networkLoadout.SetLoadout(profile.loadout);
                localUser.currentNetworkUser = networkUser;
                var camera = new GameObject("CameraRig");
                localUser.cameraRigController = camera.AddComponent<CameraRigController>();
                localUser.cameraRigController.sceneCam = camera.AddComponent<Camera>();
                LocalUserManager.AddUser(localUser);
            }
            SurvivorDef[] survivors = SurvivorCatalog.allSurvivorDefs.ToArray();
            SurvivorDef survivor = survivors.Skip(VanillaAssets.survivorCount).FirstOrDefault() ?? survivors.FirstOrDefault();
            if (!survivor)
            {
                throw new ArgumentException("No survivor loaded");
            }
            if (playerMaster)
            {
                UnityEngine.Object.Destroy(playerMaster.GetBodyObject());
                UnityEngine.Object.Destroy(playerMaster.gameObject);
            }
            playerMaster = new GameObject("PlayerMaster").AddComponent<CharacterMaster>();
            playerMaster.bodyPrefab = survivor.bodyPrefab;
            playerMaster.teamIndex = TeamIndex.Player;
            localUser.cachedMaster = playerMaster;
            if (Run.instance)
            {
                UnityEngine.Object.Destroy(Run.instance.gameObject);
            }
            new GameObject("Run").AddComponent<Run>().Begin();
            SpawnPlayer();
        }

        // (Re)spawns the local player's body at the stage's start with the profile's current loadout.
        public static CharacterBody SpawnPlayer()
        {
            playerMaster.SetLoadoutServer(localUser.userProfile.loadout);
            CharacterBody body = playerMaster.SpawnBody(Vector3.zero, Quaternion.identity);
            ApplyInput();
            return body;
        }

        // What the game does when it spawns a monster: the named master with its body at position.
        public static CharacterMaster SpawnMaster(string masterName, Vector3 position)
        {
            GameObject prefab = MasterCatalog.FindMasterPrefab(masterName);
            if (!prefab)
            {
                throw new ArgumentException("No master " + masterName);
            }
            return new MasterSummon { masterPrefab = prefab, position = position }.Perform();
        }

        // The player aims at this point from wherever the body is.
        public static void SetAim(Vector3 point)
        {
            aimPoint = point;
            ApplyInput();
        }

        // The movement input, in world x and z.
        public static void SetMove(float x, float z)
        {
            move = new Vector3(x, 0f, z);
            ApplyInput();
        }

        // button: primary, secondary, utility, special, jump or sprint; held until released.
        public static void Press(string button)
        {
            held[(int)ButtonOf(button)] = true;
            ApplyInput();
        }

        public static void Release(string button)
        {
            held[(int)ButtonOf(button)] = false;
            ApplyInput();
        }

        public static void Step(float seconds)
        {
            EngineLoop.Run(seconds);
        }

        private static BodyIndex playerBodyIndex => BodyCatalog.FindBodyIndex(playerMaster.bodyPrefab);

        // The player's survivor's rows (GenericSkills), as the loadout indexes them.
        private static GenericSkill[] playerRows => BodyCatalog.GetBodyPrefabSkillSlots(playerBodyIndex);

        // As the loadout panel does: in the player's survivor's row named rowName, chooses the variant whose skill is
        // named skillName in the profile's loadout. False when no such row or variant.
        public static bool SetSkillVariant(string rowName, string skillName)
        {
            int slot = Array.FindIndex(playerRows, row => row.skillName == rowName);
            int variant = slot < 0 ? -1 : Array.FindIndex(playerRows[slot].skillFamily.variants, v => v.skillDef && v.skillDef.skillName == skillName);
            if (variant < 0)
            {
                return false;
            }
            var loadout = new Loadout();
            localUser.userProfile.CopyLoadout(loadout);
            loadout.bodyLoadoutManager.SetSkillVariant(playerBodyIndex, slot, (uint)variant);
            localUser.userProfile.SetLoadout(loadout);
            return true;
        }

        // The skill chosen in the profile's loadout for the player's survivor's row named rowName; null if no such row.
        public static SkillDef GetSkillVariant(string rowName)
        {
            int slot = Array.FindIndex(playerRows, row => row.skillName == rowName);
            return slot < 0 ? null
                : playerRows[slot].skillFamily.variants[localUser.userProfile.loadout.bodyLoadoutManager.GetSkillVariant(playerBodyIndex, slot)].skillDef;
        }

        // Opens the (one) loadout panel on the player's survivor for the profile; its rows are built by Rebuild.
        public static LoadoutPanelController OpenLoadoutPanel()
        {
            if (!loadoutPanel)
            {
                loadoutPanel = new GameObject("LoadoutPanel", typeof(RectTransform)).AddComponent<LoadoutPanelController>();
            }
            loadoutPanel.SetDisplayData(new LoadoutPanelController.DisplayData
            {
                userProfile = localUser.userProfile,
                bodyIndex = playerBodyIndex
            });
            return loadoutPanel;
        }

        // The character-select skill strip of the player's survivor with the profile's loadout.
        public static List<CharacterSelectController.StripDisplayData> BuildSkillStrip()
        {
            var strip = new List<CharacterSelectController.StripDisplayData>();
            var bodyInfo = new CharacterSelectController.BodyInfo(playerBodyIndex);
            var select = new GameObject("CharacterSelect").AddComponent<CharacterSelectController>();
            select.BuildSkillStripDisplayData(localUser.userProfile.loadout, ref bodyInfo, strip);
            UnityEngine.Object.Destroy(select.gameObject);
            return strip;
        }

        // The logbook status of the player's survivor for the profile.
        public static EntryStatus GetLogbookStatus()
        {
            Entry entry = LogBookController.BuildSurvivorEntries().First(e => e.extraData is CharacterBody body && body.bodyIndex == playerBodyIndex);
            return LogBookController.GetSurvivorStatus(ref entry, localUser.userProfile);
        }

        // As the character-select lobby does: the player's survivor's display prefab shown on a mannequin slot that the
        // local user owns (the last one replaced).
        public static GameObject ShowLobbyDisplay()
        {
            if (lobbyDisplay)
            {
                UnityEngine.Object.DestroyImmediate(lobbyDisplay.transform.parent.gameObject);
            }
            var slot = new GameObject("SurvivorMannequinSlot");
            slot.AddComponent<SurvivorMannequins.SurvivorMannequinSlotController>().networkUser = localUser.currentNetworkUser;
            SurvivorDef survivor = SurvivorCatalog.FindSurvivorDefFromBody(playerMaster.bodyPrefab);
            lobbyDisplay = UnityEngine.Object.Instantiate(survivor.displayPrefab, slot.transform.position, slot.transform.rotation, slot.transform);
            return lobbyDisplay;
        }

        // As the logbook's model panel does: the player's survivor's model on its own, with no parent.
        public static GameObject ShowLogbookModel()
        {
            Transform model = playerMaster.bodyPrefab.GetComponent<ModelLocator>().modelTransform;
            return UnityEngine.Object.Instantiate(model.gameObject, Vector3.zero, Quaternion.identity);
        }

        private static InputBankTest.Button ButtonOf(string button)
        {
            return (InputBankTest.Button)Enum.Parse(typeof(InputBankTest.Button), button, true);
        }

        private static void ApplyInput()
        {
            CharacterBody body = playerMaster ? playerMaster.GetBody() : null;
            InputBankTest bank = body ? body.inputBank : null;
            if (!bank)
            {
                return;
            }
            Array.Copy(held, bank.held, held.Length);
            bank.moveVector = move;
            bank.aimPoint = aimPoint;
        }
    }
}
