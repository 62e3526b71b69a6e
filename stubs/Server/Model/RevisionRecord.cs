// Stands in for the IxvoNo server: part of the replacement server's stored data.
using System;

namespace IxvoNo.Server.Model
{
    public class RevisionRecord
    {
        public Guid Id;
        public Guid AuthorId;
        public string Name;
        public string Description;
        /// <summary>Opaque to the server.</summary>
        public string DataSerialized;
        /// <summary>Unix seconds.</summary>
        public uint SavedAt;
    }
}
