using System;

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
            Product,
            Artboard,
            Banner,

            ArtboardElements = Artboard,
            Image = Banner
        }

        public Type type;
    }
}
