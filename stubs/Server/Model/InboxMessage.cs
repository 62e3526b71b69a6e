// Stands in for the IxvoNo server: part of the replacement server's stored data.
using System;

namespace IxvoNo.Server.Model
{
    /// <summary>
    /// A message in one recipient's inbox (SEND_MESSAGE stores one per recipient under the same id).
    /// </summary>
    public class InboxMessage
    {
        public Guid Id;
        public Guid RecipientId;
        public Guid SenderId;
        public string Text;
        /// <summary>Unix seconds.</summary>
        public uint Time;
    }
}
