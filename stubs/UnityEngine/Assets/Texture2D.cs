// Stand-in for UnityEngine.Texture2D (Unity engine): CPU pixel buffer (rows bottom-up, as Unity); LoadImage via StbImageSharp, EncodeToPNG with the runtime's zlib (PngEncoder), EncodeToJPG via StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        internal Color32[] m_Pixels;
        private TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Format = textureFormat;
            Allocate(width, height);
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public TextureFormat format => m_Format;
        /// <summary>
        /// The mipChain argument is ignored and only one level exists, while Unity counts the whole
        /// chain.
        /// </summary>
        public int mipmapCount => 1;
        public bool isReadable => true;
        /// <summary>
        /// Each read builds a new 4x4 texture, unlike Unity, which returns one shared built-in
        /// texture.
        /// </summary>
        public static Texture2D whiteTexture => Solid(new Color32(255, 255, 255, 255));
        public static Texture2D blackTexture => Solid(new Color32(0, 0, 0, 255));

        private static Texture2D Solid(Color32 c)
        {
            var t = new Texture2D(4, 4);
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = c;
            return t;
        }

        private void Allocate(int w, int h)
        {
            m_Width = Math.Max(0, w);
            m_Height = Math.Max(0, h);
            m_Pixels = new Color32[m_Width * m_Height];
        }

        internal override Object CloneAsset()
        {
            var copy = (Texture2D)base.CloneAsset();
            copy.m_Pixels = (Color32[])m_Pixels.Clone();
            return copy;
        }

        #region Pixels

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }

        /// <summary>
        /// This is a nearest-pixel lookup that clamps at the edges, with no filtering. Unity
        /// interpolates between neighbours and follows the wrap mode. For example, u = 0.5 on a
        /// width of 4 reads column 2.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel((int)(u * m_Width), (int)(v * m_Height));

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
            return result;
        }

        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length));
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel(m_Format);
            // Too little data fills only the whole pixels that fit and leaves the rest unchanged,
            // unlike Unity, which throws. For example, 10 bytes of RGBA32 set pixels 0 and 1.
            for (int i = 0; i < m_Pixels.Length && (i + 1) * bpp <= data.Length; i++)
            {
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.RGB24: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.ARGB32: m_Pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: m_Pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    case TextureFormat.Alpha8: m_Pixels[i] = new Color32(255, 255, 255, data[o]); break;
                    default: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                }
            }
        }

        public byte[] GetRawTextureData()
        {
            int bpp = BytesPerPixel(m_Format);
            var data = new byte[m_Pixels.Length * bpp];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                var p = m_Pixels[i];
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.RGB24: data[o] = p.r; data[o + 1] = p.g; data[o + 2] = p.b; break;
                    case TextureFormat.ARGB32: data[o] = p.a; data[o + 1] = p.r; data[o + 2] = p.g; data[o + 3] = p.b; break;
                    case TextureFormat.BGRA32: data[o] = p.b; data[o + 1] = p.g; data[o + 2] = p.r; data[o + 3] = p.a; break;
                    case TextureFormat.Alpha8: data[o] = p.a; break;
                    default: data[o] = p.r; data[o + 1] = p.g; data[o + 2] = p.b; data[o + 3] = p.a; break;
                }
            }
            return data;
        }

        private static int BytesPerPixel(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.RGB24: return 3;
                case TextureFormat.Alpha8: return 1;
                default: return 4;
            }
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public void Compress(bool highQuality) { }

        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Format = format;
            return Resize(width, height);
        }

        public bool Reinitialize(int width, int height) => Resize(width, height);

        // Reads from RenderTexture.active (or the screen) into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j;
                    // With no active target the pixels read as black, unlike Unity, which reads
                    // the screen.
                    Color c = rt != null ? rt.GetPixel(sx, sy) : Color.black;
                    SetPixel(destX + i, destY + j, c);
                }
        }

        #endregion

        #region Encoding

        // Decodes PNG or JPG bytes into this texture; false when the bytes are not an image.
        public bool LoadImage(byte[] data) => LoadImage(data, false);

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                // Unity shows a small red-question-mark texture for undecodable data.
                Allocate(8, 8);
                // The 8x8 texture is left all zero (clear) in this stub, not given the marked
                // image that Unity shows.
                return false;
            }
            Allocate(img.Width, img.Height);
            if (m_Format != TextureFormat.RGB24 && m_Format != TextureFormat.ARGB32) m_Format = TextureFormat.RGBA32;
            var src = img.Data;
            for (int y = 0; y < m_Height; y++)
            {
                int srcRow = (m_Height - 1 - y) * m_Width * 4;
                for (int x = 0; x < m_Width; x++)
                {
                    int o = srcRow + x * 4;
                    m_Pixels[y * m_Width + x] = new Color32(src[o], src[o + 1], src[o + 2], src[o + 3]);
                }
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            return PngEncoder.Encode(TopDownBytes(), m_Width, m_Height);
        }

        public byte[] EncodeToJPG() => EncodeToJPG(75);

        public byte[] EncodeToJPG(int quality)
        {
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WriteJpg(TopDownBytes(), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, Mathf.Clamp(quality, 1, 100));
                return ms.ToArray();
            }
        }

        private byte[] TopDownBytes()
        {
            var bytes = new byte[m_Width * m_Height * 4];
            bool opaque = m_Format == TextureFormat.RGB24;
            for (int y = 0; y < m_Height; y++)
            {
                int dstRow = (m_Height - 1 - y) * m_Width * 4;
                for (int x = 0; x < m_Width; x++)
                {
                    var p = m_Pixels[y * m_Width + x];
                    int o = dstRow + x * 4;
                    bytes[o] = p.r; bytes[o + 1] = p.g; bytes[o + 2] = p.b; bytes[o + 3] = opaque ? (byte)255 : p.a;
                }
            }
            return bytes;
        }

        #endregion
    }
}
