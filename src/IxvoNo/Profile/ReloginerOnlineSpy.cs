/*
 * Relogin strategy for a spy session: it resends the eMail, the token from SpyLogin and the spy
 * eMail through AdminSpyRelogin, and it never replaces itself.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;



namespace IxvoNo.Profile
{
    public class ReloginerOnlineSpy : Reloginer
    {
        readonly string eMail;
        readonly string token;
        readonly string spyEMail;


        public ReloginerOnlineSpy(Authentication authentication, string eMail, string token, string spyEMail)
            : base(authentication)
        {
            this.eMail = eMail;
            this.token = token;
            this.spyEMail = spyEMail;
        }


        protected override IPromise<LoginResult> DoJobInternal()
        {
            return authentication.serverConnector.API.AdminSpyRelogin(eMail, token, spyEMail);
        }
    }
}
