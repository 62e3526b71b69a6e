// Stand-in for UnityEngine.Gradient (Unity engine): colour and alpha keys, blended linearly.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>
        /// The getter hands out the stored array itself, so editing its elements changes this
        /// gradient directly. Unity's getter returns a fresh copy, and changes take effect only
        /// after assigning the array back or calling SetKeys.
        /// </summary>
        public GradientColorKey[] colorKeys { get => m_ColorKeys; set => m_ColorKeys = value; }
        public GradientAlphaKey[] alphaKeys { get => m_AlphaKeys; set => m_AlphaKeys = value; }
        public GradientMode mode { get; set; } = GradientMode.Blend;

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = colorKeys;
            m_AlphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (m_ColorKeys != null && m_ColorKeys.Length > 0)
            {
                var keys = (GradientColorKey[])m_ColorKeys.Clone();
                Array.Sort(keys, (a, b) => a.time.CompareTo(b.time));
                c = keys[0].color;
                for (int i = 0; i < keys.Length; i++)
                {
                    if (time <= keys[i].time)
                    {
                        if (i == 0) { c = keys[0].color; break; }
                        float span = keys[i].time - keys[i - 1].time;
                        float t = span <= 0f ? 1f : (time - keys[i - 1].time) / span;
                        c = mode == GradientMode.Fixed ? keys[i].color : Color.Lerp(keys[i - 1].color, keys[i].color, t);
                        break;
                    }
                    c = keys[i].color;
                }
            }
            float alpha = 1f;
            if (m_AlphaKeys != null && m_AlphaKeys.Length > 0)
            {
                var keys = (GradientAlphaKey[])m_AlphaKeys.Clone();
                Array.Sort(keys, (a, b) => a.time.CompareTo(b.time));
                alpha = keys[0].alpha;
                for (int i = 0; i < keys.Length; i++)
                {
                    if (time <= keys[i].time)
                    {
                        if (i == 0) { alpha = keys[0].alpha; break; }
                        float span = keys[i].time - keys[i - 1].time;
                        float t = span <= 0f ? 1f : (time - keys[i - 1].time) / span;
                        alpha = mode == GradientMode.Fixed ? keys[i].alpha : Mathf.Lerp(keys[i - 1].alpha, keys[i].alpha, t);
                        break;
                    }
                    alpha = keys[i].alpha;
                }
            }
            c.a = alpha;
            return c;
        }
    }
}
