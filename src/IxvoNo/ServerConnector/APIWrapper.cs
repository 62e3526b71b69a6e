/*
 * Exposes the server API as one method per remote call: each method builds a request message from
 * its arguments, passes it to the shared ServerConnector through Send, and returns that message's
 * own promise. The caller therefore waits on the same object that was queued. Nothing is computed
 * locally. Methods taking useAdminPrivileges choose between two message types on that flag alone.
 * The login, relogin and logout calls also attach a connector handler to the returned promise.
 * That way the connector reacts to a successful reply without the caller doing anything extra.
 */
using System;

using IxvoNo.Interfaces;
using IxvoNo.API.Messages;
using IxvoNo.API.Types;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using static IxvoNo.DTS.Inbox;

namespace IxvoNo.ServerConnector
{
    public class APIWrapper : IServerAPI
    {
        /// <summary>
        /// Set only in the constructor and never reassigned, so every request from this wrapper
        /// goes through the same connector queue.
        /// </summary>
        private ServerConnector server;

        public APIWrapper(ServerConnector server)
        {
            this.server = server;
        }

        // IMAGE API ============================================================================================================

        public IPromise<Image> GetImage(Guid imageId)
        {
            // The message object carries both the request data and the promise its reply will
            // settle, and returning message.Promise hands the caller that same promise.
            var message = new GET_IMAGE_BYTES(imageId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise PostImage(Image image)
        {
            // The non-generic promise reports only completion or failure of the upload; no data
            // comes back.
            var message = new POST_IMAGE_BYTES(image);
            server.Send(message);
            return message.Promise;
        }

        public IPromise<FileWrapper> GetFile(string filePathAndName)
        {
            // Path and file name travel together as one string and are passed on unchanged.
            var message = new GET_FILE(filePathAndName);
            server.Send(message);
            return message.Promise;
        }

        // MAILER API ===========================================================================================================

        public IPromise SendScreenshot(ScreenshotMail screenshotMail)
        {
            // The mail object is wrapped as given, and the returned promise carries no payload.
            var message = new SEND_SCREENSHOT(screenshotMail);
            server.Send(message);
            return message.Promise;
        }

        public IPromise SendSummaryReport(SummaryReportMail summaryReportMail)
        {
            // The summary report is sent with the _2 message variant, like the summary report
            // config calls further down.
            var message = new SEND_SUMMARY_REPORT_2(summaryReportMail);
            server.Send(message);
            return message.Promise;
        }

        public IPromise SendSystemLog(SystemLogMail systemLogMail)
        {
            // Same shape as the other mailer calls: wrap, send, return a payload-free promise.
            var message = new SEND_SYSTEM_LOG(systemLogMail);
            server.Send(message);
            return message.Promise;
        }

        // USER API =============================================================================================================

        public IPromise<UsersList> GetUsers()
        {
            // Only an admin message exists for listing users; there is no non-admin branch here.
            var message = new ADMIN_GET_USERS();
            server.Send(message);
            return message.Promise;
        }

        public IPromise AddUser(UserCreationKit userCreationKit, bool useAdminPrivileges)
        {
            // The flag alone picks the message: true sends the admin add and false sends
            // self-registration. Both get the same creation kit, and each branch declares its own
            // message because the two types differ.
            if (useAdminPrivileges)
            {
                var message = new ADMIN_ADD_USER(userCreationKit);
                server.Send(message);
                return message.Promise;
            }
            else
            {
                var message = new REGISTER_NEW_USER(userCreationKit);
                server.Send(message);
                return message.Promise;
            }
        }

        public IPromise<UserInfo> GetUser(Guid userId, bool useAdminPrivileges)
        {
            // With admin privileges the user comes from the admin request, otherwise from the
            // ordinary user-info request. Both resolve to UserInfo.
            if (useAdminPrivileges)
            {
                var message = new ADMIN_GET_USER(userId);
                server.Send(message);
                return message.Promise;
            }
            else
            {
                var message = new GET_USER_INFO(userId);
                server.Send(message);
                return message.Promise;
            }
        }

        public IPromise ResetPassword(ResetPasswordMail mail)
        {
            // The whole reset mail object is handed to the message; no user id is passed
            // separately.
            var message = new RESET_PASSWORD(mail);
            server.Send(message);
            return message.Promise;
        }

        public IPromise EditUser(UserEditingKit user, bool useAdminPrivileges)
        {
            // The flag chooses the admin edit message or the ordinary save message, and both
            // receive the same editing kit.
            if (useAdminPrivileges)
            {
                var message = new ADMIN_EDIT_USER(user);
                server.Send(message);
                return message.Promise;
            }
            else
            {
                var message = new SAVE_USER(user);
                server.Send(message);
                return message.Promise;
            }
        }

        public IPromise SetUserAccessLevel(Guid userId, AccessLevel accessLevel)
        {
            // Access level is changed only through an admin message; there is no privilege flag
            // here.
            var message = new ADMIN_SET_USER_ACCESS_LEVEL(userId, accessLevel);
            server.Send(message);
            return message.Promise;
        }

        public IPromise SetUserLock(Guid userId, bool isLocked)
        {
            // One message covers both directions: isLocked true locks the user and false unlocks.
            var message = new ADMIN_LOCK_USER(userId, isLocked);
            server.Send(message);
            return message.Promise;
        }

        public IPromise SetUserAvatar(Guid userId, Guid avatarId)
        {
            // The avatar is referenced only by its Guid.
            var message = new ADMIN_SET_USER_LOGO(userId, avatarId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise SetUserPassword(Guid userId, string password)
        {
            // The new password is placed into the message as the given string.
            var message = new ADMIN_SET_USER_PASSWORD(userId, password);
            server.Send(message);
            return message.Promise;
        }

        public IPromise SetUserLanguage(Guid userId, Language language)
        {
            // Unlike the other per-user setters, this sends a non-admin message even though it
            // names a user id.
            var message = new SAVE_USER_LANGUAGE(userId, language);
            server.Send(message);
            return message.Promise;
        }

        public IPromise DeleteUser(Guid userId)
        {
            // Deletion goes through the admin message only.
            var message = new ADMIN_DELETE_USER(userId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise<KeyValuePairs> GetUserMetaDataAll(Guid userId)
        {
            // Fetches every key-value pair stored for the user in one request.
            var message = new GET_USER_META_DATA_ALL(userId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise<string> GetUserMetaData(Guid userId, string key)
        {
            // Resolves to the single value stored under the key.
            var message = new GET_USER_META_DATA(userId, key);
            server.Send(message);
            return message.Promise;
        }

        public IPromise SetUserMetaData(Guid userId, string key, string value)
        {
            // Set and Delete address one entry by user id and key, and their promises carry no
            // payload.
            var message = new SET_USER_META_DATA(userId, key, value);
            server.Send(message);
            return message.Promise;
        }

        public IPromise DeleteUserMetaData(Guid userId, string key)
        {
            var message = new DELETE_USER_META_DATA(userId, key);
            server.Send(message);
            return message.Promise;
        }

        // AUTHENTICATION API ===================================================================================================

        public IPromise<LoginResult> Login(string eMail, string password)
        {
            var message = new LOGIN(eMail, password);
            server.Send(message);
            // Done registers server.HandleSuccessLogin on the same promise that is returned, so
            // the connector also processes the LoginResult when the login succeeds. Handlers the
            // caller attaches later run on the same promise.
            message.Promise.Done(server.HandleSuccessLogin);
            return message.Promise;
        }

        public IPromise<LoginResult> AdminSpyLogin(string eMail, string password, string spyEMail)
        {
            var message = new ADMIN_SPY_LOGIN(eMail, password, spyEMail);
            server.Send(message);
            // Takes a third address besides the caller's credentials, and feeds the result to the
            // same connector login handler.
            message.Promise.Done(server.HandleSuccessLogin);
            return message.Promise;
        }

        public IPromise<LoginResult> Relogin(string eMail, string token)
        {
            // A token replaces the password, but success is routed to the same handler as a full
            // login.
            var message = new RELOGIN(eMail, token);
            server.Send(message);
            message.Promise.Done(server.HandleSuccessLogin);
            return message.Promise;
        }

        public IPromise<LoginResult> AdminSpyRelogin(string eMail, string token, string spyEMail)
        {
            // Combines the token-based relogin with the extra address of the spy login.
            var message = new ADMIN_SPY_RELOGIN(eMail, token, spyEMail);
            server.Send(message);
            message.Promise.Done(server.HandleSuccessLogin);
            return message.Promise;
        }

        public IPromise Logout()
        {
            var message = new LOGOUT();
            server.Send(message);
            // HandleSuccessLogout is attached the same way, so the connector updates its own state
            // when the logout succeeds.
            message.Promise.Done(server.HandleSuccessLogout);
            return message.Promise;
        }
        
        // SUMMARY REPORT API =================================================================================================== 
        
        public IPromise<SummaryReportConfig> GetSummaryReportConfig()
        {
            // Reads the config with the _2 message variant that SetSummaryReportConfig also uses.
            var message = new GET_PRODUCTS_REPORT_INFO_2();
            server.Send(message);
            return message.Promise;
        }

        public IPromise SetSummaryReportConfig(SummaryReportConfig summaryReportConfig)
        {
            // Sends the whole config object, so the caller supplies every field.
            var message = new SET_PRODUCTS_REPORT_INFO_2(summaryReportConfig);
            server.Send(message);
            return message.Promise;
        }

        // SETTINGS API =========================================================================================================

        public IPromise<KeyValuePairs> GetAllPrivateSettings()
        {
            // The private settings calls carry no user or team id; the messages hold only a key
            // and, for set, a value.
            var message = new GET_ALL_SETTINGS();
            server.Send(message);
            return message.Promise;
        }

        public IPromise SetPrivateSetting(string key, string value)
        {
            // Writes a single key; the other stored keys are not sent.
            var message = new SET_SETTING(key, value);
            server.Send(message);
            return message.Promise;
        }

        public IPromise DeletePrivateSetting(string key)
        {
            var message = new DELETE_SETTING(key);
            server.Send(message);
            return message.Promise;
        }

        public IPromise<KeyValuePairs> GetAllSharedSettings()
        {
            // The shared settings calls have the same shape as the private ones but use their own
            // message types.
            var message = new GET_ALL_SHARED_SETTINGS();
            server.Send(message);
            return message.Promise;
        }

        public IPromise SetSharedSetting(string key, string value)
        {
            var message = new SET_SHARED_SETTING(key, value);
            server.Send(message);
            return message.Promise;
        }

        public IPromise DeleteSharedSetting(string key)
        {
            var message = new DELETE_SHARED_SETTING(key);
            server.Send(message);
            return message.Promise;
        }      

        // CATEGORIES API =======================================================================================================

        public IPromise<CategoriesList> GetCategoriesGlobal()
        {
            // Categories come in two scopes: global, and per team by team id.
            var message = new GET_CATEGORIES_GLOBAL();
            server.Send(message);
            return message.Promise;
        }

        public IPromise<CategoriesList> GetCategoriesTeam(Guid teamId)
        {
            var message = new GET_CATEGORIES_TEAM(teamId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise AddCategoryGlobal(CategoriesList.CategoryInfo category)
        {
            // Adding a global category needs only the category info.
            var message = new ADD_CATEGORY_GLOBAL(category);
            server.Send(message);
            return message.Promise;
        }

        public IPromise AddCategoryTeam(Guid teamId, CategoriesList.CategoryInfo category)
        {
            // Adding a team category also needs the team id.
            var message = new ADD_CATEGORY_TEAM(teamId, category);
            server.Send(message);
            return message.Promise;
        }

        public IPromise EditCategory(CategoriesList.CategoryInfo category)
        {
            // Edit and delete take no scope argument; the category info or id is all that is sent.
            var message = new EDIT_CATEGORY(category);
            server.Send(message);
            return message.Promise;
        }

        public IPromise DeleteCategory(Guid categoryId)
        {
            var message = new DELETE_CATEGORY(categoryId);
            server.Send(message);
            return message.Promise;
        }

        // TRANSLATIONS API =====================================================================================================

        public IPromise<string[]> GetLanguagePacks()
        {
            // Returns pack ids as strings, the same string type that the translation calls below
            // take as languagePackId.
            var message = new GET_LANGUAGE_PACKS();
            server.Send(message);
            return message.Promise;
        }

        public IPromise<KeyValuePairs> GetTranslations(string languagePackId)
        {
            // All key-value pairs of one pack arrive in a single request.
            var message = new GET_TRANSLATIONS(languagePackId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise SetTranslation(string languagePackId, string key, string value)
        {
            // Set and delete change one key within a pack.
            var message = new SET_TRANSLATION(languagePackId, key, value);
            server.Send(message);
            return message.Promise;
        }

        public IPromise DeleteTranslation(string languagePackId, string key)
        {
            var message = new DELETE_TRANSLATION(languagePackId, key);
            server.Send(message);
            return message.Promise;
        }

        // INBOX API ============================================================================================================

        public IPromise<Guid[]> GetMessagesList()
        {
            // Returns ids only, and each message body is fetched separately through GetMessage.
            var message = new GET_MESSAGES_LIST();
            server.Send(message);
            return message.Promise;
        }

        public IPromise<Message> GetMessage(Guid messageId)
        {
            var message = new GET_MESSAGE(messageId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise SendMessage(Guid messageId, Guid[] recipients, string text)
        {
            // The caller chooses the message id rather than receiving one in the reply, and the
            // recipients array is passed as given.
            var message = new SEND_MESSAGE(messageId, recipients, text);
            server.Send(message);
            return message.Promise;
        }

        public IPromise DeleteMessage(Guid messageId)
        {
            // Deletes by the same id used to fetch or send the message.
            var message = new DELETE_MESSAGE(messageId);
            server.Send(message);
            return message.Promise;
        }

        // PRODUCTS API =========================================================================================================

        public IPromise<ProductsList> GetProducts()
        {
            // The product calls pass whole ProductInfo objects for add and edit, and an id for
            // delete.
            var message = new GET_PRODUCTS();
            server.Send(message);
            return message.Promise;
        }

        public IPromise AddProduct(ProductsList.ProductInfo product)
        {
            var message = new ADD_PRODUCT(product);
            server.Send(message);
            return message.Promise;
        }

        public IPromise EditProduct(ProductsList.ProductInfo product)
        {
            var message = new EDIT_PRODUCT(product);
            server.Send(message);
            return message.Promise;
        }

        public IPromise DeleteProduct(Guid productId)
        {
            var message = new DELETE_PRODUCT(productId);
            server.Send(message);
            return message.Promise;
        }

        // TEAMS API ============================================================================================================

        public IPromise<TeamsList> GetTeams()
        {
            // Lists teams in one request, while GetTeam fetches a single team by id.
            var message = new GET_ALL_TEAMS();
            server.Send(message);
            return message.Promise;
        }

        public IPromise<TeamInfo> GetTeam(Guid teamId)
        {
            var message = new GET_TEAM_BY_ID(teamId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise AddTeam(TeamCreationKit teamCreationKit)
        {
            // Creating and editing a team use separate kit types, and editing goes through the
            // SAVE_TEAM message.
            var message = new ADD_TEAM(teamCreationKit);
            server.Send(message);
            return message.Promise;
        }

        public IPromise EditTeam(TeamEditingKit teamEditingKit)
        {
            var message = new SAVE_TEAM(teamEditingKit);
            server.Send(message);
            return message.Promise;
        }

        public IPromise DeleteTeam(Guid teamId)
        {
            var message = new DELETE_TEAM(teamId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise AddUserToTeam(Guid teamId, Guid userId)
        {
            // The message takes userId first and teamId second, the reverse of this method's
            // parameter order.
            var message = new ADMIN_SET_USER_TEAM(userId, teamId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise RemoveUserFromTeam(Guid teamId, Guid userId)
        {
            // Same reversed argument order as AddUserToTeam.
            var message = new ADMIN_REMOVE_USER_FROM_TEAM(userId, teamId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise AddClientToTeam(Guid teamId, Guid clientId, bool useAdminPrivileges)
        {
            // The flag chooses the admin message or the ordinary add message, and both take
            // clientId before teamId.
            if (useAdminPrivileges)
            {
                var message = new ADMIN_SET_CLIENT_TEAM(clientId, teamId);
                server.Send(message);
                return message.Promise;
            }
            else
            {
                var message = new ADD_CLIENT_TO_TEAM(clientId, teamId);
                server.Send(message);
                return message.Promise;
            }
        }

        public IPromise<KeyValuePairs> GetTeamMetaDataAll(Guid teamId)
        {
            // The team metadata calls mirror the user metadata calls, keyed by team id instead of
            // user id.
            var message = new GET_TEAM_META_DATA_ALL(teamId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise<string> GetTeamMetaData(Guid teamId, string key)
        {
            var message = new GET_TEAM_META_DATA(teamId, key);
            server.Send(message);
            return message.Promise;
        }

        public IPromise SetTeamMetaData(Guid teamId, string key, string value)
        {
            var message = new SET_TEAM_META_DATA(teamId, key, value);
            server.Send(message);
            return message.Promise;
        }

        public IPromise DeleteTeamMetaData(Guid teamId, string key)
        {
            var message = new DELETE_TEAM_META_DATA(teamId, key);
            server.Send(message);
            return message.Promise;
        }

        // BRAND API ============================================================================================================

        public IPromise<ClientInfo> GetClient(Guid clientId)
        {
            // A client is fetched by id, while creating one takes a full creation kit.
            var message = new GET_CLIENT(clientId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise AddClient(ClientCreationKit clientCreationKit)
        {
            var message = new REGISTER_NEW_CLIENT(clientCreationKit);
            server.Send(message);
            return message.Promise;
        }

        // DOCUMENT API =========================================================================================================

        public IPromise<DocumentInfo> GetDocument(Guid documentId)
        {
            // Reads document info with the _2 message variant.
            var message = new GET_DOCUMENT_2(documentId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise AddDocument(Guid clientId, Guid documentId)
        {
            // The caller supplies the new document's id together with the owning client id.
            var message = new CREATE_NEW_DOCUMENT(clientId, documentId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise DeleteDocument(Guid documentId)
        {
            var message = new DELETE_DOCUMENT(documentId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise<DocumentRevisionInfo> GetDocumentRevision(Guid revisionId)
        {
            // Revisions are fetched by their own revision id, not the document id.
            var message = new GET_DOCUMENT_REVISION(revisionId);
            server.Send(message);
            return message.Promise;
        }

        public IPromise SaveDocumentRevision(Guid documentId, DocumentRevisionInfo revisionInfo)
        {
            // Saving a revision posts it together with its document id, and the promise reports
            // only completion.
            var message = new POST_DOCUMENT_BYTES(documentId, revisionInfo);
            server.Send(message);
            return message.Promise;
        }
    }
}
