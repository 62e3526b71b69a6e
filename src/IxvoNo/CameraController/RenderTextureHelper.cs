/*
 * Picks the render texture for captures from the client's screenshot config, falling back to a new
 * square texture and logging an error when no configured one qualifies.
 */
using IxvoNo.Common;
using IxvoNo.Root;
using UnityEngine;

namespace IxvoNo.CameraController
{
    public class RenderTextureHelper
    {
        [SerializeField] private int maxResolutionAllowedForMobiles = 2048;

        /// <summary>
        /// Instances are created with new, so these fields keep their initializer values:
        /// screenshots fall back to 2048 and thumbnails to 256 pixels square.
        /// </summary>
        [SerializeField] private int fallbackTextureSizeForScreenshot = 2048;
        [SerializeField] private int fallbackTextureSizeForThumbnails = 256;

        public RenderTexture GetRenderTextureForThumbnail()
        {
            // A configured thumbnail buffer is returned as is; only a null one leads to the
            // fallback.
            var renderTexture = Root.Root.ClientConfig.screenshotConfig.thumbnailRenderBuffer;
            if (renderTexture != null)
                return renderTexture;

            return GenerateFallback(fallbackTextureSizeForThumbnails);
        }

        public RenderTexture GetRenderTextureForScreenshot()
        {
            var maxTextureSize = SystemInfo.maxTextureSize;
            // Returns the first non-null buffer, in config order, whose width and height both fit
            // the device's maximum texture size.
            foreach (var renderTexture in Root.Root.ClientConfig.screenshotConfig.renderBuffers)
            {
                if (renderTexture == null)
                    continue;

                if (renderTexture.width <= maxTextureSize &&
                    renderTexture.height <= maxTextureSize)
                {
                    return renderTexture;
                }
            }

            return GenerateFallback(fallbackTextureSizeForScreenshot);
        }

        private RenderTexture GenerateFallback(int size)
        {
            // Clamps to the device limit; example: a request of 2048 on a device limited to 1024
            // yields a 1024x1024 texture with a 16-bit depth buffer, created anew on each call.
            size = Mathf.Min(size, SystemInfo.maxTextureSize);

            LogHelper.Collector.LogError(this, string.Format("render texture with name not found, replacing it with {0} x {1} default texture...", size, size));
            return new RenderTexture(size, size, 16, RenderTextureFormat.ARGB32);
        }
    }
}
