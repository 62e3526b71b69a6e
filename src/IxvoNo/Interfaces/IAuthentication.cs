/*
 * Login and logout operations that return promises. The interface also has a login-in-progress
 * state, the saved password and last user, a login lock, and an event for a refused automatic
 * login.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    public interface IAuthentication
    {
        IStatefulEvent<bool> LoginInProgress { get; }

        /// <summary>
        /// the automatic login after a reconnect was refused
        /// </summary>
        event Action<Exception> OnAutoLoginFailed;

        /// <summary>
        /// logins wait while locked
        /// </summary>
        void SetLoginLock(bool locked);

        /// <summary>
        /// Marked obsolete, so calls to it produce a compiler warning.
        /// </summary>
        [Obsolete("read the last user from the profile after login")]
        IPromise<UserInfo> GetLastLoggedUserInfo();

        string GetSavedPassword();
        void ClearLastLoggedUser();
        IPromise Login(string userEMail, string password, bool rememberPassword);
        /// <summary>
        /// Takes a second email, spyEMail, beside the credentials.
        /// </summary>
        IPromise SpyLogin(string userEMail, string password, string spyEMail);
        IPromise CancelLogin();
        /// <summary>
        /// When forgetUser is true, the last user is dropped as well; when false, only the session
        /// ends.
        /// </summary>
        IPromise Logout(bool forgetUser);
    }
}
