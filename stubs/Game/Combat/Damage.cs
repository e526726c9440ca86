// Stand-in for the game (RoR2.DamageType, DamageTypeExtended, DamageSource, DamageTypeCombo, DamageColorIndex,
// ProcChainMask, DamageInfo, DamageReport): what one hit carries, for the mod's calls; not the game.
// A DamageTypeCombo also carries the modding library's modded damage types (a bit each), so they travel
// wherever the combo is copied: attack, projectile, DamageInfo.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        NonLethal = 1,
        BypassArmor = 2,
        Stun1s = 32,
        CrippleOnHit = 65536,
        DoT = 262144,
    }

    [Flags]
    public enum DamageTypeExtended : ulong
    {
        Generic = 0,
    }

    [Flags]
    public enum DamageSource : uint
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8,
    }

    public enum DamageColorIndex : byte
    {
        Default,
        Bleed,
        Heal,
        Item,
        WeakPoint,
    }

    public struct ProcChainMask
    {
    }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;
        // Stand-in only: the modded damage types (R2API.DamageAPI), one bit each.
        internal ulong moddedMask;

        public DamageTypeCombo(DamageType damageTypePart, DamageTypeExtended damageTypeExtendedPart, DamageSource damageSource)
        {
            damageType = damageTypePart;
            damageTypeExtended = damageTypeExtendedPart;
            this.damageSource = damageSource;
            moddedMask = 0;
        }

        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary);
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Utility);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special);

        public static implicit operator DamageTypeCombo(DamageType damageType) =>
            new DamageTypeCombo(damageType, DamageTypeExtended.Generic, DamageSource.NoneSpecified);

        // e.g. "Stun1s, Secondary, modded 2 3": the flags, the source and the modded types' numbers.
        public override string ToString()
        {
            var parts = new List<string> { damageType.ToString(), damageSource.ToString() };
            for (int i = 0; i < 64; i++)
            {
                if ((moddedMask & (1UL << i)) != 0)
                {
                    parts.Add("modded " + i);
                }
            }
            return string.Join(", ", parts);
        }
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public Vector3 position;
        public Vector3 force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    // One applied hit: who dealt it, to whom, and how much was dealt.
    public class DamageReport
    {
        public DamageInfo damageInfo;
        public GameObject attacker;
        public CharacterBody attackerBody;
        public CharacterMaster attackerMaster;
        public HealthComponent victim;
        public CharacterBody victimBody;
        public float damageDealt;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            attacker = damageInfo.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
            victimBody = victim ? victim.body : null;
        }
    }
}
