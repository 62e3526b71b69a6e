/*
 * Wire form of a short document record holding an id, a name, a timestamp and a flag for the
 * user's own revisions; it streams itself both ways and converts into the client-side Document.
 */
using IxvoNo.Common.Stream;
using System;
using IxvoNo.Common.Serialization;

namespace IxvoNo.API.Types
{
    public struct DocumentShort : IStreamable
    {
        public Guid id;
        public string name;
        public uint timestamp;
        public bool hasMyRevisions;
        
        public void ReadFromStream(RawStream stream)
        {
            // The wire order is id, timestamp, name, flag, which differs from the declaration
            // order; WriteToStream follows the same sequence, and both must change together.
            this.id = stream.ReadGuid();
            this.timestamp = stream.ReadUInt32();
            this.name = stream.ReadText();
            this.hasMyRevisions = stream.ReadBoolean();
        }

        public void WriteToStream(RawStream stream)
        {
            stream.WriteGuid(this.id);
            stream.WriteUInt32(this.timestamp);
            stream.WriteText(this.name);
            stream.WriteBoolean(this.hasMyRevisions);
        }

        public DTS.ClientInfo.Document ToDocument()
        {
            // Copies all four fields unchanged.
            return new DTS.ClientInfo.Document()
            {
                id = this.id,
                name = this.name,
                timestamp = this.timestamp,
                hasMyRevisions = this.hasMyRevisions,
            };
        }
    }
}
