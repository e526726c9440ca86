// Stand-in for the game (RoR2.BuffDef, BuffIndex, RoR2Content.Buffs): buff definitions and the vanilla buffs
// the mod names, for the mod's calls; not the game. Indices come from BuffCatalog at content load; the
// vanilla buffs are listed in RoR2Content.Buffs.all for it.
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex
    {
        None = -1,
    }

    public class BuffDef : ScriptableObject
    {
        public Sprite iconSprite;
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public bool isCooldown;
        public bool isHidden;

        public BuffIndex buffIndex { get; set; } = BuffIndex.None;
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            // Weak: -30 armour, -40% move speed and damage. Cripple: -20 armour, -50% move speed.
            public static BuffDef Weak = Make("Weak", true);
            public static BuffDef Cripple = Make("Cripple", true);
            public static BuffDef Cloak = Make("Cloak", false);
            public static BuffDef CloakSpeed = Make("CloakSpeed", false);

            // Stand-in only: every vanilla buff, for the catalog to register first.
            public static readonly BuffDef[] all = { Weak, Cripple, Cloak, CloakSpeed };

            private static BuffDef Make(string name, bool isDebuff)
            {
                BuffDef def = ScriptableObject.CreateInstance<BuffDef>();
                def.name = name;
                def.isDebuff = isDebuff;
                return def;
            }
        }
    }
}
