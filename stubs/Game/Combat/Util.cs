// Stand-in for the game (RoR2.Util, LayerIndex, NetworkSoundEventDef, NetworkSoundEventIndex) and for the Wwise
// sound engine it ships (AkSoundEngine, AkBankManager, AkCallbackManager, AkCurveInterpolation): the helpers
// the mod calls; sounds play nothing and only hand back an id; not the game.
using System;
using UnityEngine;

namespace RoR2
{
    public enum NetworkSoundEventIndex
    {
        Invalid = -1,
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;

        public NetworkSoundEventIndex index { get; set; } = NetworkSoundEventIndex.Invalid;
    }

    // The game's physics layers; world is the engine stand-in's ground layer.
    public struct LayerIndex
    {
        public static readonly LayerIndex world = new LayerIndex(Physics.worldLayer);
        public static readonly LayerIndex projectile = new LayerIndex(14);
        public static readonly LayerIndex projectileWorldOnly = new LayerIndex(15);
        public static readonly LayerIndex entityPrecise = new LayerIndex(22);

        private LayerIndex(int value)
        {
            intVal = value;
        }

        public int intVal { get; }
        public LayerMask mask => 1 << intVal;
    }

    public static class Util
    {
        private static uint lastSoundId;

        public static uint PlaySound(string soundString, GameObject gameObject) => ++lastSoundId;

        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat) => ++lastSoundId;

        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) =>
            percentChance >= 100f || percentChance > 0f && UnityEngine.Random.Range(0f, 100f) < percentChance;

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward) : Quaternion.identity;

        // Turns the aim by a random angle between minSpread and maxSpread degrees, in a random direction around
        // it, its yaw and pitch parts scaled, plus the bonus yaw and pitch.
        public static Vector3 ApplySpread(Vector3 aimDirection, float minSpread, float maxSpread, float spreadYawScale, float spreadPitchScale, float bonusYaw = 0f, float bonusPitch = 0f)
        {
            float angle = UnityEngine.Random.Range(minSpread, maxSpread);
            float around = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
            float yaw = angle * Mathf.Cos(around) * spreadYawScale + bonusYaw;
            float pitch = angle * Mathf.Sin(around) * spreadPitchScale + bonusPitch;
            Vector3 right = Vector3.Cross(Vector3.up, aimDirection);
            if (right.sqrMagnitude < 1e-8f)
            {
                right = Vector3.right;
            }
            return Quaternion.AngleAxis(yaw, Vector3.up) * (Quaternion.AngleAxis(-pitch, right.normalized) * aimDirection);
        }

        // Removes debuffs (the buffs marked isDebuff), other buffs, and a stun, as asked; there are no damage-over-
        // time effects, cooldown buffs or projectiles to clear.
        public static void CleanseBody(CharacterBody characterBody, bool removeDebuffs, bool removeBuffs, bool removeCooldownBuffs, bool removeDots, bool removeStun, bool removeNearbyProjectiles)
        {
            if (!characterBody)
            {
                return;
            }
            characterBody.RemoveBuffsWhere(buff => buff.isCooldown ? removeCooldownBuffs : buff.isDebuff ? removeDebuffs : removeBuffs);
            SetStateOnHurt stun = characterBody.GetComponent<SetStateOnHurt>();
            if (removeStun && stun)
            {
                stun.Cleanse();
            }
        }
    }
}

public enum AkCurveInterpolation
{
    AkCurveInterpolation_Log3,
    AkCurveInterpolation_Sine,
    AkCurveInterpolation_Log1,
    AkCurveInterpolation_InvSCurve,
    AkCurveInterpolation_Linear,
}

public static class AkCallbackManager
{
    public delegate void BankCallback(uint in_bankID, IntPtr in_InMemoryBankPtr, int in_eLoadResult, object in_Cookie);
}

public static class AkSoundEngine
{
    public static bool IsInitialized() => true;

    public static void StopPlayingID(uint in_playingID)
    {
    }

    public static void StopPlayingID(uint in_playingID, int in_uTransitionDuration, AkCurveInterpolation in_eFadeCurve)
    {
    }
}

public static class AkBankManager
{
    // Stand-in only: each bank asked for, in order, so the host can see what was loaded (sounds do nothing here).
    public static readonly System.Collections.Generic.List<string> requestedBanks = new System.Collections.Generic.List<string>();

    public static void LoadBankAsync(string name, AkCallbackManager.BankCallback callback = null)
    {
        requestedBanks.Add(name);
    }
}
