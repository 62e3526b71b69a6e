/*
 * Declares the client's calls to the server, grouped by area: images and files, mail, users,
 * login, summary report, settings, categories, translations, inbox, products, teams, clients and
 * documents. A few user and team calls take a useAdminPrivileges flag, and the spy logins take a
 * further spyEMail.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// one method per server operation; each answers with the promise of the operation's result
    /// </summary>
    public interface IServerAPI
    {
        // IMAGE API
        IPromise<Image> GetImage(Guid imageId);
        IPromise PostImage(Image image);
        /// <summary>
        /// A file is named by one string that joins its path and name, not by a Guid as images are.
        /// </summary>
        IPromise<FileWrapper> GetFile(string filePathAndName);

        // MAILER API
        IPromise SendScreenshot(ScreenshotMail screenshotMail);
        IPromise SendSummaryReport(SummaryReportMail summaryReportMail);
        IPromise SendSystemLog(SystemLogMail systemLogMail);

        // USER API
        IPromise<UsersList> GetUsers();
        /// <summary>
        /// Only adding, reading and editing users take useAdminPrivileges; the other user calls
        /// have no such flag.
        /// </summary>
        IPromise AddUser(UserCreationKit userCreationKit, bool useAdminPrivileges);
        IPromise<UserInfo> GetUser(Guid userId, bool useAdminPrivileges);
        /// <summary>
        /// This call takes a mail kit, not a user id.
        /// </summary>
        IPromise ResetPassword(ResetPasswordMail mail);
        IPromise EditUser(UserEditingKit user, bool useAdminPrivileges);
        /// <summary>
        /// Access level, lock, avatar, password and language each have a call of their own, apart
        /// from EditUser.
        /// </summary>
        IPromise SetUserAccessLevel(Guid userId, AccessLevel accessLevel);
        IPromise SetUserLock(Guid userId, bool isLocked);
        IPromise SetUserAvatar(Guid userId, Guid avatarId);
        IPromise SetUserPassword(Guid userId, string password);
        IPromise SetUserLanguage(Guid userId, Language language);
        IPromise DeleteUser(Guid userId);
        /// <summary>
        /// User metadata is kept as string pairs per user. The All call returns every pair, and the
        /// others act on one key.
        /// </summary>
        IPromise<KeyValuePairs> GetUserMetaDataAll(Guid userId);
        IPromise<string> GetUserMetaData(Guid userId, string key);
        IPromise SetUserMetaData(Guid userId, string key, string value);
        IPromise DeleteUserMetaData(Guid userId, string key);

        // AUTHENTICATION API
        IPromise<LoginResult> Login(string eMail, string password);
        /// <summary>
        /// The spy logins take the same credentials as Login plus spyEMail, and answer with a
        /// LoginResult just as Login does.
        /// </summary>
        IPromise<LoginResult> AdminSpyLogin(string eMail, string password, string spyEMail);
        /// <summary>
        /// Relogin takes a token in place of the password, and its spy form adds spyEMail in the
        /// same way.
        /// </summary>
        IPromise<LoginResult> Relogin(string eMail, string token);
        IPromise<LoginResult> AdminSpyRelogin(string eMail, string token, string spyEMail);
        IPromise Logout();

        // SUMMARY REPORT API
        IPromise<SummaryReportConfig> GetSummaryReportConfig();
        IPromise SetSummaryReportConfig(SummaryReportConfig summaryReportConfig);

        // SETTINGS API
        IPromise<KeyValuePairs> GetAllPrivateSettings();
        /// <summary>
        /// Private and shared settings each have a get-all, a set and a delete, all keyed by plain
        /// strings. Neither kind has a get for a single key.
        /// </summary>
        IPromise SetPrivateSetting(string key, string value);
        IPromise DeletePrivateSetting(string key);
        IPromise<KeyValuePairs> GetAllSharedSettings();
        IPromise SetSharedSetting(string key, string value);
        IPromise DeleteSharedSetting(string key);

        // CATEGORIES API
        IPromise<CategoriesList> GetCategoriesGlobal();
        /// <summary>
        /// Reading and adding categories come in a global form and a team form.
        /// </summary>
        IPromise<CategoriesList> GetCategoriesTeam(Guid teamId);
        IPromise AddCategoryGlobal(CategoriesList.CategoryInfo category);
        IPromise AddCategoryTeam(Guid teamId, CategoriesList.CategoryInfo category);
        /// <summary>
        /// Editing and deleting have no team form; they take only the category or its id.
        /// </summary>
        IPromise EditCategory(CategoriesList.CategoryInfo category);
        IPromise DeleteCategory(Guid categoryId);

        // TRANSLATIONS API
        IPromise<string[]> GetLanguagePacks();
        /// <summary>
        /// Language packs are listed as string ids, and a pack's translations come as key-value
        /// pairs.
        /// </summary>
        IPromise<KeyValuePairs> GetTranslations(string languagePackId);
        /// <summary>
        /// Setting and deleting a translation act on one key in one pack.
        /// </summary>
        IPromise SetTranslation(string languagePackId, string key, string value);
        IPromise DeleteTranslation(string languagePackId, string key);

        // INBOX API
        IPromise<Guid[]> GetMessagesList();
        /// <summary>
        /// Messages are listed as ids only, and GetMessage reads one message.
        /// </summary>
        IPromise<Inbox.Message> GetMessage(Guid messageId);
        /// <summary>
        /// The caller supplies the new message's id along with its recipients and text.
        /// </summary>
        IPromise SendMessage(Guid messageId, Guid[] recipients, string text);
        IPromise DeleteMessage(Guid messageId);

        // PRODUCTS API
        IPromise<ProductsList> GetProducts();
        /// <summary>
        /// Products are added and edited as whole ProductInfo entries and deleted by id. There is
        /// no call that reads a single product; GetProducts returns the list.
        /// </summary>
        IPromise AddProduct(ProductsList.ProductInfo product);
        IPromise EditProduct(ProductsList.ProductInfo product);
        IPromise DeleteProduct(Guid productId);

        // TEAMS API
        IPromise<TeamsList> GetTeams();
        IPromise<TeamInfo> GetTeam(Guid teamId);
        IPromise AddTeam(TeamCreationKit teamCreationKit);
        IPromise EditTeam(TeamEditingKit teamEditingKit);
        IPromise DeleteTeam(Guid teamId);
        /// <summary>
        /// Team membership changes one user at a time.
        /// </summary>
        IPromise AddUserToTeam(Guid teamId, Guid userId);
        IPromise RemoveUserFromTeam(Guid teamId, Guid userId);
        /// <summary>
        /// Among the team calls, only AddClientToTeam takes useAdminPrivileges.
        /// </summary>
        IPromise AddClientToTeam(Guid teamId, Guid clientId, bool useAdminPrivileges);
        /// <summary>
        /// Team metadata has the same four calls as user metadata, keyed by team id.
        /// </summary>
        IPromise<KeyValuePairs> GetTeamMetaDataAll(Guid teamId);
        IPromise<string> GetTeamMetaData(Guid teamId, string key);
        IPromise SetTeamMetaData(Guid teamId, string key, string value);
        IPromise DeleteTeamMetaData(Guid teamId, string key);

        // BRAND API
        IPromise<ClientInfo> GetClient(Guid clientId);
        /// <summary>
        /// Clients can be read and added here, but not edited or deleted.
        /// </summary>
        IPromise AddClient(ClientCreationKit clientCreationKit);

        // DOCUMENT API
        IPromise<DocumentInfo> GetDocument(Guid documentId);
        /// <summary>
        /// A document is created under a client, with an id that the caller chooses.
        /// </summary>
        IPromise AddDocument(Guid clientId, Guid documentId);
        /// <summary>
        /// Deleting needs only the document's id, while creating also needs the client's.
        /// </summary>
        IPromise DeleteDocument(Guid documentId);
        /// <summary>
        /// Revisions are read by revision id and saved under a document id.
        /// </summary>
        IPromise<DocumentRevisionInfo> GetDocumentRevision(Guid revisionId);
        IPromise SaveDocumentRevision(Guid documentId, DocumentRevisionInfo revisionInfo);
    }
}
