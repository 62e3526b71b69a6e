/*
 * Signs in again by sending the eMail and the token from the last successful login to the server's
 * Relogin call.
 */
using IxvoNo.Common.Promises;



namespace IxvoNo.Profile
{
    public class ReloginerOnline : Reloginer
    {
    
        readonly string eMail;
        readonly string token;


        public ReloginerOnline(Authentication authentication, string eMail, string token) : base(authentication)
        {
            this.eMail = eMail;
            this.token = token;
        }

        protected override IPromise<DTS.LoginResult> DoJobInternal()
        {
            return authentication.serverConnector.API.Relogin(eMail, token);
        }
    }
}
