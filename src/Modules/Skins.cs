using RoR2;
using UnityEngine;

namespace ElementalistMod.Modules
{
    public static class Skins
    {
        /// <summary>
        /// The skin's name doubles as its name token. A null unlockable leaves it always
        /// available.
        /// </summary>
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos, GameObject root, UnlockableDef unlockableDef)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            // A copy, so later edits of the model's list leave the skin as it was made.
            skinDef.rendererInfos = (CharacterModel.RendererInfo[])defaultRendererInfos.Clone();
            skinDef.rootObject = root;
            skinDef.unlockableDef = unlockableDef;
            return skinDef;
        }
    }
}
