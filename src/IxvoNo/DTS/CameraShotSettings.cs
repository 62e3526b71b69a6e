using System.Collections.Generic;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Products;

namespace IxvoNo.DTS
{
    /// <summary>
    /// what the camera controller's GetShot should take
    /// </summary>
    public struct CameraShotSettings
    {
        /// <summary>
        /// Takes any CameraShotType, including Screenshot and Thumbnail.
        /// </summary>
        public CameraShotType projectionType;
        public List<ArtboardElement> overlay;
        public bool setUIScreenshotMode;
        public float paddingTopNormalized;
        public float paddingBottomNormalized;
    }
}
