/*
 * Drives a lobby mannequin through a descend clip chosen by weapon and then, when that clip's
 * "Descended" event fires, through the matching weapon clip. It loads the extra sound banks once,
 * follows loadout changes of the user seated in the parent slot, and waits one update after enable
 * before its first refresh. shownWeapon stops a weapon from replaying and is reset on enable.
 * LateUpdate places the orb once a requested state is actually playing and lights the descent fire
 * only inside a set time window, while animation events sent to LobbyCue switch the sword seat,
 * orb, weapon pieces and effects.
 */
using System;
using System.Linq;
using ElementalistMod.Modules.Characters;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    // Plays the descend and weapon animations on the lobby display for the chosen weapon.
    public class ElementalistLobbyAnimator : MonoBehaviour
    {
        private Animator animator;
        private RoR2.SurvivorMannequins.SurvivorMannequinSlotController slot;
        /// <summary>
        /// Static, so the banks are queued once for all mannequins.
        /// </summary>
        private static bool banksLoaded;
        private OrbSize orbSize;
        private SwordInFist swordInFist;
        /// <summary>
        /// Indexed by the weapon's integer value, so the order must match the weapon enum.
        /// </summary>
        public static readonly string[] weaponStates =
            new string[] { "LobbySword", "LobbyAxe", "LobbyCrossbow" };
        public static float crossFadeSeconds = 0.15f;
        /// <summary>
        /// A value of -1 means nothing is shown: the next Play always runs and PlayWeapon does
        /// nothing.
        /// </summary>
        private int shownWeapon = -1;

        public const string descendState = "LobbyDescend";
        public const string descendAxeState = "LobbyDescendAxe";
        public const string descendCrossbowState = "LobbyDescendCrossbow";

        public static readonly string[] extraSoundBanks =
            new string[] { "char_Merc", "char_Mage", "char_Commando" };

        public static void AddTo(GameObject displayPrefab)
        {
            if (displayPrefab && !displayPrefab.GetComponent<ElementalistLobbyAnimator>())
            {
                displayPrefab.AddComponent<ElementalistLobbyAnimator>();
            }
        }

        private void Awake()
        {
            animator = GetComponentInChildren<Animator>();
            swordInFist = GetComponentInChildren<SwordInFist>(true);
            orbSize = GetComponentInChildren<OrbSize>(true);
        }

        public static void LoadExtraSoundBanks()
        {
            // When the sound engine is not yet initialised this returns before the flag is set, so
            // a later enable tries again.
            if (banksLoaded || !AkSoundEngine.IsInitialized())
            {
                return;
            }
            banksLoaded = true;
            foreach (string bank in extraSoundBanks)
            {
                AkBankManager.LoadBankAsync(bank, null);
            }
        }

        private void OnEnable()
        {
            LoadExtraSoundBanks();
            // Resetting makes a re-enabled display replay the descend even for the same weapon.
            shownWeapon = -1;
            NetworkUser.onLoadoutChangedGlobal += OnLoadoutChanged;
            // Refresh runs on the next update, by which time the object may already be destroyed;
            // Refresh checks for that.
            RoR2.RoR2Application.onNextUpdate += Refresh;
        }

        private void OnDisable()
        {
            NetworkUser.onLoadoutChangedGlobal -= OnLoadoutChanged;
        }

        private NetworkUser Owner()
        {
            if (!slot)
            {
                slot = GetComponentInParent<RoR2.SurvivorMannequins.SurvivorMannequinSlotController>();
            }
            return slot ? slot.networkUser : null;
        }

        private void Refresh()
        {
            if (!this)
            {
                return;
            }
            NetworkUser user = Owner();
            if (user)
            {
                OnLoadoutChanged(user);
                return;
            }
            // A display with no seated user shows the sword.
            Play(ElementalistWeapon.InfernalSword);
        }

        private void OnLoadoutChanged(NetworkUser user)
        {
            // Loadout events from other users, or events that arrive before the survivor is
            // registered, are ignored.
            if (!this || !isActiveAndEnabled || user != Owner() || CharacterBase<ElementalistSurvivor>.instance == null)
            {
                return;
            }
            BodyIndex bodyIndex = BodyCatalog.FindBodyIndex(CharacterBase<ElementalistSurvivor>.instance.bodyPrefab);
            if (bodyIndex == BodyIndex.None)
            {
                return;
            }
            // A pooled loadout is borrowed and handed back right after the weapon is read.
            Loadout loadout = Loadout.RequestInstance();
            user.networkLoadout.CopyLoadout(loadout);
            ElementalistWeapon weapon = ElementalistLoadoutUI.GetChosenWeapon(loadout, bodyIndex, BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex));
            Loadout.ReturnInstance(loadout);
            Play(weapon);
        }

        public void PlayLobbySound(string sound)
        {
            Util.PlaySound(sound, base.gameObject);
        }

        private void SeatSword(bool onRightHand)
        {
            if (swordInFist)
            {
                swordInFist.enabled = onRightHand;
            }
        }

        // Floor level under the chest.
        private Vector3 FeetPosition()
        {
            Transform chest = base.GetComponentsInChildren<Transform>(true).FirstOrDefault((Transform t) => t.name == "chest");
            if (!chest)
            {
                return base.transform.position;
            }
            return new Vector3(chest.position.x, base.transform.position.y, chest.position.z);
        }

        private void Play(ElementalistWeapon weapon)
        {
            // Picking the same weapon twice returns here the second time, so the descend does not
            // restart.
            if ((int)weapon == shownWeapon || !animator)
            {
                return;
            }
            shownWeapon = (int)weapon;
            ElementalistModel.ShowWeaponModels(base.transform, weapon);
            ElementalistModel.ShowWeapon(base.transform, weapon, false);
            ElementalistModel.ShowOrbOnly(base.transform, false);
            // The crossbow and the axe each have their own descend state; every other weapon uses
            // the plain one.
            string state = ((weapon == ElementalistWeapon.SmolderingCrossbow) ? descendCrossbowState : ((weapon == ElementalistWeapon.ConflagrantAxe) ? descendAxeState : descendState));
            // The axe descend places the orb as it would for the sword.
            WaitToPlaceOrb(state, (weapon == ElementalistWeapon.ConflagrantAxe) ? ElementalistWeapon.InfernalSword : weapon);
            if (orbSize)
            {
                orbSize.SetSize(1f);
            }
            SeatSword(false);
            animator.Play(state, 0, 0f);
            // Stops any descent fire still burning from an earlier play.
            DescendInferno.End(base.transform);
        }

        // The weapon strike animation the descend just changed into.
        private void PlayWeapon()
        {
            if (shownWeapon < 0 || !animator)
            {
                return;
            }
            ElementalistWeapon weapon = (ElementalistWeapon)shownWeapon;
            // The orb waits for the strike state and is then placed for the shown weapon.
            WaitToPlaceOrb(weaponStates[shownWeapon], weapon);
            SeatSword(false);
            if (orbSize)
            {
                orbSize.SetSize(1f);
            }
            animator.Play(weaponStates[shownWeapon], 0, 0f);
        }

        private void LateUpdate()
        {
            if (!animator)
            {
                return;
            }
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
            // Orb placement is checked first on each frame, against the state the animator now
            // reports.
            PlaceOrbOnceCurrent(state);
            bool descending = state.IsName(descendState) || state.IsName(descendAxeState) || state.IsName(descendCrossbowState);
            // Elapsed time in the clip, e.g. a normalizedTime of 0.5 on a 2 s clip gives 1 s.
            float seconds = state.normalizedTime * state.length;
            bool burning = DescendInferno.Burning(base.transform);
            // The fire burns at descend times from descendFireFrom up to, but not including,
            // descendFireUntil, and Begin is called only while it is not already burning.
            if (descending && seconds >= ElementalistModel.descendFireFrom && seconds < ElementalistModel.descendFireUntil)
            {
                if (!burning)
                {
                    DescendInferno.Begin(base.transform, 0);
                    Log.Info($"Descent fire started at {seconds:F2} s of the descent ({((state.IsName(descendAxeState)) ? descendAxeState : descendState)})");
                }
            }
            else if (burning && (!descending || seconds >= ElementalistModel.descendFireUntil))
            {
                // Reached when the state is no longer a descend or the fire window has passed.
                DescendInferno.End(base.transform);
            }
        }

        // A requested animation may not be playing yet; wait for it to start
        // before placing the orb.
        private string orbState;
        private ElementalistWeapon orbWeapon;
        /// <summary>
        /// Frame of the request; the orb is placed only on a later frame.
        /// </summary>
        private int orbAskedFrame;

        private void WaitToPlaceOrb(string state, ElementalistWeapon placeFor)
        {
            orbState = state;
            orbWeapon = placeFor;
            orbAskedFrame = UnityEngine.Time.frameCount;
        }

        private void PlaceOrbOnceCurrent(AnimatorStateInfo state)
        {
            // Animator.Play takes effect on the animator's next update, so the state info seen in
            // the request frame is still the old one; the frame check skips it.
            if (orbState == null || UnityEngine.Time.frameCount <= orbAskedFrame || !state.IsName(orbState))
            {
                return;
            }
            // Clearing the state makes placement happen once per request.
            orbState = null;
            if (orbSize)
            {
                orbSize.PlaceFor(orbWeapon);
            }
            ElementalistModel.ShowOrbOnly(base.transform, true);
        }

        // Animation event.
        public void LobbyCue(string cue)
        {
            switch (cue)
            {
                case "OrbGone":
                    ElementalistModel.ShowOrbOnly(base.transform, false);
                    break;
                case "Catch":
                    // Every weapon but the crossbow is seated in the right hand.
                    SeatSword(shownWeapon != (int)ElementalistWeapon.SmolderingCrossbow);
                    break;
                case "Shoot":
                    CrossbowShot.Spawn(base.transform);
                    break;
                case "Float":
                    SeatSword(false);
                    break;
                case "Impact":
                    ElementalistModel.AxeImpact(base.transform);
                    break;
                case "Land":
                    DescendInferno.End(base.transform);
                    // Landing ends the fire and spawns the burst on the floor under the chest.
                    AxeImpactBurst.Spawn(FeetPosition());
                    break;
                case "Descended":
                    // Chains the descend into the weapon strike.
                    PlayWeapon();
                    break;
                case "Click1":
                case "Click2":
                case "Click3":
                {
                    // The digit after "Click" picks the stage: "Click1" gives 0 and "Click3" gives
                    // 2, and the number of pieces shown is stage + 1.
                    int stage = cue[5] - '1';
                    // Clamping avoids casting -1 when a click fires before any Play, falling back
                    // to weapon 0.
                    ElementalistWeapon weapon = (ElementalistWeapon)System.Math.Max(0, shownWeapon);
                    ElementalistModel.ShowWeaponPieces(base.transform, weapon, stage + 1);
                    float[] sizes = ElementalistModel.ClickSizes(weapon);
                    // For a weapon with fewer sizes than stages, the snap is skipped.
                    if (orbSize && stage < sizes.Length)
                    {
                        orbSize.SnapTo(sizes[stage]);
                    }
                    break;
                }
            }
        }
    }
}
