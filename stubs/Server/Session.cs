// Stands in for the IxvoNo server: what it remembers about one client connection.
using System;

namespace IxvoNo.Server
{
    public class Session
    {
        /// <summary>INIT_2 has been accepted on this connection.</summary>
        public bool Inited;
        public byte DatabaseId;
        public string ClientId;
        public string ClientSessionId;

        /// <summary>The user the session acts as (the spied user during a spy login); null when logged out.</summary>
        public Guid? UserId;
        /// <summary>The manager behind a spy login, else null.</summary>
        public Guid? SpyAdminId;
        /// <summary>The token the session logged in with (owned by the spying manager for a spy login).</summary>
        public string Token;

        public bool LoggedIn => UserId.HasValue;

        public void Logout()
        {
            UserId = null;
            SpyAdminId = null;
            Token = null;
        }
    }
}
