// Stand-in for the game (RoR2.Loadout, UserProfile, LocalUser, LocalUserManager, NetworkUser, NetworkLoadout,
// CameraRigController, Run, RoR2Application, Chat): one local user with a profile whose loadout picks each skill
// row's variant, the run start, the next-update queue and the chat (printed); not the game.
using System;
using System.Collections.Generic;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class Loadout
    {
        // A variant index per GenericSkill (in component order) per body; unset rows take the family's default.
        public class BodyLoadoutManager
        {
            private readonly Dictionary<(BodyIndex, int), uint> variants = new Dictionary<(BodyIndex, int), uint>();

            public uint GetSkillVariant(BodyIndex bodyIndex, int skillSlot)
            {
                if (variants.TryGetValue((bodyIndex, skillSlot), out uint variant))
                {
                    return variant;
                }
                GenericSkill[] slots = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex);
                SkillFamily family = slots != null && skillSlot >= 0 && skillSlot < slots.Length ? slots[skillSlot].skillFamily : null;
                return family ? family.defaultVariantIndex : 0u;
            }

            public void SetSkillVariant(BodyIndex bodyIndex, int skillSlot, uint skillVariant)
            {
                variants[(bodyIndex, skillSlot)] = skillVariant;
            }

            public void Copy(BodyLoadoutManager dest)
            {
                dest.variants.Clear();
                foreach (KeyValuePair<(BodyIndex, int), uint> pair in variants)
                {
                    dest.variants[pair.Key] = pair.Value;
                }
            }
        }

        private static readonly Stack<Loadout> pool = new Stack<Loadout>();

        public readonly BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();

        public void Copy(Loadout dest)
        {
            bodyLoadoutManager.Copy(dest.bodyLoadoutManager);
        }

        public static Loadout RequestInstance()
        {
            return pool.Count > 0 ? pool.Pop() : new Loadout();
        }

        public static Loadout ReturnInstance(Loadout instance)
        {
            new Loadout().Copy(instance);
            pool.Push(instance);
            return null;
        }
    }

    public class UserProfile
    {
        public static event Action<UserProfile> onLoadoutChangedGlobal;

        public readonly Loadout loadout = new Loadout();
        // Stand-in only: the survivors (bodies) this profile has met, for the logbook. A new profile has met none.
        public readonly HashSet<BodyIndex> encounteredBodies = new HashSet<BodyIndex>();

        public void CopyLoadout(Loadout dest)
        {
            loadout.Copy(dest);
        }

        // Takes the new loadout and tells everyone who shows it.
        public void SetLoadout(Loadout newLoadout)
        {
            newLoadout.Copy(loadout);
            onLoadoutChangedGlobal?.Invoke(this);
            NetworkUser.OnProfileLoadoutChanged(this);
        }
    }

    public class NetworkLoadout
    {
        private readonly Loadout loadout = new Loadout();

        public void CopyLoadout(Loadout dest)
        {
            loadout.Copy(dest);
        }

        public void SetLoadout(Loadout src)
        {
            src.Copy(loadout);
        }
    }

    public class NetworkUser : MonoBehaviour
    {
        public static event Action<NetworkUser> onLoadoutChangedGlobal;

        private static readonly List<NetworkUser> instances = new List<NetworkUser>();

        public readonly NetworkLoadout networkLoadout = new NetworkLoadout();
        public LocalUser localUser;

        private void OnEnable()
        {
            instances.Add(this);
        }

        private void OnDisable()
        {
            instances.Remove(this);
        }

        internal static void OnProfileLoadoutChanged(UserProfile profile)
        {
            foreach (NetworkUser user in instances.ToArray())
            {
                if (user.localUser != null && user.localUser.userProfile == profile)
                {
                    user.networkLoadout.SetLoadout(profile.loadout);
                    onLoadoutChangedGlobal?.Invoke(user);
                }
            }
        }
    }

    public class LocalUser
    {
        public UserProfile userProfile;
        public NetworkUser currentNetworkUser;
        public CameraRigController cameraRigController;
        public CharacterMaster cachedMaster;

        public CharacterBody cachedBody => cachedMaster ? cachedMaster.GetBody() : null;
    }

    public static class LocalUserManager
    {
        private static readonly List<LocalUser> localUsers = new List<LocalUser>();

        public static LocalUser GetFirstLocalUser()
        {
            return localUsers.Count > 0 ? localUsers[0] : null;
        }

        internal static void AddUser(LocalUser user)
        {
            localUsers.Add(user);
        }
    }

    // The player's camera; only its scene camera is read.
    public class CameraRigController : MonoBehaviour
    {
        public Camera sceneCam;
    }

    public class Run : MonoBehaviour
    {
        public static event Action<Run> onRunStartGlobal;

        public static Run instance { get; private set; }

        internal void Begin()
        {
            instance = this;
            onRunStartGlobal?.Invoke(this);
        }
    }

    // The application's next-update queue: each action runs once, on the next Update, then is dropped.
    public class RoR2Application : MonoBehaviour
    {
        public static event Action onNextUpdate;

        static RoR2Application()
        {
            EngineLoop.onUpdate += RunQueued;
        }

        private static void RunQueued()
        {
            Action run = onNextUpdate;
            onNextUpdate = null;
            run?.Invoke();
        }
    }

    public static class Chat
    {
        public static void AddMessage(string message)
        {
            // This stub only prints the message to the console, while the game adds it to the
            // in-game chat shown to players.
            Console.Out.WriteLine("[Chat] " + message);
        }
    }
}
