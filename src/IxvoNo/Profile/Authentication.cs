/*
 * Signs a user in with the server, falls back to a cached offline check when the server cannot be
 * reached, and keeps a Reloginer that signs the user in again whenever the connection state
 * becomes Inited. Login and SpyLogin share one chain: wait for the login lock to lift, call the
 * server, then load the user and team into the Profile. The pendingCancelLogin field lets
 * CancelLogin stop that chain at either the wait step or the response step. The last logged user
 * is kept in the typed local cache with a salted hash, so OfflineLogin can check a password
 * without the server. A failed relogin clears the reloginer and raises OnAutoLoginFailed.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Common.Timers;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;


namespace IxvoNo.Profile
{

    public class Authentication : IAuthentication
    {

        /// <summary>
        /// True from the start of Login or SpyLogin until its chain settles, on success or failure,
        /// since both reset it in Always.
        /// </summary>
        public IStatefulEvent<bool> LoginInProgress { get { return loginInProgress; } }


        internal readonly Profile profile;
        internal readonly IServerConnector serverConnector;
    
    
        readonly IData data;
        readonly ILocalCacheTyped localCacheTyped;
        /// <summary>
        /// Non-null while a cancel has been requested. CancelLogin creates it; it is resolved when
        /// a running login honours the cancel, or rejected when a new login starts first.
        /// </summary>
        Deferred pendingCancelLogin;
        /// <summary>
        /// Chosen after each successful login and run on every switch to ConnectionState.Inited. It
        /// is null after Logout or a failed relogin, which stops automatic relogin.
        /// </summary>
        Reloginer reloginer;
        StatefulEventInt<bool> loginInProgress = StatefulEventInt.Create(false);
        /// <summary>
        /// Starts locked, so a Login or SpyLogin waits in WaitLoginUnlock until SetLoginLock(false)
        /// is called or a cancel is requested.
        /// </summary>
        bool isLoginLocked = true;
    
    
        public event Action<Exception> OnAutoLoginFailed = delegate(Exception ex) { };


        public Authentication(Profile profile, IServerConnector serverConnector, IData data, ILocalCache localCache)
        {
            this.profile = profile;
            this.serverConnector = serverConnector;
            this.data = data;
            this.localCacheTyped = localCache.Typed;
        
            // Each change of connection state may start a relogin; see
            // ConnectionState_OnValueChanged.
            this.serverConnector.State.OnValueChanged += ConnectionState_OnValueChanged;
        }


        public void SetLoginLock(bool locked)
        {
            isLoginLocked = locked;
        }

    
        /// <summary>
        /// With no cached record this rejects with NotFoundException rather than resolving to an
        /// empty user.
        /// </summary>
        public IPromise<UserInfo> GetLastLoggedUserInfo()
        {
            var lastLoggedUserInfo = default(LastLoggedUserInfo);
            if (localCacheTyped.TryLoad(out lastLoggedUserInfo))
            {
                return data.Users.Get(lastLoggedUserInfo.userId);
            }
            else
            {
                return Deferred<UserInfo>.Rejected(new NotFoundException());
            }
        }
    
        /// <summary>
        /// Returns null both when no user is cached and when the password was not remembered or was
        /// cleared by Logout(false).
        /// </summary>
        public string GetSavedPassword()
        {
            var lastLoggedUserInfo = default(LastLoggedUserInfo);
            if (localCacheTyped.TryLoad(out lastLoggedUserInfo))
            {
                return lastLoggedUserInfo.password;
            }
            else
            {
                return null;
            }
        }
    
        public void ClearLastLoggedUser()
        {
            localCacheTyped.Delete<LastLoggedUserInfo>();
        }


        public IPromise Login(string userEMail, string password, bool rememberPassword)
        {
            // A cancel still pending from before this call is rejected with
            // OperationCanceledException and dropped, so it cannot abort this new login.
            if (pendingCancelLogin != null)
            {
                pendingCancelLogin.Reject(new OperationCanceledException());
                pendingCancelLogin = null;
            }

            // Filled by the LoginInternal step and read by the later steps; the order of the chain
            // ensures it is set before use.
            var loginResult = default(LoginResult);
            loginInProgress.Set(true);
            return WaitLoginUnlock()
            .Then(() =>
            {
                return LoginInternal(userEMail, password, rememberPassword)
                .Done(_loginResult => loginResult = _loginResult);
            })
            .Then(() =>
            {
                return HandleLoginResponse(userEMail, loginResult.userId, loginResult.teamId);
            })
            .Done(() =>
            {
                // An empty token means LoginInternal fell back to OfflineLogin. The reloginer must
                // then do a full login with the password once the server is reachable, whereas a
                // server token allows the lighter Relogin call.
                if (string.IsNullOrEmpty(loginResult.token))
                {
                    reloginer = new ReloginerOffline(this, userEMail, password);
                }
                else
                {
                    reloginer = new ReloginerOnline(this, userEMail, loginResult.token);
                }
            })
            .Always(() =>
            {
                loginInProgress.Set(false);
            });
        }

        public IPromise SpyLogin(string userEMail, string password, string spyEMail)
        {
            // Clears the cached user first, so a spy session leaves no record for offline login or
            // GetSavedPassword.
            localCacheTyped.Delete<LastLoggedUserInfo>();

            if (pendingCancelLogin != null)
            {
                pendingCancelLogin.Reject(new OperationCanceledException());
                pendingCancelLogin = null;
            }

            var loginResult = default(LoginResult);
            loginInProgress.Set(true);
            return WaitLoginUnlock()
            .Then(() =>
            {
                return serverConnector.API.AdminSpyLogin(userEMail, password, spyEMail)
                .Done(_loginResult => loginResult = _loginResult);
            })
            .Then(() =>
            {
                return HandleLoginResponse(userEMail, loginResult.userId, loginResult.teamId);
            })
            .Done(() =>
            {
                // Always picks the online spy reloginer; this path has no offline fallback.
                reloginer = new ReloginerOnlineSpy(this, userEMail, loginResult.token, spyEMail);
            })
            .Always(() =>
            {
                loginInProgress.Set(false);
            });
        }

        /// <summary>
        /// Repeated calls before the cancel is honoured return the same promise. If no login is
        /// running, the promise stays pending until the next Login or SpyLogin, which rejects it
        /// when it starts.
        /// </summary>
        public IPromise CancelLogin()
        {
            if (pendingCancelLogin == null)
            {
                pendingCancelLogin = Deferred.GetFromPool();
            }
            return pendingCancelLogin;
        }
        
        public IPromise Logout(bool forgetUser)
        {
            // The profile is cleared before the server call, so UserExists is already false even
            // if the server logout fails. A relogin still in flight sees this and logs out on the
            // server.
            profile.SetNull();
            reloginer = null;
            if (forgetUser)
            {
                localCacheTyped.Delete<LastLoggedUserInfo>();
            }
            else
            {
                // Keeps the cached user id and hash, so offline login and GetLastLoggedUserInfo
                // still work, but drops the remembered password.
                localCacheTyped.Update((LastLoggedUserInfo userInfo) =>
                {
                    userInfo.password = null;
                    return userInfo;
                });
            }
            return serverConnector.API.Logout();
        }


        internal void HandleReloginFail(Exception ex)
        {
            reloginer = null;
            OnAutoLoginFailed.Invoke(ex);
        }

        internal void ReplaceReloginer(Reloginer newReloginer)
        {
            reloginer = newReloginer;
        }

        IPromise<LoginResult> LoginInternal(string userEMail, string password, bool rememberPassword)
        {
            // A separate deferred lets the offline fallback resolve or reject the same promise the
            // caller already holds.
            var result = Deferred<LoginResult>.GetFromPool();
            serverConnector.API.Login(userEMail, password)
            .Done(_loginResult =>
            {
                // A fresh 16-byte salt is drawn on every online login, so the stored hash changes
                // each time even for the same password. The hash is stored even when
                // rememberPassword is false.
                var lastLoggedUserInfo = new LastLoggedUserInfo
                {
                    teamId = _loginResult.teamId,
                    userId = _loginResult.userId,
                    password = rememberPassword ? password : null,
                    passwordHash = GetPasswordHash(password, RandomNumberGenerator.GetBytes(16))
                };
                localCacheTyped.Save(lastLoggedUserInfo);
                result.Resolve(_loginResult);
            })
            .Fail(ex1 =>
            {
                // Only a DisconnectException leads to the offline check. Other server errors, such
                // as rejected credentials, are passed on unchanged.
                if (ex1 is DisconnectException)
                {
                    OfflineLogin(userEMail, password)
                    .Done(result.Resolve)
                    .Fail(ex2 =>
                    {
                        result.Reject(ex2);
                    });
                }
                else
                {
                    result.Reject(ex1);
                }
            });
            return result;
        }

        /// <summary>
        /// Accepts the login only if a cached record exists, the password matches its hash, and the
        /// cached user's eMail equals the one given. A missing record rejects with
        /// DisconnectException, so the caller sees the same error as the failed server call. A
        /// mismatch or a failed user lookup gives NotFoundException.
        /// </summary>
        IPromise<LoginResult> OfflineLogin(string eMail, string password)
        {
            var userInfo = default(LastLoggedUserInfo);
            if (!localCacheTyped.TryLoad(out userInfo))
            {
                return Deferred<LoginResult>.Rejected(new DisconnectException());
            }
            else if (!CheckPasswordHash(password, userInfo.passwordHash))
            {
                return Deferred<LoginResult>.Rejected(new NotFoundException());
            }
            else
            {
                var result = Deferred<LoginResult>.GetFromPool();
                data.Users.Get(userInfo.userId)
                .Done(user =>
                {
                    if (user.eMail != eMail)
                    {
                        result.Reject(new NotFoundException());
                    }
                    else
                    {
                        // The null token marks this result as offline; Login relies on it to
                        // choose ReloginerOffline.
                        result.Resolve(new LoginResult
                        {
                            userId = userInfo.userId,
                            teamId = userInfo.teamId,
                            token = null
                        });
                    }
                })
                .Fail(() =>
                {
                    result.Reject(new NotFoundException());
                });

                return result;
            }
        }

        void ConnectionState_OnValueChanged(ConnectionState state)
        {
            // Only the switch to Inited runs a relogin. A null reloginer means no one is logged in
            // or the last relogin failed.
            if (reloginer != null && state == ConnectionState.Inited)
            {
                reloginer.DoJob();
            }
        }

        IPromise HandleLoginResponse(string userEMail, Guid userId, Guid teamId)
        {
            // A cancel that arrived while the server call was running is honoured here. The
            // session just opened is logged out, keeping the cached user; the cancel promise
            // resolves and the login rejects.
            if (pendingCancelLogin != null)
            {
                Logout(false);
                pendingCancelLogin.Resolve();
                pendingCancelLogin = null;

                return Deferred.Rejected(new OperationCanceledException());
            }
            else
            {
                var userInfo = default(UserInfo);
                var teamInfo = default(TeamInfo);
                // User and team are fetched in parallel. Profile.SetUser runs only after both
                // resolve, so the profile is set only once both values are known.
                var p1 = data.Users.Get(userId).Done(_user => userInfo = _user);
                var p2 = data.Teams.Get(teamId).Done(_team => teamInfo = _team);
                return Deferred.All(p1, p2).Done(() =>
                {
                    LogHelper.Collector.LogInfo(this, string.Format("login success for user {0} id {1}, teamID {2}", userEMail, userId, teamId));
                    profile.SetUser(userInfo, teamInfo);
                });
            }
        }

        // the offline login compares a hash kept on disk: salted and slow, so that it can't be brute-forced; "salt:key" in base64
        static string GetPasswordHash(string password, byte[] salt)
        {
            // Uses PBKDF2 with SHA-256, 100000 iterations and a 32-byte key. With a 16-byte salt
            // the stored string is 24 base64 characters, a colon, then 44 more.
            byte[] key = Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(key);
        }

        static bool CheckPasswordHash(string password, string passwordHash)
        {
            // A null hash, or one without a colon, fails the check instead of throwing. A salt
            // part that is not valid base64 still throws FormatException from
            // Convert.FromBase64String.
            int separator = passwordHash == null ? -1 : passwordHash.IndexOf(':');
            if (separator < 0)
                return false;
            // Rehashing with the stored salt rebuilds the whole "salt:key" string, so equal full
            // strings mean equal keys.
            string expected = GetPasswordHash(password, Convert.FromBase64String(passwordHash.Substring(0, separator)));
            // FixedTimeEquals returns false for inputs of different lengths. Otherwise its timing
            // does not depend on where the bytes differ.
            return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(passwordHash));
        }

        IPromise WaitLoginUnlock()
        {
            // Resolves when the lock lifts or a cancel is requested. If both hold, the cancel
            // wins: the cancel promise resolves and the login rejects with
            // OperationCanceledException.
            return Timers.WaitForTrue(() => !isLoginLocked || pendingCancelLogin != null)
            .Then(() =>
            {
                if (pendingCancelLogin != null)
                {
                    pendingCancelLogin.Resolve();
                    pendingCancelLogin = null;
                    return Deferred.Rejected(new OperationCanceledException());
                }
                else
                {
                    return Deferred.Resolved();
                }
            });
        }
    }
}
