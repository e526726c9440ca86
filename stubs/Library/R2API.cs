// Stand-in for the modding library R2API (DamageAPI, PrefabAPI, RecalculateStatsAPI, LanguageAPI): the calls the
// mod makes, plainly; not the library. Modded damage types are bits on RoR2.DamageTypeCombo, so they travel with
// the damage type from an attack or a projectile into the DamageInfo.
using System;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class DamageAPI
    {
        public struct ModdedDamageType
        {
            internal int index;

            public override string ToString() => "ModdedDamageType " + index;
        }

        private static int reserved;

        public static ModdedDamageType ReserveDamageType()
        {
            if (reserved >= 64)
            {
                throw new InvalidOperationException("The stand-in holds 64 modded damage types.");
            }
            return new ModdedDamageType { index = reserved++ };
        }

        public static void AddModdedDamageType(this ref DamageTypeCombo damageType, ModdedDamageType moddedDamageType)
        {
            damageType.moddedMask |= 1UL << moddedDamageType.index;
        }

        public static bool HasModdedDamageType(this ref DamageTypeCombo damageType, ModdedDamageType moddedDamageType) =>
            (damageType.moddedMask & (1UL << moddedDamageType.index)) != 0;

        public static void AddModdedDamageType(this DamageInfo damageInfo, ModdedDamageType moddedDamageType) =>
            damageInfo.damageType.AddModdedDamageType(moddedDamageType);

        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType moddedDamageType) =>
            damageInfo.damageType.HasModdedDamageType(moddedDamageType);

        public static void AddModdedDamageType(this OverlapAttack overlapAttack, ModdedDamageType moddedDamageType) =>
            overlapAttack.damageType.AddModdedDamageType(moddedDamageType);

        public static bool HasModdedDamageType(this OverlapAttack overlapAttack, ModdedDamageType moddedDamageType) =>
            overlapAttack.damageType.HasModdedDamageType(moddedDamageType);

        public static void AddModdedDamageType(this BlastAttack blastAttack, ModdedDamageType moddedDamageType) =>
            blastAttack.damageType.AddModdedDamageType(moddedDamageType);

        public static bool HasModdedDamageType(this BlastAttack blastAttack, ModdedDamageType moddedDamageType) =>
            blastAttack.damageType.HasModdedDamageType(moddedDamageType);
    }

    public static class PrefabAPI
    {
        // A deep copy of the object, itself a prefab kept out of the scene, named nameToSet.
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true) =>
            UnityEngine.Object.CloneForPrefab(g, nameToSet);
    }

    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        // What the handlers add to a body's stats: flat armour and crit, and fractions added to the multipliers.
        public class StatHookEventArgs
        {
            public float armorAdd;
            public float critAdd;
            public float damageMultAdd;
            public float attackSpeedMultAdd;
            public float moveSpeedMultAdd;
        }

        public static event StatHookEventHandler GetStatCoefficients;

        // Stand-in only: every handler's additions for the body, as CharacterBody.RecalculateStats asks for them.
        internal static StatHookEventArgs Collect(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }

    public static class LanguageAPI
    {
        // Hands the text to the game's Language under the token.
        public static void Add(string key, string value)
        {
            RoR2.Language.SetStringByToken(key, value);
        }
    }
}
