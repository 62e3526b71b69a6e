using System;
using System.Collections.Generic;

namespace IxvoNo.DTS.Products
{
    /// <summary>
    /// the artboard elements of one banner surface (a renderer's material) of a product
    /// </summary>
    [Serializable]
    public class ArtboardElementsPack
    {
        /// <summary>
        /// rendererName and materialIndex together pick the one surface these elements are drawn
        /// on.
        /// </summary>
        public string rendererName;
        public int materialIndex;
        public List<ArtboardElement> elements;
    }
}
