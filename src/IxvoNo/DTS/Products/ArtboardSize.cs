using UnityEngine;

namespace IxvoNo.DTS.Products
{
    /// <summary>
    /// an artboard's image resolution and the part of it that shows
    /// </summary>
    public struct ArtboardSize
    {
        public Vector2Int FullImageResolution;
        public RectInt ViewableArea;

        /// <summary>
        /// A 1024 by 1024 image whose whole area is viewable, starting at the origin.
        /// </summary>
        public static ArtboardSize Default => new ArtboardSize
        {
            FullImageResolution = new Vector2Int(1024, 1024),
            ViewableArea = new RectInt(Vector2Int.zero, new Vector2Int(1024, 1024))
        };
    }
}
