using UnityEngine;

namespace ElementalistMod.Modules
{
    public static class Materials
    {
        /// <summary>
        /// The game's standard shader, found by name when its addressable doesn't load.
        /// </summary>
        public static Shader hotpoo => Shader.Find("Hopoo Games/Deferred/Standard");

        public static Material LoadMaterial(AssetBundle assetBundle, string materialName)
        {
            Material material = assetBundle.LoadAsset<Material>(materialName);
            if (!material) Log.Error("No material " + materialName + " in the asset bundle");
            return material;
        }
    }
}
