using System;
using IxvoNo.Common.Serialization;
using UnityEngine;

namespace IxvoNo.DTS.Products
{
    /// <summary>
    /// one image placed on an artboard: which image, where, how big, turned by how much, in which layer
    /// </summary>
    [Serializable]
    public struct ArtboardElement : IComparable<ArtboardElement>
    {
        /// <summary>
        /// The numeric order of the layers is the sort order, with bottom (0) first. Inserting a
        /// member reorders every later layer.
        /// </summary>
        public enum Layer
        {
            bottom,
            image,
            top,
            watermark,
            artboard,
            RightOfTop,
            MouseButtonsCanvas,

            Bottom = bottom
        }

        public GuidSerializable textureId;
        public Vector2 position;
        public float rotation;
        public Vector2 size;
        public Layer layer;
        public int orderInLayer;

        /// <summary>
        /// Sorts by layer, then by orderInLayer. Elements equal in both compare 0, and List.Sort
        /// may swap them.
        /// </summary>
        public int CompareTo(ArtboardElement other)
        {
            int byLayer = layer.CompareTo(other.layer);
            return byLayer != 0 ? byLayer : orderInLayer.CompareTo(other.orderInLayer);
        }
    }
}
