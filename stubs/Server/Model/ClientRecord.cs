// Stands in for the IxvoNo server: part of the replacement server's stored data.
using System;

namespace IxvoNo.Server.Model
{
    /// <summary>
    /// A client ("brand"). Its documents are those whose ClientId names it.
    /// </summary>
    public class ClientRecord
    {
        public Guid Id;
        public string Name;
        public string ContactName;
        public string ContactInfo;
        public Guid LogoId;
    }
}
