using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    public static class ElementalistBuffs
    {
        // borrows the icon of a vanilla buff, falling back to CloakSpeed's when the buff is missing
        public static Sprite LoadVanillaIcon(string vanillaBuffName)
        {
            // Takes a buff's resource name under BuffDefs. An unknown name logs an error and gets
            // CloakSpeed's icon.
            BuffDef def = LegacyResourcesAPI.Load<BuffDef>("BuffDefs/" + vanillaBuffName);
            if (!def)
            {
                Log.Error($"Missing vanilla buff {vanillaBuffName}, using CloakSpeed's icon instead");
                def = LegacyResourcesAPI.Load<BuffDef>("BuffDefs/CloakSpeed");
            }
            return def.iconSprite;
        }
    }
}
