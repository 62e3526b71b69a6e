using System;
using System.Collections.Generic;
using IxvoNo.DTS.Products;
using UnityEngine;

namespace IxvoNo.DTS
{
    /// <summary>
    /// what was copied in the program: scene products, artboard elements or an image
    /// </summary>
    [Serializable]
    public struct ClipboardContent
    {
        /// <summary>
        /// the artboard names its content ArtboardElements and Image
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// Aliases share these numbers, so a switch may name only one of each pair.
            /// </summary>
            Product,
            Artboard,
            Banner,

            ArtboardElements = Artboard,
            Image = Banner
        }

        /// <summary>
        /// Check type before reading. The constructors set only the field for their type and leave
        /// the other two null.
        /// </summary>
        public Type type;
        public List<ProductData> products;
        public List<ArtboardElement> artboardElements;
        public Texture2D texture;

        /// <summary>
        /// this() zeroes every field first, so the unused fields are null.
        /// </summary>
        public ClipboardContent(List<ProductData> products) : this()
        {
            type = Type.Product;
            this.products = products;
        }

        public ClipboardContent(List<ArtboardElement> artboardElements) : this()
        {
            type = Type.Artboard;
            this.artboardElements = artboardElements;
        }

        public ClipboardContent(Texture2D texture) : this()
        {
            type = Type.Banner;
            this.texture = texture;
        }
    }
}
