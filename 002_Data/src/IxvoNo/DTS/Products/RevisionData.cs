using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS.Products
{
    /// <summary>
    /// what one saved revision of a document holds
    /// </summary>
    [Serializable]
    public class RevisionData
    {
        public string Name;
        public string Description;
        public GuidSerializable PreviewImageId;

        /// <summary>
        /// the images the revision shows: those must be on disk to open it offline
        /// </summary>
        public HashSet<Guid> GetAllReferencedImages()
        {
            var images = new HashSet<Guid>();
            if (PreviewImageId != Guid.Empty)
                images.Add(PreviewImageId);
            return images;
        }

        /// <summary>
        /// the catalogue products placed in the revision (the scene's product payload comes with the scene model)
        /// </summary>
        public HashSet<Guid> GetAllReferencedProducts()
        {
            return new HashSet<Guid>();
        }
    }
}
