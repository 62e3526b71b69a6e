/*
 * Converts textures to PNG or JPEG bytes and builds a named texture from encoded image bytes.
 */
using UnityEngine;

namespace IxvoNo.Common.Extensions
{
    public static class Texture2DExtensions
    {
        public static byte[] ToBytesPNG(this Texture2D texture) => texture.EncodeToPNG();

        public static byte[] ToBytesJPEG(this Texture2D texture, int quality) => texture.EncodeToJPG(quality);

        public static Texture2D FromBytes(string name, byte[] bytes)
        {
            // The 2x2 size is only a starting size; LoadImage resizes the texture to the decoded
            // image.
            var texture = new Texture2D(2, 2) { name = name };
            texture.LoadImage(bytes);
            return texture;
        }
    }
}
