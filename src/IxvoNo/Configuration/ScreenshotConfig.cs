/*
 * Struct embedded by value in ClientConfig: screenshot and thumbnail render targets, grid-toggle
 * visibility, image format and JPEG quality.
 */
using IxvoNo.Common;
using UnityEngine;

namespace IxvoNo.Configuration
{
    [System.Serializable]
    public struct ScreenshotConfig
    {
        public RenderTexture[] renderBuffers;
        public RenderTexture thumbnailRenderBuffer;
        public bool showGridLinesToggleOnScreenshotScreen;
        public ImageFormat imageFormat;
        public int jpegCompressionQuality;
    }
}
