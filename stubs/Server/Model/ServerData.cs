// Stands in for the IxvoNo server: part of the replacement server's stored data.
using System.Collections.Generic;

namespace IxvoNo.Server.Model
{
    /// <summary>
    /// Everything the server keeps; saved as JSON to the data file after each change.
    /// </summary>
    public class ServerData
    {
        /// <summary>Per database instance (key: the INIT_2 database id as text).</summary>
        public Dictionary<string, DatabaseData> Databases = new Dictionary<string, DatabaseData>();
        /// <summary>Shared (server-wide) settings.</summary>
        public Dictionary<string, string> SharedSettings = new Dictionary<string, string>();
        /// <summary>Language pack id → translation key → text.</summary>
        public Dictionary<string, Dictionary<string, string>> LanguagePacks = new Dictionary<string, Dictionary<string, string>>();
        public List<UserRecord> Users = new List<UserRecord>();
        public List<TeamRecord> Teams = new List<TeamRecord>();
        public List<ClientRecord> Clients = new List<ClientRecord>();
        public List<DocumentRecord> Documents = new List<DocumentRecord>();
        /// <summary>Image descriptions; the bytes live in blobs/images beside the data file.</summary>
        public List<ImageRecord> Images = new List<ImageRecord>();
        public List<ProductRecord> Products = new List<ProductRecord>();
        /// <summary>Global categories (team categories live in their team).</summary>
        public List<CategoryRecord> Categories = new List<CategoryRecord>();
        public List<InboxMessage> Messages = new List<InboxMessage>();
    }
}
