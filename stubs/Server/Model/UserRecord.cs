// Stands in for the IxvoNo server: part of the replacement server's stored data.
using System;
using System.Collections.Generic;

namespace IxvoNo.Server.Model
{
    public class UserRecord
    {
        public Guid Id;
        public string DisplayName;
        public string EMail;
        /// <summary>SHA-256 of the UTF-8 password, lower-case hex.</summary>
        public string PasswordHash;
        public byte Language;
        public Guid AvatarId;
        public Guid TeamId;
        public byte AccessLevel;
        public bool IsLocked;
        public bool IsRemoved;
        public bool AcceptAllEMails;
        public bool PasswordNeedsUpdate;
        public Guid LastEditorId;
        /// <summary>Login tokens issued by LOGIN / ADMIN_SPY_LOGIN; valid across connections until LOGOUT or lock.</summary>
        public List<string> Tokens = new List<string>();
        public Dictionary<string, string> MetaData = new Dictionary<string, string>();
    }
}
