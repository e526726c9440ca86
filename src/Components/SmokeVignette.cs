using System.Collections.Generic;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow;
using RoR2;
using UnityEngine;
using UnityEngine.UI;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    // A screen vignette in the smoke's colour, faded in while the local player's
    // body is inside a smoke cloud.
    //
    // One instance, created with the first cloud and kept across scenes; it
    // follows the first local user and checks every live cloud.
    public class SmokeVignette : MonoBehaviour
    {
        private static SmokeVignette instance;
        /// <summary>
        /// Clouds remove themselves on destroy, including at scene changes. Entries are still
        /// checked for being destroyed before use.
        /// </summary>
        private static readonly List<SmokeCloud> clouds = new List<SmokeCloud>();

        // Called by each cloud when it spawns.
        public static void Add(SmokeCloud cloud)
        {
            clouds.Add(cloud);

            if (!instance)
            {
                GameObject screen = new GameObject("ElementalistSmokeVignette");
                // Kept through scene loads, so one instance serves every later cloud.
                DontDestroyOnLoad(screen);
                instance = screen.AddComponent<SmokeVignette>();
            }
        }

        public static void Remove(SmokeCloud cloud)
        {
            clouds.Remove(cloud);
        }

        private Canvas canvas;
        private RawImage image;
        private float shown;

        private void Awake()
        {
            // A screen-space-camera canvas holding a full-screen image.
            canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;

            GameObject imageObject = new GameObject("Vignette");
            imageObject.transform.SetParent(transform, false);
            image = imageObject.AddComponent<RawImage>();
            image.texture = VignetteTexture();
            image.raycastTarget = false;

            RectTransform rect = image.rectTransform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            image.color = new Color(1f, 1f, 1f, 0f);
            canvas.enabled = false;

            gameObject.layer = 0;
            imageObject.layer = 0;
        }

        private void Update()
        {
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            CharacterBody body = user?.cachedBody;
            CameraRigController rig = user?.cameraRigController;
            Camera camera = rig ? rig.sceneCam : null;

            // A live body inside some live cloud.
            bool covered = false;
            if (body)
            {
                Vector3 eye = body.corePosition;
                foreach (SmokeCloud cloud in clouds)
                {
                    if (cloud && cloud.Covers(eye))
                    {
                        covered = true;
                        break;
                    }
                }
            }

            // Unscaled time, so the fade still runs while time scale is 0. Full fade takes
            // smokeBombVignetteFade seconds; at 0.5 s and 60 fps each frame moves about 0.033.
            // Floored at 0.01 s so a zero setting cannot divide by zero.
            float step = Time.unscaledDeltaTime / Mathf.Max(0.01f, FireCrossbowSkills.smokeBombVignetteFade);
            // Without a camera it always fades out.
            shown = Mathf.MoveTowards(shown, covered && camera ? 1f : 0f, step);

            // The canvas is off whenever nothing of the vignette shows.
            bool visible = shown > 0.001f && camera;
            canvas.enabled = visible;
            if (!visible)
            {
                return;
            }

            if (canvas.worldCamera != camera)
            {
                canvas.worldCamera = camera;
            }

            // Just beyond the near plane, so nothing of the level comes between it
            // and the eye.
            canvas.planeDistance = camera.nearClipPlane + 0.02f;
            // Final alpha per pixel is fade progress × smokeBombVignette × the texture's alpha.
            image.color = new Color(1f, 1f, 1f, shown * FireCrossbowSkills.smokeBombVignette);
        }

        private static Texture2D VignetteTexture()
        {
            // Square, stretched edge to edge over the screen: clear in the middle,
            // the smoke's colour growing in toward the corners.
            const int size = 256;
            Texture2D vignette = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                name = "texElementalistSmokeVignette",
                wrapMode = TextureWrapMode.Clamp
            };

            // The colour is the smoke's, from the Smoke Bomb's fields.
            Color toned = FireCrossbowSkills.smokeBombVignetteColor;
            Color[] pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Centred UVs, -1 to 1 across the screen.
                    float u = (x + 0.5f) / size * 2f - 1f;
                    float v = (y + 0.5f) / size * 2f - 1f;

                    // Distance from the centre, 1 at the corners; clear inside the
                    // clear radius, then rising and eased by a smoothstep.
                    float clearRadius = FireCrossbowSkills.smokeBombVignetteClear;
                    // Edge midpoints sit at about 0.707. With a clear radius of 0.5, one gets
                    // InverseLerp 0.414, then 0.69 after the power and 1.4 scale, then about 0.77
                    // after the smoothstep.
                    float distance = Mathf.Sqrt(u * u + v * v) / Mathf.Sqrt(2f);
                    float edge = Mathf.InverseLerp(clearRadius, 1f, distance);
                    // The 1.4 scale reaches full opacity about 66% of the way from the clear
                    // radius to the corner. Pixels beyond that are solid.
                    edge = Mathf.Clamp01(Mathf.Pow(edge, 0.8f) * 1.4f);
                    float t = edge * edge * (3f - 2f * edge);
                    pixels[y * size + x] = new Color(toned.r, toned.g, toned.b, t);
                }
            }

            vignette.SetPixels(pixels);
            vignette.Apply();
            return vignette;
        }
    }
}
