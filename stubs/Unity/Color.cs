// Stand-in for the Unity engine (UnityEngine.Color, Color32, Gradient, AnimationCurve, Keyframe): real
// colour math, and curves that hold their keys, for the mod's calls; not the engine.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static Color operator *(Color a, float f) => new Color(a.r * f, a.g * f, a.b * f, a.a * f);
        /// <summary>
        /// Equality here is exact on each float. Unity compares colours as Vector4s with a tiny
        /// squared-distance tolerance, so colours that differ only by rounding are equal there but
        /// not here.
        /// </summary>
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);

        public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
        public override bool Equals(object other) => other is Color c && Equals(c);
        public override int GetHashCode() => ((Vector4)this).GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture,
            "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        static byte Byte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public enum GradientMode { Blend, Fixed }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        /// <summary>
        /// The property hands out and keeps the array itself, so writing into the returned keys
        /// changes the gradient. Unity copies keys in on set and returns a new array on each get.
        /// </summary>
        public GradientColorKey[] colorKeys { get; set; } =
            { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } =
            { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode { get; set; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (colorKeys.Length > 0)
            {
                Vector4 v = Blend(colorKeys.Length, i => colorKeys[i].time, i => colorKeys[i].color, time);
                c = new Color(v.x, v.y, v.z);
            }
            if (alphaKeys.Length > 0) c.a = Blend(alphaKeys.Length, i => alphaKeys[i].time, i => new Vector4(alphaKeys[i].alpha, 0, 0, 0), time).x;
            return c;
        }

        // The keys are taken in time order, as Unity keeps them sorted.
        Vector4 Blend(int count, Func<int, float> timeOf, Func<int, Vector4> valueOf, float t)
        {
            int[] order = new int[count];
            for (int i = 0; i < count; i++) order[i] = i;
            Array.Sort(order, (p, q) => timeOf(p).CompareTo(timeOf(q)));
            if (t <= timeOf(order[0])) return valueOf(order[0]);
            for (int k = 1; k < count; k++)
            {
                float t0 = timeOf(order[k - 1]), t1 = timeOf(order[k]);
                if (t > t1) continue;
                if (mode == GradientMode.Fixed) return valueOf(order[k]);
                float f = t1 > t0 ? (t - t0) / (t1 - t0) : 1f;
                Vector4 a = valueOf(order[k - 1]), b = valueOf(order[k]);
                return new Vector4(a.x + (b.x - a.x) * f, a.y + (b.y - a.y) * f, a.z + (b.z - a.z) * f, 0f);
            }
            return valueOf(order[count - 1]);
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys)
        {
            // The caller's array is kept as passed, and keys returns that same array. Unity copies
            // keys into the curve and hands out a fresh copy on each read.
            this.keys = keys;
        }

        public Keyframe[] keys { get; set; }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
            new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
    }
}
