/*
 * A serializable client record: id, name, contact details, a logo id and the client's documents.
 * Each document holds an id, a name, a uint timestamp and a hasMyRevisions flag.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct ClientInfo
    {
        public GuidSerializable id;
        public string name;
        public string contactName;
        public string contactInfo;
        public GuidSerializable logoId;
        public List<Document> documents;

        [Serializable]
        public struct Document
        {
            public GuidSerializable id;
            public string name;
            public uint timestamp;
            public bool hasMyRevisions;

            /// <summary>
            /// Leaves name null.
            /// </summary>
            public Document(GuidSerializable id, uint timestamp) : this(id, timestamp, null) { }

            public Document(GuidSerializable id, uint timestamp, string name)
            {
                this.id = id;
                this.timestamp = timestamp;
                this.name = name;
                // Every constructed document starts with hasMyRevisions false.
                hasMyRevisions = false;
            }
        }

        public ClientInfo(ClientCreationKit kit)
        {
            id = kit.id;
            name = kit.name;
            contactName = kit.contactName;
            contactInfo = kit.contactInfo;
            logoId = kit.logoId;
            // A client built from a kit starts with an empty, non-null document list.
            documents = new List<Document>();
        }
    }
}
