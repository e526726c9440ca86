using System.Collections.Generic;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow;
using RoR2;
using RoR2.Orbs;

using UnityEngine;
using UnityEngine.Rendering;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    // The Smoke Bomb's lingering cloud: a particle system built at runtime on the
    // smoke effect's dust material, redrawn see-through with one generated puff.
    public class SmokeCloud : MonoBehaviour
    {
        // The cloud's material, looked up once and cached.
        private static Material smokeMaterial;
        /// <summary>
        /// The particle system the chosen material came from; its sprite sheet is copied onto every
        /// cloud that draws with that material as it stands.
        /// </summary>
        private static ParticleSystem smokeSource;
        /// <summary>
        /// Set on the first call whether or not anything was found. A missing material is never
        /// looked for again, and every later Spawn returns without a cloud.
        /// </summary>
        private static bool looked;

        private static Material SmokeMaterial()
        {
            if (looked)
            {
                return smokeMaterial;
            }

            looked = true;
            // With no smoke effect, nothing is found and the log reports no cloud.
            GameObject smokeEffect = FireCrossbowSkills.smokeEffect;
            // Prefers a billboard material named OpaqueDust, falling back to the
            // first billboard material found on the effect.
            Material fallback = null;
            string materialNames = "";
            if (smokeEffect)
            {
                // Inactive children are searched too.
                foreach (ParticleSystemRenderer found in smokeEffect.GetComponentsInChildren<ParticleSystemRenderer>(true))
                {
                    Material option = found.sharedMaterial;
                    if (!option)
                    {
                        continue;
                    }

                    materialNames += option.name + " ";
                    if (found.renderMode != ParticleSystemRenderMode.Billboard)
                    {
                        continue;
                    }

                    if (!fallback)
                    {
                        fallback = option;
                        smokeSource = found.GetComponent<ParticleSystem>();
                    }

                    // The first OpaqueDust billboard wins, even if it comes after the fallback.
                    // Its particle system then replaces the fallback's as smokeSource.
                    if (!smokeMaterial && option.name.Contains("OpaqueDust"))
                    {
                        smokeMaterial = option;
                        smokeSource = found.GetComponent<ParticleSystem>();
                    }
                }
            }

            smokeMaterial = smokeMaterial ? smokeMaterial : fallback;
            if (smokeMaterial)
            {
                // The see-through copy is what gets cached, so the effect's own shared material is
                // left as it was.
                smokeMaterial = SeeThrough(smokeMaterial);
            }

            // The particle system the material came from also carries the sprite
            // sheet the cloud's own particles replay when the material stays solid.
            string tiling = "";
            if (smokeSource)
            {
                ParticleSystem.TextureSheetAnimationModule sheet = smokeSource.textureSheetAnimation;
                tiling = sheet.enabled
                    ? $", sprite sheet {sheet.numTilesX}x{sheet.numTilesY} {sheet.animation}"
                    : ", no sprite sheet";
            }

            Log.Info("Smoke Bomb cloud: Bandit's smoke has " + materialNames + "; using " +
                     (smokeMaterial ? smokeMaterial.name : "nothing (no cloud)") + tiling);
            return smokeMaterial;
        }

        // A copy of the dust material on the Cloud Remap shader, alpha-blended and
        // tinted with the Smoke Bomb's colour and see-through alpha.
        private static Material SeeThrough(Material original)
        {
            // A copy, so the smoke effect's own material keeps its shader and settings.
            Material see = new Material(original);
            see.name = "matElementalistSmokeCloud";

            // For the log file, what the material was before.
            string was = $"shader {see.shader.name}, queue {see.renderQueue}";
            foreach (string property in new[]
                     {
                         "_SrcBlend", "_DstBlend", "_ZWrite", "_AlphaBoost", "_AlphaBias", "_InvFade"
                     })
            {
                if (see.HasProperty(property))
                {
                    was += $", {property} {see.GetFloat(property):0.##}";
                }
            }

            if (see.HasProperty("_TintColor"))
            {
                was += $", _TintColor {see.GetColor("_TintColor")}";
            }

            Shader cloud = Shader.Find("Hopoo Games/FX/Cloud Remap");
            if (!cloud)
            {
                Log.Error("Smoke Bomb material: " + was + "; no see-through Cloud Remap shader found, so the smoke stays solid");
                // The copy is dropped and the effect's shared material is returned as it stands.
                // Clouds then draw with it unchanged.
                return original;
            }

            see.shader = cloud;
            // The generated puff goes in as the main texture, the colour ramp as
            // the remap texture.
            see.SetTexture("_MainTex", PuffTexture());
            if (see.HasProperty("_RemapTex"))
            {
                see.SetTexture("_RemapTex", RampTexture());
            }

            if (see.HasProperty("_SrcBlend") && see.HasProperty("_DstBlend"))
            {
                // Standard alpha blending, drawn colour = source × a + behind × (1 − a). At a =
                // 0.4, 60% of what is behind shows through.
                see.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
                see.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            }

            if (see.HasProperty("_TintColor"))
            {
                // The colour and opacity come from the Smoke Bomb's fire fields.
                Color tint = FireCrossbowSkills.smokeBombColor;
                tint.a = FireCrossbowSkills.smokeBombSeeThrough;
                see.SetColor("_TintColor", tint);
            }

            if (see.HasProperty("_BrightnessBoost"))
            {
                was += $", _BrightnessBoost {see.GetFloat("_BrightnessBoost"):0.##}";
                // Forced to 1 after the old value is logged.
                see.SetFloat("_BrightnessBoost", 1f);
            }

            // Transparent (3000) draws after the opaque level geometry, so the cloud blends over
            // it.
            see.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;

            was += "; now " + see.shader.name +
                   (see.HasProperty("_SrcBlend")
                       ? $", blend {see.GetFloat("_SrcBlend")}/{see.GetFloat("_DstBlend")}"
                       : ", no blend settings");
            Log.Info($"Smoke Bomb material: {original.name} had {was}; now blended see-through at {FireCrossbowSkills.smokeBombSeeThrough}");
            return see;
        }

        // The cloud's puff: a soft round shape with a noisy rim, brightness and
        // alpha falling off together.
        private static Texture2D PuffTexture()
        {
            const int size = 128;
            // Built with mipmaps; Apply(true) below fills them from the full-size pixels.
            Texture2D puff = new Texture2D(size, size, TextureFormat.RGBA32, true)
            {
                name = "texElementalistSmokePuff",
                wrapMode = TextureWrapMode.Clamp
            };

            Color[] pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Centred UVs, -1 to 1 across the texture.
                    float u = (x + 0.5f) / size * 2f - 1f;
                    float v = (y + 0.5f) / size * 2f - 1f;
                    float ring = Mathf.Sqrt(u * u + v * v);

                    // Three octaves of noise decide how far the rim reaches, at
                    // different frequencies so the rim has no visible grain.
                    float bite = 0.55f * Mathf.PerlinNoise(x * 0.05f + 3.1f, y * 0.05f + 7.7f)
                               + 0.30f * Mathf.PerlinNoise(x * 0.11f + 11.3f, y * 0.11f + 2.9f)
                               + 0.15f * Mathf.PerlinNoise(x * 0.23f + 5.5f, y * 0.23f + 13.1f);
                    // Perlin noise is roughly 0 to 1, so the rim lands between 0.75 and 0.95 of
                    // the half-width. Corners, at about 1.41, are always clear.
                    float reach = 0.75f + 0.2f * bite;
                    float falloff = Mathf.Clamp01(1f - ring / reach);

                    // A smoothstep falloff, scaled by the noise.
                    float t = Mathf.Clamp01(falloff * falloff * (3f - 2f * falloff) * (0.55f + 0.6f * bite));
                    // Brightness and alpha are the same value. With bite 0.5, the reach is 0.85. A
                    // pixel at ring 0.425 has falloff 0.5, smoothstep 0.5, scale 0.85, so t =
                    // 0.425.
                    pixels[y * size + x] = new Color(t, t, t, t);
                }
            }

            puff.SetPixels(pixels);
            puff.Apply(true);
            return puff;
        }

        // A ramp in the Smoke Bomb's colour, its alpha rising from 0 to 1 across it.
        private static Texture2D RampTexture()
        {
            Texture2D ramp = new Texture2D(256, 1, TextureFormat.RGBA32, false)
            {
                name = "texElementalistSmokeRamp",
                wrapMode = TextureWrapMode.Clamp
            };

            for (int x = 0; x < 256; x++)
            {
                // Dividing by 255 makes the first texel exactly 0 and the last exactly 1.
                float a = x / 255f;
                Color tint = FireCrossbowSkills.smokeBombColor;
                tint.a = a;
                ramp.SetPixel(x, 0, tint);
            }

            ramp.Apply();
            return ramp;
        }

        private ParticleSystem system;
        private float radius;
        private float duration;
        private float age;
        /// <summary>
        /// Fractional puffs carried from frame to frame, so low rates still emit whole puffs on
        /// time.
        /// </summary>
        private float debt;

        // A cloud at the given point: an opening burst of puffs, then more puffs
        // over its duration.
        public static void Spawn(Vector3 foot, float radius, float duration)
        {
            Material material = SmokeMaterial();
            if (!material)
            {
                return;
            }

            GameObject puffer = new GameObject("ElementalistSmokeCloud");
            puffer.transform.position = foot;

            ParticleSystem system = puffer.AddComponent<ParticleSystem>();
            // A new ParticleSystem starts out playing, and Unity rejects changing main.duration
            // while it plays. It has to be stopped before the modules are set.
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            float puffLife = FireCrossbowSkills.smokeBombPuffLife;
            float size = radius * FireCrossbowSkills.smokeBombPuffSize;

            ParticleSystem.MainModule main = system.main;
            main.loop = false;
            main.playOnAwake = false;
            main.duration = duration;
            // Each puff lives within 20% either side of the tuned puff life.
            main.startLifetime = new ParticleSystem.MinMaxCurve(puffLife * 0.8f, puffLife * 1.2f);
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.7f, size);
            main.startRotation = new ParticleSystem.MinMaxCurve(0, 360 * Mathf.Deg2Rad);
            Color tint = FireCrossbowSkills.smokeBombColor;
            // The darker end scales alpha by 0.85 too, not only the colour.
            main.startColor = new ParticleSystem.MinMaxGradient(tint * 0.85f, tint);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // Puffs beyond 400 alive at once are not emitted.
            main.maxParticles = 400;
            // A slight negative gravity so the puffs rise.
            main.gravityModifier = new ParticleSystem.MinMaxCurve(-0.01f);

            ParticleSystem.EmissionModule emission = system.emission;
            // Nothing is emitted by rate; every puff comes from Emit.
            emission.rateOverTime = 0f;

            ParticleSystem.ShapeModule shape = system.shape;
            shape.enabled = false; // emitted directly, each one placed in the radius

            ParticleSystem.NoiseModule noise = system.noise;
            noise.enabled = true;
            noise.strength = FireCrossbowSkills.smokeBombDrift;
            noise.frequency = 0.25f;
            noise.scrollSpeed = 0.3f;
            noise.damping = true;

            // The sprites tumble a little as they go.
            ParticleSystem.RotationOverLifetimeModule rolling = system.rotationOverLifetime;
            rolling.enabled = true;
            // In radians per second, about ±29° per second.
            rolling.z = new ParticleSystem.MinMaxCurve(-0.5f, 0.5f);

            ParticleSystem.SizeOverLifetimeModule growing = system.sizeOverLifetime;
            growing.enabled = true;
            // Each puff grows from 70% to 115% of its start size over its life.
            growing.size = new ParticleSystem.MinMaxCurve(1f,
                new AnimationCurve(new Keyframe(0f, 0.7f), new Keyframe(1f, 1.15f)));

            // Fades in, holds at the Smoke Bomb's opacity, and fades out.
            Gradient fade = new Gradient();
            fade.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(FireCrossbowSkills.smokeBombOpacity, 0.25f),
                    new GradientAlphaKey(FireCrossbowSkills.smokeBombOpacity, 0.7f),
                    new GradientAlphaKey(0f, 1f)
                });
            ParticleSystem.ColorOverLifetimeModule fading = system.colorOverLifetime;
            fading.enabled = true;
            fading.color = new ParticleSystem.MinMaxGradient(fade);

            // The source effect's sprite sheet animation, copied property by property. Only onto
            // the effect's own material: the see-through copy draws one whole puff, not tiles.
            if (smokeSource && smokeSource.textureSheetAnimation.enabled && material == smokeSource.GetComponent<ParticleSystemRenderer>().sharedMaterial)
            {
                ParticleSystem.TextureSheetAnimationModule sheet = smokeSource.textureSheetAnimation;
                ParticleSystem.TextureSheetAnimationModule layer = system.textureSheetAnimation;
                layer.enabled = true;
                layer.mode = sheet.mode;
                layer.numTilesX = sheet.numTilesX;
                layer.numTilesY = sheet.numTilesY;
                layer.animation = sheet.animation;
                layer.rowMode = sheet.rowMode;
                layer.rowIndex = sheet.rowIndex;
                layer.frameOverTime = sheet.frameOverTime;
                layer.frameOverTimeMultiplier = sheet.frameOverTimeMultiplier;
                layer.startFrame = sheet.startFrame;
                layer.startFrameMultiplier = sheet.startFrameMultiplier;
                layer.cycleCount = sheet.cycleCount;
            }

            ParticleSystemRenderer renderer = puffer.GetComponent<ParticleSystemRenderer>();
            // The one cached material is shared by every cloud.
            renderer.sharedMaterial = material;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            // Far puffs draw first, so near ones blend over them.
            renderer.sortMode = ParticleSystemSortMode.Distance;
            renderer.shadowCastingMode = ShadowCastingMode.Off;

            SmokeCloud cloud = puffer.AddComponent<SmokeCloud>();
            cloud.system = system;
            cloud.radius = radius;
            cloud.duration = duration;

            system.Play();
            // The opening burst equals one puff life's worth of the steady emission that follows.
            cloud.Emit(FireCrossbowSkills.smokeBombPuffs);

            // The screen vignette follows every cloud.
            SmokeVignette.Add(cloud);
        }

        // Inside the cloud while it lasts.
        public bool Covers(Vector3 point)
        {
            // A sphere test, not a column. Squared lengths avoid a square root. It turns false
            // once the duration has passed, even while the object lingers.
            return age < duration && (point - transform.position).sqrMagnitude <= radius * radius;
        }

        private void OnDestroy()
        {
            SmokeVignette.Remove(this);
        }

        private void Update()
        {
            age += Time.deltaTime;

            // Puffed evenly across its life, stopping one puff life before the end
            // so the last puffs fade out before the cloud goes.
            float puffLife = FireCrossbowSkills.smokeBombPuffLife;
            // When the duration is no longer than one puff life, only the opening burst is ever
            // emitted.
            if (age < duration - puffLife)
            {
                // Smoke Bomb puffs per puff life, spread over time. With 20 puffs and a 4 s puff
                // life that is 5 per second. At 60 fps that is about 0.083 a frame, one puff every
                // 12 frames.
                debt += FireCrossbowSkills.smokeBombPuffs / puffLife * Time.deltaTime;
                int due = (int)debt;
                debt -= due;
                Emit(due);
            }

            if (age > duration + 0.5f)
            {
                // Half a second after Covers turns false. OnDestroy drops it from the vignette's
                // list.
                Destroy(gameObject);
            }
        }

        // Puffs placed within the radius, lower toward the rim, drifting around the
        // centre with a little random motion.
        private void Emit(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Kept inside 85% of the radius.
                Vector2 flat = Random.insideUnitCircle * radius * 0.85f;
                // Height is 0.2 to 0.45 of the radius, lowered by up to 51% at the 0.85 rim. At
                // radius 10, a centre puff sits 2 to 4.5 up and a rim puff 0.98 to 2.2 up.
                Vector3 spot = new Vector3(flat.x, Random.Range(0.2f, 0.45f) * radius * (1f - flat.magnitude / radius * 0.6f), flat.y);
                // Up × (x, 0, z) = (z, 0, −x), horizontal and tangent to the circle. A puff
                // exactly at the centre gets zero here and moves only by the random part.
                Vector3 drift = Vector3.Cross(Vector3.up, new Vector3(flat.x, 0f, flat.y)).normalized;

                system.Emit(new ParticleSystem.EmitParams
                {
                    position = transform.position + spot,
                    velocity = drift * Random.Range(0.3f, 1f) * FireCrossbowSkills.smokeBombDrift
                             + Random.insideUnitSphere * 0.3f,
                    applyShapeToPosition = false
                }, 1);
            }
        }
    }
}
