using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct DocumentInfo
    {
        public GuidSerializable id;
        public GuidSerializable clientId;
        public bool hasMyRevisions;
        public List<GuidSerializable> revisions;

        public DocumentInfo(Guid id)
        {
            this.id = id;
            // default means the document has no client.
            clientId = default;
            hasMyRevisions = false;
            // Starts empty, so HasRevisions is false and GetLatestRevisionId would throw.
            revisions = new List<GuidSerializable>();
        }

        /// <summary>
        /// the id as the documents' links write it
        /// </summary>
        public string shortId => ((Guid)id).ToString();

        public bool HasRevisions => revisions != null && revisions.Count > 0;

        /// <summary>
        /// revisions are kept oldest first: the latest is the last one
        /// </summary>
        public Guid GetLatestRevisionId() => revisions[revisions.Count - 1];
    }
}
