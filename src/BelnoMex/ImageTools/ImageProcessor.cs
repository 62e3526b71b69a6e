/*
 * Resizes a texture by blitting it into a temporary render texture and reading the pixels back
 * into a new Texture2D. The RGB24 format drops alpha unless transparency is requested.
 */
using UnityEngine;

namespace BelnoMex.ImageTools
{
    public class Processor : MonoBehaviour
    {
        private const int minTextureResolution = 16;
        private const int maxTextureResolution = 2048;

        public static Texture2D Process(Texture input, ProcessTask task)
        {
            // Each axis is rounded and clamped to the range 16 to 2048, so a target of 3000.4 x 10
            // becomes 2048 x 16.
            int width = Mathf.Clamp(Mathf.RoundToInt(task.targetResolution.x), minTextureResolution, maxTextureResolution);
            int height = Mathf.Clamp(Mathf.RoundToInt(task.targetResolution.y), minTextureResolution, maxTextureResolution);

            RenderTexture renderTexture = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(input, renderTexture);
            Texture2D output = ToTexture2D(renderTexture, task.withTransparency);
            RenderTexture.ReleaseTemporary(renderTexture);

            return output;
        }

        public static Texture2D ToTexture2D(RenderTexture rTex, bool withTransparency)
        {
            TextureFormat textureFormat = withTransparency ? TextureFormat.ARGB32 : TextureFormat.RGB24;

            Texture2D output = new Texture2D(rTex.width, rTex.height, textureFormat, false);
            // ReadPixels reads from the active render texture, so rTex is made active for the read
            // and the previous one is restored afterwards.
            RenderTexture previous = RenderTexture.active;

            RenderTexture.active = rTex;
            output.ReadPixels(new Rect(0, 0, rTex.width, rTex.height), 0, 0);
            output.Apply();

            RenderTexture.active = previous;

            return output;
        }
    }
}
