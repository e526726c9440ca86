// Stand-in for the Unity engine (UnityEngine.Texture, Texture2D, Sprite, ImageConversion): textures hold
// their pixels on the CPU, PNG decoded with StbImageSharp, for the mod's calls; not the engine.
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    // Pixels run row by row from the bottom left, as in Unity.
    public sealed class Texture2D : Texture
    {
        static Texture2D white;
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // The mipChain argument is ignored and no mip levels are kept, unlike Unity, which
            // builds a mip chain when it is true.
            Resize(width, height);
            format = textureFormat;
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white) return white;
                white = new Texture2D(4, 4) { name = "UnityWhite" };
                for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = Color.white;
                return white;
            }
        }

        public TextureFormat format { get; private set; }

        internal void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }

        /// <summary>
        /// Coordinates outside the texture are always clamped to the edge here, whatever wrapMode
        /// holds. Unity clamps or repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();

        public Color32[] GetPixels32()
        {
            var result = new Color32[pixels.Length];
            for (int i = 0; i < pixels.Length; i++) result[i] = pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < colors.Length && i < pixels.Length; i++) pixels[i] = colors[i];
        }

        // Uploading to the GPU: nothing to do.
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    public static class ImageConversion
    {
        // Decodes a PNG (or another format StbImageSharp reads) into the texture, resizing it.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (System.Exception)
            {
                return false;
            }
            tex.Resize(image.Width, image.Height);
            var colors = new Color32[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    int at = ((image.Height - 1 - y) * image.Width + x) * 4;
                    colors[y * image.Width + x] = new Color32(image.Data[at], image.Data[at + 1], image.Data[at + 2], image.Data[at + 3]);
                }
            }
            tex.SetPixels32(colors);
            return true;
        }
    }
}
