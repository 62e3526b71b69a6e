/*
 * Tests the signed-in user held by Root.Profile against a server that the DataWorld runs. The
 * tests cover login, logout, spy login, relogin after a server restart, offline login from the
 * cached last user, the current user and team, the team logo, the user's documents and the summary
 * report settings. Each test builds and disposes its own DataWorld, while Root and its services
 * are reached through static properties. Promises are settled with world.Wait, or with
 * world.WaitFail where they must fail. Tests that call Login directly lift the login lock first,
 * because a fresh world holds it, as LoginWaitsWhileLocked shows.
 */
using System;
using System.IO;
using System.Linq;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces;
using UnityEngine;
using Xunit;
using Image = IxvoNo.DTS.Image;
using RootOf = IxvoNo.Root.Root;

namespace IxvoNo.Tests
{
    /// <summary>
    /// the signed-in user through Root.Profile against the server stand-in in-process: one test per job, then its rules
    /// </summary>
    [Collection(PlayerLoopCollection.Name)]
    public class ProfileTests
    {
        /// <summary>
        /// Each of these reads Root at every access, so it follows whatever Root holds while a test
        /// runs.
        /// </summary>
        private static IProfile Profile => RootOf.Profile;
        private static IAuthentication Authentication => RootOf.Profile.Authentication;
        private static IData Data => RootOf.Data;

        #region authentication (J47-J53)

        [Fact]
        public void LoginSetsTheUserAndTeamAndRemembersThePasswordWhenAsked()
        {
            using (var world = new DataWorld())
            {
                Authentication.SetLoginLock(false);
                Assert.False(Profile.UserExists.Value);
                // The third argument asks for the password to be remembered, which is checked
                // further down through GetSavedPassword.
                world.Wait(Authentication.Login(DataWorld.AdminEMail, DataWorld.AdminPassword, true));

                Assert.True(Profile.UserExists.Value);
                Assert.True(Profile.TryGetCurrents(out UserInfo user, out TeamInfo team));
                Assert.Equal(DataWorld.AdminEMail, user.eMail);
                Assert.Equal("IxvoNo", team.name);
                Assert.Equal(ConnectionState.Connected, RootOf.ServerConnector.State.Value);
                Assert.Equal(DataWorld.AdminPassword, Authentication.GetSavedPassword());
                // The last logged user can be read as soon as the login completes.
                Assert.Equal(DataWorld.AdminEMail, world.Wait(Authentication.GetLastLoggedUserInfo()).eMail);
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedAndNothingIsRemembered()
        {
            using (var world = new DataWorld())
            {
                Authentication.SetLoginLock(false);
                // A refused login leaves no user, clears the in-progress flag and saves no
                // password, so GetSavedPassword gives null rather than an empty string.
                world.WaitFail(Authentication.Login(DataWorld.AdminEMail, "wrong", true));
                Assert.False(Profile.UserExists.Value);
                Assert.False(Authentication.LoginInProgress.Value);
                Assert.Null(Authentication.GetSavedPassword());
            }
        }

        [Fact]
        public void LoginWaitsWhileLocked()
        {
            using (var world = new DataWorld())
            {
                IPromise login = Authentication.Login(DataWorld.AdminEMail, DataWorld.AdminPassword, false);
                Assert.True(Authentication.LoginInProgress.Value);
                // Twenty frames pass while the lock is held; the login stays pending and no user
                // appears.
                PlayerLoop.RunFrames(20);
                Assert.False(Profile.UserExists.Value);

                // Lifting the lock lets the pending login go through without calling Login again.
                Authentication.SetLoginLock(false);
                world.Wait(login);
                Assert.True(Profile.UserExists.Value);
                Assert.False(Authentication.LoginInProgress.Value);
            }
        }

        [Fact]
        public void CancelledLoginEndsSignedOut()
        {
            using (var world = new DataWorld())
            {
                IPromise login = Authentication.Login(DataWorld.AdminEMail, DataWorld.AdminPassword, false);
                // CancelLogin is called while the login is still held by the lock, so the login
                // promise fails as cancelled while the cancel promise itself completes.
                IPromise cancel = Authentication.CancelLogin();
                Assert.IsType<OperationCanceledException>(world.WaitFail(login));
                world.Wait(cancel);
                Assert.False(Profile.UserExists.Value);
            }
        }

        [Fact]
        public void SpyLoginSignsInAsTheOtherUser()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var kit = new UserCreationKit { id = Guid.NewGuid(), teamId = DataWorld.AdminTeamId, displayName = "Spied", eMail = "spied@example.com", password = "pw", language = Language.English };
                world.Wait(Data.Users.Add(kit, true));
                // Logging out with true forgets the admin entirely before the spy login, so the
                // session that follows comes only from SpyLogin.
                world.Wait(Authentication.Logout(true));
                Assert.False(Profile.UserExists.Value);

                // The admin's credentials sign in, and the third argument chooses whose session is
                // opened.
                world.Wait(Authentication.SpyLogin(DataWorld.AdminEMail, DataWorld.AdminPassword, "spied@example.com"));

                Assert.Equal("spied@example.com", Profile.CurrentUserInfo.Value.eMail);
                Assert.Equal(ConnectionState.Connected, RootOf.ServerConnector.State.Value);
            }
        }

        [Fact]
        public void LogoutForgetsThePasswordOrTheWholeUser()
        {
            using (var world = new DataWorld())
            {
                Authentication.SetLoginLock(false);
                world.Wait(Authentication.Login(DataWorld.AdminEMail, DataWorld.AdminPassword, true));
                // Logout(false) drops the session and returns the connector to Inited but keeps
                // the last user, with the saved password emptied to an empty string; compare null
                // when nothing was ever saved.
                world.Wait(Authentication.Logout(false));
                Assert.False(Profile.UserExists.Value);
                Assert.Equal(ConnectionState.Inited, RootOf.ServerConnector.State.Value);
                Assert.Equal("", Authentication.GetSavedPassword());
                Assert.Equal(DataWorld.AdminEMail, world.Wait(Authentication.GetLastLoggedUserInfo()).eMail);

                world.Wait(Authentication.Login(DataWorld.AdminEMail, DataWorld.AdminPassword, true));
                world.Wait(Authentication.Logout(true));
                // Logout(true) removes the last user as well, so asking for it now fails with
                // NotFoundException.
                Assert.IsType<NotFoundException>(world.WaitFail(Authentication.GetLastLoggedUserInfo()));

                world.Wait(Authentication.Login(DataWorld.AdminEMail, DataWorld.AdminPassword, true));
                // ClearLastLoggedUser works without a logout and leaves no saved password, so the
                // getter returns null.
                Authentication.ClearLastLoggedUser();
                Assert.Null(Authentication.GetSavedPassword());
            }
        }

        [Fact]
        public void LastLoggedUserIsKeptOnDiskWithASaltedPasswordHash()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // The cached file is read from the path LastLoggedUserFile builds and must name
                // the admin's id.
                string json = File.ReadAllText(LastLoggedUserFile());
                Assert.Contains(DataWorld.AdminId.ToString(), json);
                Assert.DoesNotContain("-445224564", json);

                // each login salts the hash anew: the same password is kept as another hash
                world.Wait(Authentication.Logout(false));
                world.LoginAsAdmin();
                // The JSON read before the second login is compared with the file as that login
                // rewrote it; the same password must give different passwordHash values.
                Assert.NotEqual(JsonUtility.FromJson<IxvoNo.Profile.LastLoggedUserInfo>(json).passwordHash,
                    JsonUtility.FromJson<IxvoNo.Profile.LastLoggedUserInfo>(File.ReadAllText(LastLoggedUserFile())).passwordHash);
            }
        }

        [Fact]
        public void ReloginAfterTheServerRestarts()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                world.StopServer();
                // RunUntil keeps the loop running until the connector notices that the server has
                // stopped.
                world.RunUntil(() => RootOf.ServerConnector.State.Value == ConnectionState.Disconnected);

                world.StartServer();
                world.RunUntil(() => RootOf.ServerConnector.State.Value == ConnectionState.Connected);

                // The user is still present once the connection is back, with no new Login call.
                Assert.True(Profile.UserExists.Value);
                // the relogged session may do what needs a login
                Assert.Equal("IxvoNo", world.Wait(Data.Teams.Get(DataWorld.AdminTeamId, true)).name);
            }
        }

        [Fact]
        public void SpyReloginAfterTheServerRestartsKeepsTheSpiedUser()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var kit = new UserCreationKit { id = Guid.NewGuid(), teamId = DataWorld.AdminTeamId, displayName = "Watched", eMail = "watched@example.com", password = "pw", language = Language.English };
                world.Wait(Data.Users.Add(kit, true));
                world.Wait(Authentication.Logout(true));
                world.Wait(Authentication.SpyLogin(DataWorld.AdminEMail, DataWorld.AdminPassword, "watched@example.com"));

                world.StopServer();
                world.RunUntil(() => RootOf.ServerConnector.State.Value == ConnectionState.Disconnected);
                world.StartServer();
                world.RunUntil(() => RootOf.ServerConnector.State.Value == ConnectionState.Connected);

                // the relogged session is the spied user's again
                Assert.Equal("watched@example.com", world.Wait(Data.Users.Get(kit.id, false, true)).eMail);
                // Both the server's answer and the local profile must name the spied user, not the
                // admin whose credentials were used.
                Assert.Equal("watched@example.com", Profile.CurrentUserInfo.Value.eMail);
            }
        }

        [Fact]
        public void RefusedReloginIsReported()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                Exception reported = null;
                // The handler keeps the failure so that RunUntil can wait for it.
                Authentication.OnAutoLoginFailed += ex => reported = ex;
                world.StopServer();
                world.RunUntil(() => RootOf.ServerConnector.State.Value == ConnectionState.Disconnected);

                // the server lost its data: the token is unknown
                File.Delete(Path.Combine(world.Folder, "server", "data.json"));
                world.StartServer();
                world.RunUntil(() => reported != null);
                // After a refused relogin the connector falls back to Inited rather than staying
                // Disconnected.
                Assert.Equal(ConnectionState.Inited, RootOf.ServerConnector.State.Value);
            }
        }

        [Fact]
        public void OfflineLoginChecksTheCachedHashThenGoesOnlineWhenTheServerIsBack()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // The first client is closed and the server stopped before a second DataWorld
                // opens the same folder and port, so the next logins cannot reach any server.
                world.CloseClient();
                world.StopServer();

                using (var again = new DataWorld(world.Folder, startServer: false, port: world.Port))
                {
                    Authentication.SetLoginLock(false);
                    // Offline, a wrong password and an unknown e-mail both fail with
                    // NotFoundException, being checked against the cached last user.
                    Assert.IsType<NotFoundException>(again.WaitFail(Authentication.Login(DataWorld.AdminEMail, "wrong", false)));
                    Assert.IsType<NotFoundException>(again.WaitFail(Authentication.Login("someone@example.com", DataWorld.AdminPassword, false)));

                    // The right password matches the cached hash: user and team come back while
                    // the connector stays Disconnected.
                    again.Wait(Authentication.Login(DataWorld.AdminEMail, DataWorld.AdminPassword, false));
                    Assert.True(Profile.UserExists.Value);
                    Assert.Equal("IxvoNo", Profile.CurrentTeamInfo.Value.name);
                    Assert.Equal(ConnectionState.Disconnected, RootOf.ServerConnector.State.Value);

                    again.StartServer();
                    // Once a server answers on the same port, the offline session goes online
                    // without another Login call.
                    again.RunUntil(() => RootOf.ServerConnector.State.Value == ConnectionState.Connected);
                    again.CloseClient();
                }
            }
        }

        [Fact]
        public void OfflineLoginAcceptsAHashWrittenByAnEarlierRun()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                world.CloseClient();
                world.StopServer();
                // as an earlier process of the program left it
                File.WriteAllText(LastLoggedUserFile(),
                    "{\"userId\":{\"value\":\"" + DataWorld.AdminId + "\"},\"teamId\":{\"value\":\"" + DataWorld.AdminTeamId + "\"},\"password\":{\"encoded\":null},\"passwordHash\":\"AAECAwQFBgcICQoLDA0ODw==:H9mc6gfY3sk+lDDUrbjAAEWY54DG5AUzPIkIf802b9o=\"}");

                using (var again = new DataWorld(world.Folder, startServer: false, port: world.Port))
                {
                    Authentication.SetLoginLock(false);
                    again.Wait(Authentication.Login(DataWorld.AdminEMail, DataWorld.AdminPassword, false));
                    Assert.Equal(DataWorld.AdminEMail, Profile.CurrentUserInfo.Value.eMail);
                    again.CloseClient();
                }
            }
        }

        #endregion

        #region profile (J54-J55)

        [Fact]
        public void ProfileFollowsChangesToTheCurrentUserAndTeam()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // A freshly logged-in admin is the only member of the team.
                Assert.True(Profile.CurrentUserIsTheOnlyMemberOfTeam);
                string teamName = null;
                // The handler records the team name each time CurrentTeamInfo changes, so an edit
                // made through Data shows up in the profile.
                Profile.CurrentTeamInfo.OnValueChanged += t => teamName = t.name;

                world.Wait(Data.Teams.Edit(new TeamEditingKit { id = DataWorld.AdminTeamId, logoId = Guid.Empty, name = "Renamed", showDocuments = true }));
                Assert.Equal("Renamed", teamName);
                world.Wait(Data.Users.SetLanguage(DataWorld.AdminId, Language.French));
                Assert.Equal(Language.French, Profile.CurrentUserInfo.Value.language);

                var kit = new UserCreationKit { id = Guid.NewGuid(), teamId = DataWorld.AdminTeamId, displayName = "Mate", eMail = "mate@example.com", password = "pw", language = Language.English };
                world.Wait(Data.Users.Add(kit, true));
                // Adding a second user to the team turns CurrentUserIsTheOnlyMemberOfTeam false.
                Assert.False(Profile.CurrentUserIsTheOnlyMemberOfTeam);

                // SetNull drops the current user and team, after which TryGetCurrents reports
                // false.
                Profile.SetNull();
                Assert.False(Profile.TryGetCurrents(out _, out _));
            }
        }

        [Fact]
        public void TeamLogoIsTheBrandLogoUnlessTheTeamHasOne()
        {
            using (var world = new DataWorld())
            {
                // With no login there is no team, and the logo falls back to the image named brand
                // logo; a team without a logo gets the same.
                Assert.Equal("brand logo", world.Wait(Profile.GetCurrentTeamLogo()).name);
                world.LoginAsAdmin();
                Assert.Equal("brand logo", world.Wait(Profile.GetCurrentTeamLogo()).name);

                var logo = Image.Create(new Texture2D(5, 3));
                world.Wait(Data.Images.Post(logo));
                world.Wait(Data.Teams.Edit(new TeamEditingKit { id = DataWorld.AdminTeamId, logoId = logo.id, name = "IxvoNo", showDocuments = true }));
                // Once the team's logoId points at the posted 5 by 3 image, that image is
                // returned, as its width of 5 shows.
                Assert.Equal(5, world.Wait(Profile.GetCurrentTeamLogo()).width);
            }
        }

        #endregion

        #region user documents (J56-J59)

        [Fact]
        public void NewDocumentsGoToADefaultClientMadeForTheTeam()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                Assert.Empty(world.Wait(Profile.UserDocuments.GetAll()));

                // The first call makes a client named Default and adds its id to the team's
                // clientIds; the second call returns the same id instead of making another.
                Guid clientId = world.Wait(Profile.UserDocuments.GetClientIdForNewDocuments());
                Assert.Equal("Default", world.Wait(Data.Clients.Get(clientId, true)).name);
                Assert.Contains(clientId, Profile.CurrentTeamInfo.Value.clientIds.Select(c => (Guid)c));
                Assert.Equal(clientId, (Guid)world.Wait(Profile.UserDocuments.GetClientIdForNewDocuments()));

                Guid documentId = Guid.NewGuid();
                world.Wait(Data.Documents.Create(clientId, documentId));
                // GetAll(true) then lists exactly the one document made under that client.
                Assert.Equal(new[] { documentId }, world.Wait(Profile.UserDocuments.GetAll(true)).Select(d => (Guid)d.id));
            }
        }

        [Fact]
        public void UserDocumentsNeedALogin()
        {
            using (var world = new DataWorld())
            {
                // Without a login both calls fail; the exception type is not checked.
                world.WaitFail(Profile.UserDocuments.GetAll());
                world.WaitFail(Profile.UserDocuments.GetClientIdForNewDocuments());
            }
        }

        [Fact]
        public void LastOpenedDocumentIsRememberedForItsUser()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                // Nothing has been opened yet, so the lookup fails with NotFoundException.
                Assert.IsType<NotFoundException>(world.WaitFail(Profile.UserDocuments.GetLastOpenedDocument()));
                Guid clientId = world.Wait(Profile.UserDocuments.GetClientIdForNewDocuments());
                Guid documentId = Guid.NewGuid();
                world.Wait(Data.Documents.Create(clientId, documentId));
                Profile.UserDocuments.SetLastOpenedDocument(world.Wait(Data.Documents.Get(documentId)));

                Assert.Equal(documentId, (Guid)world.Wait(Profile.UserDocuments.GetLastOpenedDocument()).id);
                Profile.SetNull();
                // The remembered document belongs to the current user, so after SetNull it is no
                // longer found.
                Assert.IsType<NotFoundException>(world.WaitFail(Profile.UserDocuments.GetLastOpenedDocument()));
            }
        }

        [Fact]
        public void DocumentLockIsAStatefulFlag()
        {
            using (var world = new DataWorld())
            {
                bool seen = false;
                Profile.UserDocuments.DocumentLock.OnValueChanged += locked => seen = locked;
                // Setting the lock updates Value and raises OnValueChanged with the new state.
                Profile.UserDocuments.SetDocumentLock(true);
                Assert.True(Profile.UserDocuments.DocumentLock.Value);
                Assert.True(seen);
            }
        }

        #endregion

        #region summary report settings (J60)

        [Fact]
        public void ActiveSummaryReportSettingsAreTheTeamsElseTheGlobalElseTheDefault()
        {
            using (var world = new DataWorld())
            {
                world.LoginAsAdmin();
                var settings = Profile.SummaryReportSettings;
                // With nothing saved, the active settings are SummaryReportSettings.Default.
                Assert.Equal(SummaryReportSettings.Default.PricesFormat, world.Wait(settings.GetActive()).PricesFormat);

                world.Wait(settings.Save(SummaryReportSettings.Coverage.Company, new SummaryReportSettings { PDFModeEnabled = true, ShowTitlePage = true, PricesFormat = "global" }));
                // A Company save becomes the active settings while the team has none of its own.
                Assert.Equal("global", world.Wait(settings.GetActive()).PricesFormat);
                Assert.Equal("global", world.Wait(settings.Get(SummaryReportSettings.Coverage.Database)).PricesFormat);

                world.Wait(settings.Save(SummaryReportSettings.Coverage.Team, new SummaryReportSettings { PDFModeEnabled = false, ShowImage2D = true, PricesFormat = "team" }));
                var active = world.Wait(settings.GetActive());
                // A Team save then wins over the Company one, which is still stored and is read
                // back as global.
                Assert.Equal("team", active.PricesFormat);
                Assert.True(active.ShowImage2D);
                Assert.Equal("global", world.Wait(settings.Get(SummaryReportSettings.Coverage.Global)).PricesFormat);

                Profile.SetNull();
                // With no current team there is nowhere to save Team settings, so Save fails with
                // NotSupportedException.
                Assert.IsType<NotSupportedException>(world.WaitFail(settings.Save(SummaryReportSettings.Coverage.Team, SummaryReportSettings.Default)));
            }
        }

        #endregion

        /// <summary>
        /// Path of the JSON file where the last logged user is cached, named after its type under
        /// TypedCache in Unity's persistent data path.
        /// </summary>
        private static string LastLoggedUserFile() =>
            Path.Combine(Application.persistentDataPath, "TypedCache", "IxvoNo.Profile.LastLoggedUserInfo.json");
    }
}
