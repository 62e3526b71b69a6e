/*
 * Signs in again after an offline login by sending the saved eMail and password to the server. It
 * then replaces itself with a ReloginerOnline holding the returned token, so later relogins send
 * the token instead of the password.
 */
using IxvoNo.Common.Promises;



namespace IxvoNo.Profile
{

    public class ReloginerOffline : Reloginer
    {
        readonly string eMail;
        readonly string password;
    
    
        public ReloginerOffline(Authentication authentication, string eMail, string password) : base(authentication)
        {
            this.eMail = eMail;
            this.password = password;
        }

        protected override IPromise<DTS.LoginResult> DoJobInternal()
        {
            return authentication.serverConnector.API.Login(eMail, password)
            .Done(result => authentication.ReplaceReloginer(new ReloginerOnline(authentication, eMail, result.token)));
        }
    }
}
