/*
 * Host-only debug tools, switched on by a config entry. Init binds that entry and installs a crit
 * stat hook and a logbook hook. Update, which must be called every frame, polls F3 to F6 against
 * the first local user's body. The alwaysCrit flag is shared between the F4 handler and the stat
 * hook, and the toggle marks stats dirty so that the hook runs again.
 */
using BepInEx.Configuration;
using ElementalistMod.Modules;
using ElementalistMod.Survivors.Elementalist.Elements.Fire;
using R2API;
using RoR2;
using RoR2.UI.LogBook;
using UnityEngine;
using UnityEngine.Networking;

namespace ElementalistMod.Survivors.Elementalist
{
    public static class ElementalistDebug
    {
        public static ConfigEntry<bool> debugKeysEnabled;
        public static bool alwaysCrit;

        // how far from the player the burn key reaches
        private const float burnRadius = 40f;

        public static void Init()
        {
            debugKeysEnabled = Config.MyConfig.Bind("Debug", "Enable Debug Keys", false,
                "F3: burn nearby enemies, F4: toggle guaranteed crits, F5: spawn a Stone Golem, F6: show hitboxes and hurtboxes. Host only.");

            // Adding 100 to crit chance makes every hit crit for Elementalist bodies while
            // alwaysCrit is set; other bodies are untouched.
            RecalculateStatsAPI.GetStatCoefficients += (body, args) =>
            {
                if (alwaysCrit && ElementalistSurvivor.IsElementalist(body)) args.critAdd += 100f;
            };

            // with debug keys on, the Elementalist's unencountered logbook entry shows as available
            On.RoR2.UI.LogBook.LogBookController.GetSurvivorStatus += UnlockForDebug;
        }

        /// <summary>
        /// Only turns Unencountered into Available, and only for Elementalist bodies while the
        /// config entry is on. Every other status passes through unchanged from orig.
        /// </summary>
        private static EntryStatus UnlockForDebug(On.RoR2.UI.LogBook.LogBookController.orig_GetSurvivorStatus orig, ref Entry entry, UserProfile viewerProfile)
        {
            EntryStatus status = orig(ref entry, viewerProfile);
            if (debugKeysEnabled.Value && status == EntryStatus.Unencountered && entry.extraData is CharacterBody body && ElementalistSurvivor.IsElementalist(body))
                return EntryStatus.Available;
            return status;
        }

        public static void Update()
        {
            // Returns early unless the option is on and this instance is the server, where the
            // burns and summons below run.
            if (!debugKeysEnabled.Value || !NetworkServer.active) return;

            LocalUser user = LocalUserManager.GetFirstLocalUser();
            // Null-conditional because there may be no local user; no body means no keys are
            // handled.
            CharacterBody playerBody = user?.cachedBody;
            if (!playerBody) return;

            if (Input.GetKeyDown(KeyCode.F3)) BurnNearbyEnemies(playerBody);
            if (Input.GetKeyDown(KeyCode.F4))
            {
                alwaysCrit = !alwaysCrit;
                playerBody.MarkAllStatsDirty();
                Chat.AddMessage("[Elementalist debug] Guaranteed crits: " + (alwaysCrit ? "ON" : "OFF"));
            }
            if (Input.GetKeyDown(KeyCode.F5)) SpawnGolem(playerBody);
            if (Input.GetKeyDown(KeyCode.F6))
            {
                bool shown = ElementalistHitboxView.Toggle();
                Chat.AddMessage("[Elementalist debug] Hitboxes (red) and hurtboxes (green, weak points yellow): " + (shown ? "ON" : "OFF"));
            }
        }

        private static void BurnNearbyEnemies(CharacterBody playerBody)
        {
            int count = 0;
            foreach (TeamComponent enemy in TeamComponent.GetTeamMembers(TeamIndex.Monster))
            {
                CharacterBody body = enemy.body;
                if (!body) continue;
                // Compares squared distances to avoid a square root: with a 40 radius the limit is
                // 1600.
                if ((body.corePosition - playerBody.corePosition).sqrMagnitude > burnRadius * burnRadius) continue;
                ElementalistBurn.Apply(body, playerBody, 3);
                count++;
            }
            Chat.AddMessage($"[Elementalist debug] Applied 3 Burn stacks to {count} enemies");
        }

        private static void SpawnGolem(CharacterBody playerBody)
        {
            // The aim direction is flattened, and the golem appears 10 units ahead along it,
            // turned to face back toward the player.
            Vector3 forward = playerBody.inputBank ? playerBody.inputBank.aimDirection : playerBody.transform.forward;
            forward.y = 0f;

            new MasterSummon
            {
                masterPrefab = MasterCatalog.FindMasterPrefab("GolemMaster"),
                position = playerBody.footPosition + forward.normalized * 10f,
                rotation = Quaternion.LookRotation(-forward),
                teamIndexOverride = TeamIndex.Monster,
                ignoreTeamMemberLimit = true
            }.Perform();
        }
    }
}
