using IxvoNo.Data.Enums;
using UnityEngine;
using UnityEngine.UI;

namespace UnityExtensions.Extensions
{
    public static class Extensions
    {
        public static void SetAnchor(this RectTransform rectTransform, IxvoNo.uGUIForms.Anchor anchor, float offset = 0)
        {
            SetAnchor(rectTransform, (Anchor)anchor, offset);
        }

        // Places the rect at a corner, an edge's middle or the centre of its parent, offset inwards.
        public static void SetAnchor(this RectTransform rectTransform, Anchor anchor, float offset = 0)
        {
            float x, y;
            float shiftX = 0;
            switch (anchor)
            {
                case Anchor.UpperLeft: x = 0; y = 1; break;
                case Anchor.UpperCenter: x = 0.5f; y = 1; break;
                case Anchor.UpperRight: x = 1; y = 1; break;
                case Anchor.MiddleLeft: x = 0; y = 0.5f; break;
                case Anchor.MiddleRight: x = 1; y = 0.5f; break;
                case Anchor.LowerLeft: x = 0; y = 0; break;
                case Anchor.LowerCenter: x = 0.5f; y = 0; break;
                case Anchor.LowerRight: x = 1; y = 0; break;
                case Anchor.UpperLeftNextToMainMenuButton: x = 0; y = 1; shiftX = offset * 2 + rectTransform.rect.width; break;
                default: x = 0.5f; y = 0.5f; break;
            }

            var point = new Vector2(x, y);
            rectTransform.anchorMin = point;
            rectTransform.anchorMax = point;
            rectTransform.pivot = point;
            rectTransform.anchoredPosition = new Vector2((1 - 2 * x) * offset + shiftX, (1 - 2 * y) * offset);
        }

        public static void SetTexture(this RawImage rawImage, Texture texture)
        {
            rawImage.texture = texture;
        }

        public static void SetSprite(this RawImage rawImage, Sprite sprite)
        {
            rawImage.texture = sprite != null ? sprite.texture : null;
        }

        public static Rect GetScreenRect(this RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
        }

        public static Rect GetScreenRectNormalized(this RectTransform rectTransform)
        {
            var rect = rectTransform.GetScreenRect();
            float width = Mathf.Max(1, Screen.width);
            float height = Mathf.Max(1, Screen.height);
            return new Rect(rect.x / width, rect.y / height, rect.width / width, rect.height / height);
        }

        public static T AddMissingComponent<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        public static float[] ToHSV(this Color color)
        {
            float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
            float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
            float delta = max - min;
            float hue = 0;
            if (delta > 0)
            {
                if (max == color.r) hue = (color.g - color.b) / delta;
                else if (max == color.g) hue = 2 + (color.b - color.r) / delta;
                else hue = 4 + (color.r - color.g) / delta;
                hue /= 6;
                if (hue < 0) hue += 1;
            }
            return new[] { hue, max > 0 ? delta / max : 0, max };
        }

        public static float GetAxisValue(this Vector3 vector, AxisUsed axis)
        {
            switch (axis)
            {
                case AxisUsed.X: return vector.x;
                case AxisUsed.Y: return vector.y;
                case AxisUsed.Z: return vector.z;
                default: return 0;
            }
        }

        public static Vector3 ChangeAxisValue(this Vector3 vector, AxisUsed axis, float value)
        {
            switch (axis)
            {
                case AxisUsed.X: vector.x = value; break;
                case AxisUsed.Y: vector.y = value; break;
                case AxisUsed.Z: vector.z = value; break;
            }
            return vector;
        }
    }
}
