/*
 * One stored document revision: its id, its author's id, and its revision data kept as a JSON
 * string written by Unity's JsonUtility.
 */
using System;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS.Products;
using UnityEngine;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct DocumentRevisionInfo
    {
        public GuidSerializable id;
        public GuidSerializable authorId;
        public string dataSerialized;
        /// <summary>
        /// NonSerialized, so the default-revision marker is never written out. GetRevisionByDocId
        /// sets it for a document that has no revision.
        /// </summary>
        [NonSerialized] public bool isDefaultRevision;

        public DocumentRevisionInfo(Guid id, GuidSerializable authorId, RevisionData data)
        {
            this.id = id;
            this.authorId = authorId;
            dataSerialized = JsonUtility.ToJson(data);
            isDefaultRevision = false;
        }

        /// <summary>
        /// Deserializes anew on every read, so changes to the returned object do not reach
        /// dataSerialized.
        /// </summary>
        public RevisionData Data => JsonUtility.FromJson<RevisionData>(dataSerialized);
    }
}
