/*
 * Base for the strategies that sign the user in again when the connection returns. Authentication
 * calls DoJob on each switch to Inited, and each subclass supplies the server call in
 * DoJobInternal. DoJob adds the shared handling: a server logout if the profile was cleared
 * meanwhile, and reporting of failures other than disconnects.
 */
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;


namespace IxvoNo.Profile
{
    public abstract class Reloginer
    {
        protected readonly Authentication authentication;

        protected abstract IPromise<LoginResult> DoJobInternal();


        protected Reloginer(Authentication authentication)
        {
            this.authentication = authentication;
        }

        public IPromise DoJob()
        {
            // Read before the call, so the log names the user who was logged in when the relogin
            // started.
            var userEMail = authentication.profile.CurrentUserInfo.Value.eMail;
            var promise = DoJobInternal();
            promise.Done(loginResult =>
            {
                LogHelper.Collector.LogInfo(this, "auto-logged in as " + userEMail);
                if (!authentication.profile.UserExists.Value)
                {
                    // we received 'cancel login' call. Log out
                    LogHelper.Collector.LogInfo(this, "started logout due to cancel login care command received");
                    authentication.serverConnector.API.Logout();
                }
            });
            promise.Fail(ex =>
            {
                // A disconnect keeps the reloginer, so the next Inited state tries again. Any
                // other error drops it through HandleReloginFail.
                if (!(ex is DisconnectException))
                {
                    LogHelper.Collector.LogError(this, "can't authorize user " + userEMail + " on server: " + ex.Message);
                    authentication.HandleReloginFail(ex);
                }
            });
            return promise;
        }
    }
}
