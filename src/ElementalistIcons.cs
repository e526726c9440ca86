/*
 * Reads PNG files from an Icons folder next to the plugin's assembly into textures and sprites,
 * returning the caller's fallback when the file does not exist; FireSkill and Buff only build the
 * relative path, e.g. Buff("Burn", ...) reads Buffs/texBurn.png.
 */
using System.IO;
using System.Reflection;
using ElementalistMod.Modules;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    public static class ElementalistIcons
    {
        public static Sprite Load(string relativePath, Sprite fallback = null)
        {
            // A null fallback makes a missing file come back as null, which the check below turns
            // into the sprite fallback.
            Texture2D texture = LoadTexture(relativePath, null) as Texture2D;
            if (!texture)
            {
                return fallback;
            }
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        public static Texture LoadTexture(string relativePath, Texture fallback)
        {
            string dir = Path.GetDirectoryName(ElementalistPlugin.instance.Info.Location);
            string path = Path.Combine(dir, "Icons", relativePath);
            if (!File.Exists(path))
            {
                Log.Error("Missing icon " + path);
                return fallback;
            }
            // The 2x2 size is a placeholder that LoadImage resizes to the image; the false
            // argument means no mipmaps.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            ImageConversion.LoadImage(texture, File.ReadAllBytes(path));
            texture.wrapMode = TextureWrapMode.Clamp;
            return texture;
        }

        public static Sprite FireSkill(string skillName, Sprite fallback)
        {
            return Load("Fire/tex" + skillName + ".png", fallback);
        }

        public static Sprite Buff(string buffName, string vanillaFallbackBuff)
        {
            return Load("Buffs/tex" + buffName + ".png", ElementalistBuffs.LoadVanillaIcon(vanillaFallbackBuff));
        }
    }
}
