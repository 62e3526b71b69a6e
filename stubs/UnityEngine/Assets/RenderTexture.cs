// Stand-in for UnityEngine.RenderTexture (Unity engine): a pixel target that cameras, Graphics.Blit and GL fill with a plain colour; ReadPixels reads it back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_Temporary = new List<RenderTexture>();
        internal Color32[] m_Pixels;

        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format) { }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public bool IsCreated() => m_Pixels != null;

        /// <summary>
        /// Changing the size drops the pixels, so the next Create or Fill reallocates them, whereas
        /// Unity reports an error when the size of a created texture changes.
        /// </summary>
        public override int width { get => m_Width; set { m_Width = value; m_Pixels = null; } }
        public override int height { get => m_Height; set { m_Height = value; m_Pixels = null; } }

        public bool Create()
        {
            if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color32[Math.Max(0, m_Width * m_Height)];
            return true;
        }

        public void Release() => m_Pixels = null;
        public void DiscardContents() { }
        public void DiscardContents(bool discardColor, bool discardDepth) { }

        internal void Fill(Color c)
        {
            Create();
            Color32 c32 = c;
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c32;
        }

        internal void CopyFrom(Texture source)
        {
            Create();
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    Color c;
                    if (source is Texture2D t2 && t2.width > 0 && t2.height > 0) c = t2.GetPixel(x * t2.width / Math.Max(1, m_Width), y * t2.height / Math.Max(1, m_Height));
                    else if (source is RenderTexture rt && rt.width > 0 && rt.height > 0) c = rt.GetPixel(x * rt.width / Math.Max(1, m_Width), y * rt.height / Math.Max(1, m_Height));
                    else c = Color.clear;
                    m_Pixels[y * m_Width + x] = c;
                }
        }

        internal Color GetPixel(int x, int y)
        {
            if (m_Pixels == null || x < 0 || y < 0 || x >= m_Width || y >= m_Height) return Color.clear;
            return m_Pixels[y * m_Width + x];
        }

        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            // Every call makes a new texture and none is reused, unlike Unity, whose pool can hand
            // back one released earlier.
            var rt = new RenderTexture(width, height, depthBuffer, format);
            lock (s_Temporary) s_Temporary.Add(rt);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            lock (s_Temporary) s_Temporary.Remove(temp);
            temp.Release();
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7,
        ARGBFloat = 11,
        RGB565 = 4,
        R8 = 16
    }
}
