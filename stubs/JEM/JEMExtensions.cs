// Stand-in for JEM's extension methods (JEM.Unity.Extension): colour, component and transform helpers.
using System.Globalization;
using UnityEngine;

namespace JEM.Unity.Extension
{
    public static class JEMExtensionColor
    {
        /// <summary>Colour from hue, saturation and value, each 0..1.</summary>
        public static Color HSVtoRGB(float h, float s, float v, float a)
        {
            h = (h - Mathf.Floor(h)) * 6f;
            int sector = (int)h % 6;
            float f = h - Mathf.Floor(h);
            float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
            switch (sector)
            {
                case 0: return new Color(v, t, p, a);
                case 1: return new Color(q, v, p, a);
                case 2: return new Color(p, v, t, a);
                case 3: return new Color(p, q, v, a);
                case 4: return new Color(t, p, v, a);
                default: return new Color(v, p, q, a);
            }
        }

        /// <summary>Hue of the colour, 0..1.</summary>
        public static float GetHue(this Color color)
        {
            float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
            float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
            float delta = max - min;
            if (delta <= 0f) return 0f;
            float hue;
            if (max == color.r) hue = (color.g - color.b) / delta;
            else if (max == color.g) hue = 2f + (color.b - color.r) / delta;
            else hue = 4f + (color.r - color.g) / delta;
            hue /= 6f;
            return hue < 0f ? hue + 1f : hue;
        }

        /// <summary>The same colour with another alpha.</summary>
        public static Color SetAlpha(this Color color, float alpha) => new Color(color.r, color.g, color.b, alpha);

        /// <summary>RRGGBB (or RRGGBBAA) in hex, with a leading '#' when asked.</summary>
        public static string ToHexString(this Color color, bool includeHash = false, bool includeAlpha = false)
        {
            Color32 c = color;
            var hex = c.r.ToString("X2", CultureInfo.InvariantCulture) + c.g.ToString("X2", CultureInfo.InvariantCulture) +
                      c.b.ToString("X2", CultureInfo.InvariantCulture);
            if (includeAlpha) hex += c.a.ToString("X2", CultureInfo.InvariantCulture);
            return includeHash ? "#" + hex : hex;
        }
    }

    public static class JEMExtensionComponent
    {
        /// <summary>Turns the component's GameObject on or off.</summary>
        public static void SetActive(this Component component, bool activeState) => component.gameObject.SetActive(activeState);
    }

    public static class JEMExtensionTransform
    {
        public static void ResetLocalPosition(this Transform transform) => transform.localPosition = Vector3.zero;

        public static void SetLocalPositionZ(this Transform transform, float z)
        {
            var p = transform.localPosition;
            transform.localPosition = new Vector3(p.x, p.y, z);
        }
    }
}
