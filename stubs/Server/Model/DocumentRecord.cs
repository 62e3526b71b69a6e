// Stands in for the IxvoNo server: part of the replacement server's stored data.
using System;
using System.Collections.Generic;

namespace IxvoNo.Server.Model
{
    public class DocumentRecord
    {
        public Guid Id;
        /// <summary>Empty while a revision arrived before CREATE_NEW_DOCUMENT.</summary>
        public Guid ClientId;
        /// <summary>Unix seconds.</summary>
        public uint Created;
        /// <summary>Unix seconds of the last saved revision (or of creation).</summary>
        public uint LastSaved;
        /// <summary>Name of the last revision.</summary>
        public string Name;
        public Guid? ShareKey;
        /// <summary>Oldest first.</summary>
        public List<RevisionRecord> Revisions = new List<RevisionRecord>();
    }
}
