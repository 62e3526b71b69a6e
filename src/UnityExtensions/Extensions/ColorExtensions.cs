using UnityEngine;

namespace UnityExtensions.Extensions
{
    public static class ColorExtensions
    {
        public static Color FromHSV(float hue, float saturation, float value)
        {
            hue = Mathf.Repeat(hue, 1f) * 6f;
            int sector = Mathf.FloorToInt(hue) % 6;
            float f = hue - Mathf.Floor(hue);
            float p = value * (1 - saturation);
            float q = value * (1 - saturation * f);
            float t = value * (1 - saturation * (1 - f));
            switch (sector)
            {
                case 0: return new Color(value, t, p);
                case 1: return new Color(q, value, p);
                case 2: return new Color(p, value, t);
                case 3: return new Color(p, q, value);
                case 4: return new Color(t, p, value);
                default: return new Color(value, p, q);
            }
        }

        public static Color ColorFromHue(float hue)
        {
            return FromHSV(hue, 1f, 1f);
        }

        public static string ToWebString(Color color)
        {
            Color32 c = color;
            return string.Format("#{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
        }
    }
}
