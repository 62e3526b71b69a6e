// Stands in for the IxvoNo server: answers each request from the stored data (gaps/protocol-server.md §3, §7).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using IxvoNo.API;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.Common.Stream;
using IxvoNo.Server.Model;
using Newtonsoft.Json;
using WirePair = IxvoNo.API.Types.KeyValuePair;

namespace IxvoNo.Server
{
    /// <summary>
    /// Turns one request packet into one response packet (same opcode). All work happens under the store's lock, and the
    /// data file is saved after every request that changed something.
    /// </summary>
    public class Handler
    {
        /// <summary>The protocol version INIT_2 must carry, and the one the server answers with.</summary>
        public const ushort ProtocolVersion = 1326;

        /// <summary>The client drops packets larger than this (header included).</summary>
        public const int MaxResponseSize = 25 * 1024 * 1024;

        /// <summary>
        /// Access level of an ordinary user, given to self-registered and admin-added users. Every other level has manager
        /// rights (the ADMIN_* and ADD_* operations).
        /// </summary>
        public const byte UserAccessLevel = (byte)DTS.Enums.AccessLevel.User;

        private const int MaxTokensPerUser = 20;

        private static readonly Regex eMailFormat = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private static readonly Reply Denied = Reply.Fail(ServerError.ERROR_BLOCKED);

        /// <summary>Operations allowed before login (§7.1). Everything else answers ERROR_MUST_BE_LOGGED.</summary>
        private static readonly HashSet<ClientOpCode> loggedOutOps = new HashSet<ClientOpCode>
        {
            ClientOpCode.PING, ClientOpCode.INIT_2, ClientOpCode.PDF_PINGER,
            ClientOpCode.LOGIN, ClientOpCode.RELOGIN, ClientOpCode.ADMIN_SPY_LOGIN, ClientOpCode.ADMIN_SPY_RELOGIN,
            ClientOpCode.REGISTER_NEW_USER, ClientOpCode.RESET_PASSWORD, ClientOpCode.ADD_TEAM,
            ClientOpCode.GET_USER_INFO, ClientOpCode.GET_TEAM_BY_ID, ClientOpCode.GET_TRANSLATIONS,
            ClientOpCode.GET_ALL_SETTINGS, ClientOpCode.GET_ALL_SHARED_SETTINGS, ClientOpCode.GET_LANGUAGE_PACKS,
        };

        private readonly DataStore store;
        private readonly TextWriter log;
        private readonly Dictionary<ClientOpCode, Func<Session, Packet, Reply>> handlers;
        private bool changed;

        private ServerData Data => store.Data;

        public Handler(DataStore store, TextWriter log)
        {
            this.store = store;
            this.log = log;
            handlers = new Dictionary<ClientOpCode, Func<Session, Packet, Reply>>
            {
                // connection and login
                { ClientOpCode.INIT_2, Init },
                { ClientOpCode.PING, Ping },
                { ClientOpCode.PDF_PINGER, (s, rq) => Reply.Ok },
                { ClientOpCode.LOGIN, Login },
                { ClientOpCode.RELOGIN, Relogin },
                { ClientOpCode.ADMIN_SPY_LOGIN, SpyLogin },
                { ClientOpCode.ADMIN_SPY_RELOGIN, SpyRelogin },
                { ClientOpCode.LOGOUT, Logout },
                // users
                { ClientOpCode.REGISTER_NEW_USER, (s, rq) => AddUser(s, rq, false) },
                { ClientOpCode.ADMIN_ADD_USER, (s, rq) => AddUser(s, rq, true) },
                { ClientOpCode.GET_USER_INFO, GetUserInfo },
                { ClientOpCode.ADMIN_GET_USER, AdminGetUser },
                { ClientOpCode.ADMIN_GET_USERS, AdminGetUsers },
                { ClientOpCode.SAVE_USER, (s, rq) => EditUser(s, rq, false) },
                { ClientOpCode.ADMIN_EDIT_USER, (s, rq) => EditUser(s, rq, true) },
                { ClientOpCode.SAVE_USER_LANGUAGE, SaveUserLanguage },
                { ClientOpCode.RESET_PASSWORD, ResetPassword },
                { ClientOpCode.ADMIN_LOCK_USER, AdminLockUser },
                { ClientOpCode.ADMIN_DELETE_USER, AdminDeleteUser },
                { ClientOpCode.ADMIN_SET_USER_PASSWORD, AdminSetUserPassword },
                { ClientOpCode.ADMIN_SET_USER_LOGO, AdminSetUserLogo },
                { ClientOpCode.ADMIN_SET_USER_ACCESS_LEVEL, AdminSetUserAccessLevel },
                { ClientOpCode.GET_USER_META_DATA_ALL, GetUserMetaDataAll },
                { ClientOpCode.GET_USER_META_DATA, GetUserMetaData },
                { ClientOpCode.SET_USER_META_DATA, SetUserMetaData },
                { ClientOpCode.DELETE_USER_META_DATA, DeleteUserMetaData },
                // teams
                { ClientOpCode.ADD_TEAM, AddTeam },
                { ClientOpCode.SAVE_TEAM, SaveTeam },
                { ClientOpCode.DELETE_TEAM, DeleteTeam },
                { ClientOpCode.GET_ALL_TEAMS, GetAllTeams },
                { ClientOpCode.GET_TEAM_BY_ID, GetTeamById },
                { ClientOpCode.ADMIN_SET_USER_TEAM, AdminSetUserTeam },
                { ClientOpCode.ADMIN_REMOVE_USER_FROM_TEAM, AdminRemoveUserFromTeam },
                { ClientOpCode.ADD_CLIENT_TO_TEAM, AddClientToTeam },
                { ClientOpCode.ADMIN_SET_CLIENT_TEAM, AdminSetClientTeam },
                { ClientOpCode.GET_TEAM_META_DATA_ALL, GetTeamMetaDataAll },
                { ClientOpCode.GET_TEAM_META_DATA, GetTeamMetaData },
                { ClientOpCode.SET_TEAM_META_DATA, SetTeamMetaData },
                { ClientOpCode.DELETE_TEAM_META_DATA, DeleteTeamMetaData },
                // clients and documents
                { ClientOpCode.REGISTER_NEW_CLIENT, RegisterNewClient },
                { ClientOpCode.GET_CLIENT, GetClient },
                { ClientOpCode.CREATE_NEW_DOCUMENT, CreateNewDocument },
                { ClientOpCode.POST_DOCUMENT_BYTES, PostDocumentBytes },
                { ClientOpCode.GET_DOCUMENT_2, GetDocument },
                { ClientOpCode.GET_DOCUMENT_REVISION, GetDocumentRevision },
                { ClientOpCode.DELETE_DOCUMENT, DeleteDocument },
                { ClientOpCode.ADD_DOC_SHARE_KEY, AddDocShareKey },
                { ClientOpCode.REMOVE_DOC_SHARE_KEY, RemoveDocShareKey },
                { ClientOpCode.GET_DOCUMENT_REVISION_BY_SHARE_KEY, GetDocumentRevisionByShareKey },
                // images and files
                { ClientOpCode.POST_IMAGE_BYTES, PostImageBytes },
                { ClientOpCode.GET_IMAGE_BYTES, GetImageBytes },
                { ClientOpCode.GET_FILE, GetFile },
                // settings
                { ClientOpCode.GET_ALL_SETTINGS, (s, rq) => Pairs(Db(s).PrivateSettings) },
                { ClientOpCode.SET_SETTING, (s, rq) => SetPair(Db(s).PrivateSettings, rq) },
                { ClientOpCode.DELETE_SETTING, (s, rq) => DeletePair(Db(s).PrivateSettings, rq) },
                { ClientOpCode.GET_ALL_SHARED_SETTINGS, (s, rq) => Pairs(Data.SharedSettings) },
                { ClientOpCode.SET_SHARED_SETTING, (s, rq) => SetPair(Data.SharedSettings, rq) },
                { ClientOpCode.DELETE_SHARED_SETTING, (s, rq) => DeletePair(Data.SharedSettings, rq) },
                // translations
                { ClientOpCode.GET_LANGUAGE_PACKS, GetLanguagePacks },
                { ClientOpCode.GET_TRANSLATIONS, GetTranslations },
                { ClientOpCode.SET_TRANSLATION, SetTranslation },
                { ClientOpCode.DELETE_TRANSLATION, DeleteTranslation },
                // products and categories
                { ClientOpCode.GET_PRODUCTS, GetProducts },
                { ClientOpCode.ADD_PRODUCT, AddProduct },
                { ClientOpCode.EDIT_PRODUCT, EditProduct },
                { ClientOpCode.DELETE_PRODUCT, DeleteProduct },
                { ClientOpCode.GET_CATEGORIES_GLOBAL, (s, rq) => Categories(Data.Categories) },
                { ClientOpCode.GET_CATEGORIES_TEAM, GetCategoriesTeam },
                { ClientOpCode.ADD_CATEGORY_GLOBAL, AddCategoryGlobal },
                { ClientOpCode.ADD_CATEGORY_TEAM, AddCategoryTeam },
                { ClientOpCode.EDIT_CATEGORY, EditCategory },
                { ClientOpCode.DELETE_CATEGORY, DeleteCategory },
                { ClientOpCode.GET_PRODUCTS_REPORT_INFO_2, GetSummaryReportConfig },
                { ClientOpCode.SET_PRODUCTS_REPORT_INFO_2, SetSummaryReportConfig },
                // inbox
                { ClientOpCode.SEND_MESSAGE, SendMessage },
                { ClientOpCode.GET_MESSAGES_LIST, GetMessagesList },
                { ClientOpCode.GET_MESSAGE, GetMessage },
                { ClientOpCode.DELETE_MESSAGE, DeleteMessage },
                // mails
                { ClientOpCode.SEND_SCREENSHOT, SendScreenshot },
                { ClientOpCode.SEND_SUMMARY_REPORT_2, SendSummaryReport },
                { ClientOpCode.SEND_SYSTEM_LOG, SendSystemLog },
            };
        }

        /// <summary>Handles one request and returns the whole response packet (header included).</summary>
        public byte[] Handle(Session s, Packet request)
        {
            ClientOpCode op = request.opCode;
            lock (store.Gate)
            {
                changed = false;
                Reply reply;
                try
                {
                    reply = Dispatch(s, op, request);
                }
                catch (Exception ex)
                {
                    // a short or malformed request: reading past its end lands here
                    Log("{0}: bad request ({1}: {2})", op, ex.GetType().Name, ex.Message);
                    reply = Reply.Fail(ServerError.ERROR_BAD_DATA);
                }
                if (changed)
                {
                    try
                    {
                        store.Save();
                    }
                    catch (Exception ex)
                    {
                        Log("saving {0} failed: {1}", store.DataFile, ex.Message);
                        reply = Reply.Fail(ServerError.ERROR_DB_ERROR);
                    }
                }
                Log("{0} -> {1}", op.ToString().Replace("OPCODE_", ""), op == ClientOpCode.PING ? "(no error byte)" : ((byte)reply.Error).ToString());
                byte[] raw = Encode(op, reply);
                if (raw.Length > MaxResponseSize)
                {
                    Log("{0}: answer of {1} bytes is too large for the client", op, raw.Length);
                    raw = Encode(op, Reply.Fail(ServerError.ERROR_SERVER_ERROR));
                }
                return raw;
            }
        }

        private static byte[] Encode(ClientOpCode op, Reply reply)
        {
            Packet packet = new Packet(op, 64);
            if (op != ClientOpCode.PING)
            {
                packet.WriteByte((byte)reply.Error);
            }
            if (reply.Payload != null)
            {
                reply.Payload(packet);
            }
            return packet.GetRawContent();
        }

        private Reply Dispatch(Session s, ClientOpCode op, Packet rq)
        {
            Func<Session, Packet, Reply> handler;
            if (!handlers.TryGetValue(op, out handler))
            {
                return Reply.Fail(ServerError.ERROR_OPCODE_NOT_FOUND);
            }
            if (!s.Inited && op != ClientOpCode.INIT_2 && op != ClientOpCode.PING)
            {
                return Reply.Fail(ServerError.ERROR_BAD_DATA);
            }
            if (!s.LoggedIn && !loggedOutOps.Contains(op))
            {
                return Reply.Fail(ServerError.ERROR_MUST_BE_LOGGED);
            }
            if (s.LoggedIn && s.UserId.HasValue && FindUser(s.UserId.Value) == null)
            {
                // the session's user vanished (should not happen: users are only marked removed)
                s.Logout();
                return Reply.Fail(ServerError.ERROR_MUST_BE_LOGGED);
            }
            return handler(s, rq);
        }

        // CONNECTION AND LOGIN =================================================================================================

        private Reply Init(Session s, Packet rq)
        {
            ushort version = rq.ReadUInt16();
            byte databaseId = rq.ReadByte();
            string clientId = rq.ReadText();
            string clientSessionId = rq.ReadText();
            if (version != ProtocolVersion)
            {
                return Reply.FailWith(ServerError.ERROR_BAD_DATA, w => w.WriteUInt16(ProtocolVersion));
            }
            s.Logout();
            s.Inited = true;
            s.DatabaseId = databaseId;
            s.ClientId = clientId;
            s.ClientSessionId = clientSessionId;
            Db(s);
            Log("INIT_2: database {0}, client '{1}', session {2}", databaseId, clientId, clientSessionId);
            return Reply.With(w => w.WriteUInt16(ProtocolVersion));
        }

        private Reply Ping(Session s, Packet rq)
        {
            bool newMail = s.LoggedIn && Data.Messages.Any(m => m.RecipientId == s.UserId.Value);
            return Reply.With(w => w.WriteBoolean(newMail));
        }

        private Reply Login(Session s, Packet rq)
        {
            string eMail = rq.ReadText();
            string password = rq.ReadText();
            if (s.LoggedIn)
            {
                return Reply.Fail(ServerError.ERROR_MUST_NOT_BE_LOGGED);
            }
            UserRecord user;
            Reply error = Authenticate(eMail, password, null, out user);
            if (error != null)
            {
                return error;
            }
            string token = IssueToken(user);
            s.UserId = user.Id;
            s.Token = token;
            return Reply.With(w => w.WriteGuid(user.Id).WriteGuid(user.TeamId).WriteText(token));
        }

        private Reply Relogin(Session s, Packet rq)
        {
            string eMail = rq.ReadText();
            string token = rq.ReadText();
            if (s.LoggedIn)
            {
                return Reply.Fail(ServerError.ERROR_MUST_NOT_BE_LOGGED);
            }
            UserRecord user;
            Reply error = Authenticate(eMail, null, token, out user);
            if (error != null)
            {
                return error;
            }
            s.UserId = user.Id;
            s.Token = token;
            return Reply.With(w => w.WriteGuid(user.Id).WriteGuid(user.TeamId));
        }

        private Reply SpyLogin(Session s, Packet rq)
        {
            string eMail = rq.ReadText();
            string password = rq.ReadText();
            string spyEMail = rq.ReadText();
            return Spy(s, eMail, password, null, spyEMail);
        }

        private Reply SpyRelogin(Session s, Packet rq)
        {
            string eMail = rq.ReadText();
            string token = rq.ReadText();
            string spyEMail = rq.ReadText();
            return Spy(s, eMail, null, token, spyEMail);
        }

        /// <summary>A manager logs in (password or token) and the session then acts as the user named by spyEMail.</summary>
        private Reply Spy(Session s, string eMail, string password, string token, string spyEMail)
        {
            if (s.LoggedIn)
            {
                return Reply.Fail(ServerError.ERROR_MUST_NOT_BE_LOGGED);
            }
            UserRecord admin;
            Reply error = Authenticate(eMail, password, token, out admin);
            if (error != null)
            {
                return error;
            }
            if (!IsManager(admin))
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            UserRecord target = FindUserByEMail(spyEMail);
            if (target == null || target.IsRemoved)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            if (password != null)
            {
                token = IssueToken(admin);
            }
            s.UserId = target.Id;
            s.SpyAdminId = admin.Id;
            s.Token = token;
            Log("spy login: {0} as {1}", admin.EMail, target.EMail);
            if (password != null)
            {
                return Reply.With(w => w.WriteGuid(target.Id).WriteGuid(target.TeamId).WriteText(token));
            }
            return Reply.With(w => w.WriteGuid(target.Id).WriteGuid(target.TeamId));
        }

        /// <summary>Checks e-mail plus password (password != null) or plus token; null when the user may log in.</summary>
        private Reply Authenticate(string eMail, string password, string token, out UserRecord user)
        {
            user = null;
            if (string.IsNullOrWhiteSpace(eMail))
            {
                return Reply.Fail(ServerError.EMAIL_CAN_NOT_BE_EMPTY);
            }
            if (password != null && password.Length == 0)
            {
                return Reply.Fail(ServerError.PASSWORD_CAN_NOT_BE_EMPTY);
            }
            user = FindUserByEMail(eMail);
            bool valid = user != null && (password != null
                ? user.PasswordHash == HashPassword(password)
                : !string.IsNullOrEmpty(token) && user.Tokens.Contains(token));
            if (!valid)
            {
                // no WRONG_PASSWORD code exists: unknown user and wrong password / token look the same
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            if (user.IsRemoved)
            {
                return Reply.Fail(ServerError.ERROR_REMOVED);
            }
            if (user.IsLocked)
            {
                return Reply.Fail(ServerError.ERROR_BLOCKED);
            }
            return null;
        }

        private string IssueToken(UserRecord user)
        {
            string token = Guid.NewGuid().ToString("N");
            user.Tokens.Add(token);
            while (user.Tokens.Count > MaxTokensPerUser)
            {
                user.Tokens.RemoveAt(0);
            }
            changed = true;
            return token;
        }

        private Reply Logout(Session s, Packet rq)
        {
            UserRecord owner = FindUser(s.SpyAdminId ?? s.UserId.Value);
            if (owner != null && s.Token != null && owner.Tokens.Remove(s.Token))
            {
                changed = true;
            }
            s.Logout();
            return Reply.Ok;
        }

        // USERS ================================================================================================================

        /// <summary>REGISTER_NEW_USER (sign-up, logged out) and ADMIN_ADD_USER (manager): same fields.</summary>
        private Reply AddUser(Session s, Packet rq, bool admin)
        {
            Guid id = rq.ReadGuid();
            string displayName = rq.ReadText();
            string eMail = (rq.ReadText() ?? "").Trim();
            string password = rq.ReadText();
            byte language = rq.ReadByte();
            Guid avatarId = rq.ReadGuid();
            Guid teamId = rq.ReadGuid();
            if (admin ? !IsManager(s) : s.LoggedIn)
            {
                return admin ? Denied : Reply.Fail(ServerError.ERROR_MUST_NOT_BE_LOGGED);
            }
            Reply invalid = ValidateUserFields(displayName, eMail, null);
            if (invalid != null)
            {
                return invalid;
            }
            if (string.IsNullOrEmpty(password))
            {
                return Reply.Fail(ServerError.PASSWORD_CAN_NOT_BE_EMPTY);
            }
            if (FindUser(id) != null)
            {
                return Reply.Fail(ServerError.ERROR_ALREADY_EXISTS);
            }
            if (FindTeam(teamId) == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            Data.Users.Add(new UserRecord
            {
                Id = id,
                DisplayName = displayName,
                EMail = eMail,
                PasswordHash = HashPassword(password),
                Language = language,
                AvatarId = avatarId,
                TeamId = teamId,
                AccessLevel = UserAccessLevel,
                LastEditorId = admin ? s.UserId.Value : id,
            });
            changed = true;
            return Reply.Ok;
        }

        /// <summary>Display name, e-mail format, e-mail not taken by another (not removed) user.</summary>
        private Reply ValidateUserFields(string displayName, string eMail, UserRecord self)
        {
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return Reply.Fail(ServerError.DISPLAY_NAME_CAN_NOT_BE_EMPTY);
            }
            if (string.IsNullOrWhiteSpace(eMail))
            {
                return Reply.Fail(ServerError.EMAIL_CAN_NOT_BE_EMPTY);
            }
            if (!eMailFormat.IsMatch(eMail))
            {
                return Reply.Fail(ServerError.INVALID_EMAIL_FORMAT);
            }
            UserRecord other = FindUserByEMail(eMail);
            if (other != null && !other.IsRemoved && other != self)
            {
                return Reply.Fail(ServerError.ERROR_EMAIL_ALREADY_EXISTS);
            }
            return null;
        }

        private Reply GetUserInfo(Session s, Packet rq)
        {
            UserRecord u = FindUser(rq.ReadGuid());
            if (u == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            return Reply.With(w => w
                .WriteGuid(u.Id)
                .WriteText(u.EMail)
                .WriteText(u.DisplayName)
                .WriteByte(u.Language)
                .WriteBoolean(u.AcceptAllEMails)
                .WriteByte(u.AccessLevel)
                .WriteBoolean(u.PasswordNeedsUpdate)
                .WriteGuid(u.TeamId));
        }

        private Reply AdminGetUser(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            if (!IsManager(s))
            {
                return Denied;
            }
            UserRecord u = FindUser(id);
            if (u == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            return Reply.With(w => w
                .WriteGuid(u.Id)
                .WriteText(u.DisplayName)
                .WriteText(u.EMail)
                .WriteByte(u.Language)
                .WriteBoolean(u.IsLocked)
                .WriteByte(u.AccessLevel)
                .WriteBoolean(IsInAutoTeam(u))
                .WriteGuid(u.AvatarId)
                .WriteGuid(u.LastEditorId));
        }

        private Reply AdminGetUsers(Session s, Packet rq)
        {
            if (!IsManager(s))
            {
                return Denied;
            }
            UserShort[] users = Data.Users
                .Where(u => !u.IsRemoved)
                .Select(u => new UserShort { id = u.Id, eMail = u.EMail, name = u.DisplayName, isMemberOfAutoGeneratedTeam = IsInAutoTeam(u) })
                .ToArray();
            return Reply.With(w => w.WriteArray(users));
        }

        /// <summary>SAVE_USER (the session's own user) and ADMIN_EDIT_USER (manager): same fields.</summary>
        private Reply EditUser(Session s, Packet rq, bool admin)
        {
            Guid id = rq.ReadGuid();
            string displayName = rq.ReadText();
            string eMail = (rq.ReadText() ?? "").Trim();
            Guid avatarId = rq.ReadGuid();
            bool passwordChanged = rq.ReadBoolean();
            string newPassword = rq.ReadText();
            if (admin ? !IsManager(s) : id != s.UserId.Value)
            {
                return Denied;
            }
            UserRecord u = FindUser(id);
            if (u == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            Reply invalid = ValidateUserFields(displayName, eMail, u);
            if (invalid != null)
            {
                return invalid;
            }
            if (passwordChanged && string.IsNullOrEmpty(newPassword))
            {
                return Reply.Fail(ServerError.PASSWORD_CAN_NOT_BE_EMPTY);
            }
            u.DisplayName = displayName;
            u.EMail = eMail;
            u.AvatarId = avatarId;
            if (passwordChanged)
            {
                // otherwise newPassword is the client's "unchanged" mask and is ignored
                u.PasswordHash = HashPassword(newPassword);
                u.PasswordNeedsUpdate = false;
            }
            u.LastEditorId = s.UserId.Value;
            changed = true;
            return Reply.Ok;
        }

        private Reply SaveUserLanguage(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            byte language = rq.ReadByte();
            return EditUserField(s, id, false, u => u.Language = language);
        }

        private Reply AdminLockUser(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            bool isLocked = rq.ReadBoolean();
            return EditUserField(s, id, true, u =>
            {
                u.IsLocked = isLocked;
                if (isLocked)
                {
                    u.Tokens.Clear();
                }
            });
        }

        private Reply AdminSetUserPassword(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            string password = rq.ReadText();
            if (IsManager(s) && string.IsNullOrEmpty(password))
            {
                return Reply.Fail(ServerError.PASSWORD_CAN_NOT_BE_EMPTY);
            }
            return EditUserField(s, id, true, u =>
            {
                u.PasswordHash = HashPassword(password);
                u.PasswordNeedsUpdate = false;
            });
        }

        private Reply AdminSetUserLogo(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            Guid logoId = rq.ReadGuid();
            return EditUserField(s, id, true, u => u.AvatarId = logoId);
        }

        private Reply AdminSetUserAccessLevel(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            byte accessLevel = rq.ReadByte();
            return EditUserField(s, id, true, u => u.AccessLevel = accessLevel);
        }

        private Reply AdminDeleteUser(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            return EditUserField(s, id, true, u =>
            {
                // kept as removed (LOGIN answers ERROR_REMOVED), out of its team, e-mail free again
                u.IsRemoved = true;
                u.TeamId = Guid.Empty;
                u.Tokens.Clear();
            });
        }

        /// <summary>Changes one user: managers may change anyone, others (when !adminOnly) only themselves.</summary>
        private Reply EditUserField(Session s, Guid id, bool adminOnly, Action<UserRecord> edit)
        {
            if (!IsManager(s) && (adminOnly || id != s.UserId.Value))
            {
                return Denied;
            }
            UserRecord u = FindUser(id);
            if (u == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            edit(u);
            if (adminOnly)
            {
                u.LastEditorId = s.UserId.Value;
            }
            changed = true;
            return Reply.Ok;
        }

        private Reply ResetPassword(Session s, Packet rq)
        {
            string userEMail = rq.ReadText();
            string sender = rq.ReadText();
            string subject = rq.ReadText();
            string bodyTextBefore = rq.ReadText();
            string bodyTextAfter = rq.ReadText();
            if (string.IsNullOrWhiteSpace(userEMail))
            {
                return Reply.Fail(ServerError.EMAIL_CAN_NOT_BE_EMPTY);
            }
            UserRecord u = FindUserByEMail(userEMail);
            if (u == null || u.IsRemoved)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            string newPassword = RandomNumberGenerator.GetString("abcdefghjkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789", 10);
            OutboxMail mail = new OutboxMail
            {
                Kind = "ResetPassword",
                Sender = sender,
                To = u.EMail,
                Subject = subject,
                Body = bodyTextBefore + "\n" + newPassword + "\n" + bodyTextAfter,
            };
            Reply failed = SendMail(mail, new List<KeyValuePair<string, byte[]>>());
            if (failed != null)
            {
                return failed;
            }
            u.PasswordHash = HashPassword(newPassword);
            u.PasswordNeedsUpdate = true;
            changed = true;
            return Reply.Ok;
        }

        private Reply GetUserMetaDataAll(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            UserRecord u;
            Reply error = UserForMetaData(s, id, out u);
            return error ?? Pairs(u.MetaData);
        }

        private Reply GetUserMetaData(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            string key = rq.ReadText();
            UserRecord u;
            Reply error = UserForMetaData(s, id, out u);
            return error ?? Value(u.MetaData, key);
        }

        private Reply SetUserMetaData(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            UserRecord u;
            Reply error = UserForMetaData(s, id, out u);
            return error ?? SetPair(u.MetaData, rq);
        }

        private Reply DeleteUserMetaData(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            UserRecord u;
            Reply error = UserForMetaData(s, id, out u);
            return error ?? DeletePair(u.MetaData, rq);
        }

        /// <summary>A user's meta data is for the user and for managers.</summary>
        private Reply UserForMetaData(Session s, Guid id, out UserRecord user)
        {
            user = FindUser(id);
            if (user == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            if (id != s.UserId.Value && !IsManager(s))
            {
                return Denied;
            }
            return null;
        }

        // TEAMS ================================================================================================================

        private Reply AddTeam(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            Guid logoId = rq.ReadGuid();
            string name = rq.ReadText();
            bool isAutogenerated = rq.ReadBoolean();
            bool showDocuments = rq.ReadBoolean();
            Guid ownerId = rq.ReadGuid();
            if (s.LoggedIn && !IsManager(s))
            {
                return Denied;
            }
            if (string.IsNullOrWhiteSpace(name) && !isAutogenerated)
            {
                return Reply.Fail(ServerError.TEAM_NAME_CAN_NOT_BE_EMPTY);
            }
            if (FindTeam(id) != null)
            {
                return Reply.Fail(ServerError.ERROR_ALREADY_EXISTS);
            }
            // the owner may be a user not created yet (sign-up creates the team first)
            Data.Teams.Add(new TeamRecord
            {
                Id = id,
                OwnerId = ownerId,
                LogoId = logoId,
                Name = name ?? "",
                IsAutogenerated = isAutogenerated,
                ShowDocuments = showDocuments,
            });
            changed = true;
            return Reply.Ok;
        }

        private Reply SaveTeam(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            Guid logoId = rq.ReadGuid();
            string name = rq.ReadText();
            bool isAutogenerated = rq.ReadBoolean();
            bool showDocuments = rq.ReadBoolean();
            TeamRecord t;
            Reply error = TeamForMember(s, id, out t);
            if (error != null)
            {
                return error;
            }
            if (string.IsNullOrWhiteSpace(name) && !isAutogenerated)
            {
                return Reply.Fail(ServerError.TEAM_NAME_CAN_NOT_BE_EMPTY);
            }
            t.LogoId = logoId;
            t.Name = name ?? "";
            t.IsAutogenerated = isAutogenerated;
            t.ShowDocuments = showDocuments;
            changed = true;
            return Reply.Ok;
        }

        private Reply DeleteTeam(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            if (!IsManager(s))
            {
                return Denied;
            }
            TeamRecord t = FindTeam(id);
            if (t == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            if (Members(t).Any())
            {
                // its members need a team: move or remove them first
                return Reply.Fail(ServerError.ERROR_SERVER_ERROR);
            }
            Data.Teams.Remove(t);
            changed = true;
            return Reply.Ok;
        }

        private Reply GetAllTeams(Session s, Packet rq)
        {
            TeamShort[] teams = Data.Teams
                .Select(t => new TeamShort { id = t.Id, name = t.Name, isAutoGenerated = t.IsAutogenerated })
                .ToArray();
            return Reply.With(w => w.WriteArray(teams));
        }

        private Reply GetTeamById(Session s, Packet rq)
        {
            TeamRecord t = FindTeam(rq.ReadGuid());
            if (t == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            Teammate[] members = Members(t)
                .Select(u => new Teammate { userId = u.Id, eMail = u.EMail, name = u.DisplayName })
                .ToArray();
            return Reply.With(w => w
                .WriteGuid(t.Id)
                .WriteGuid(t.OwnerId)
                .WriteGuid(t.LogoId)
                .WriteText(t.Name)
                .WriteBoolean(t.IsAutogenerated)
                .WriteArray(members)
                .WriteGuidArray(t.ClientIds.ToArray())
                .WriteBoolean(t.ShowDocuments));
        }

        private Reply AdminSetUserTeam(Session s, Packet rq)
        {
            Guid userId = rq.ReadGuid();
            Guid teamId = rq.ReadGuid();
            if (IsManager(s) && FindTeam(teamId) == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            return EditUserField(s, userId, true, u => u.TeamId = teamId);
        }

        private Reply AdminRemoveUserFromTeam(Session s, Packet rq)
        {
            Guid userId = rq.ReadGuid();
            Guid teamId = rq.ReadGuid();
            if (IsManager(s) && FindTeam(teamId) == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            return EditUserField(s, userId, true, u =>
            {
                if (u.TeamId == teamId)
                {
                    u.TeamId = Guid.Empty;
                }
            });
        }

        /// <summary>ADD_CLIENT_TO_TEAM (teamId, clientId): managers, and members for their own team.</summary>
        private Reply AddClientToTeam(Session s, Packet rq)
        {
            Guid teamId = rq.ReadGuid();
            Guid clientId = rq.ReadGuid();
            TeamRecord t;
            Reply error = TeamForMember(s, teamId, out t);
            if (error != null)
            {
                return error;
            }
            if (FindClient(clientId) == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            if (!t.ClientIds.Contains(clientId))
            {
                t.ClientIds.Add(clientId);
                changed = true;
            }
            return Reply.Ok;
        }

        /// <summary>ADMIN_SET_CLIENT_TEAM (clientId, teamId): moves the client to that team only.</summary>
        private Reply AdminSetClientTeam(Session s, Packet rq)
        {
            Guid clientId = rq.ReadGuid();
            Guid teamId = rq.ReadGuid();
            if (!IsManager(s))
            {
                return Denied;
            }
            TeamRecord t = FindTeam(teamId);
            if (t == null || FindClient(clientId) == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            foreach (TeamRecord other in Data.Teams)
            {
                other.ClientIds.Remove(clientId);
            }
            t.ClientIds.Add(clientId);
            changed = true;
            return Reply.Ok;
        }

        private Reply GetTeamMetaDataAll(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            TeamRecord t;
            Reply error = TeamForMember(s, id, out t);
            return error ?? Pairs(t.MetaData);
        }

        private Reply GetTeamMetaData(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            string key = rq.ReadText();
            TeamRecord t;
            Reply error = TeamForMember(s, id, out t);
            return error ?? Value(t.MetaData, key);
        }

        private Reply SetTeamMetaData(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            TeamRecord t;
            Reply error = TeamForMember(s, id, out t);
            return error ?? SetPair(t.MetaData, rq);
        }

        private Reply DeleteTeamMetaData(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            TeamRecord t;
            Reply error = TeamForMember(s, id, out t);
            return error ?? DeletePair(t.MetaData, rq);
        }

        /// <summary>A team that the session's user belongs to or owns, or any team for a manager.</summary>
        private Reply TeamForMember(Session s, Guid teamId, out TeamRecord team)
        {
            team = FindTeam(teamId);
            if (team == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            UserRecord me = Me(s);
            if (!IsManager(me) && me.TeamId != teamId && team.OwnerId != me.Id)
            {
                return Denied;
            }
            return null;
        }

        // CLIENTS AND DOCUMENTS ================================================================================================

        private Reply RegisterNewClient(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            string name = rq.ReadText();
            string contactName = rq.ReadText();
            string contactInfo = rq.ReadText();
            Guid logoId = rq.ReadGuid();
            if (FindClient(id) != null)
            {
                // also a deferred resend: the client counts this as success
                return Reply.Fail(ServerError.ERROR_ALREADY_EXISTS);
            }
            Data.Clients.Add(new ClientRecord { Id = id, Name = name, ContactName = contactName, ContactInfo = contactInfo, LogoId = logoId });
            changed = true;
            return Reply.Ok;
        }

        private Reply GetClient(Session s, Packet rq)
        {
            ClientRecord c = FindClient(rq.ReadGuid());
            if (c == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            Guid me = s.UserId.Value;
            DocumentShort[] documents = Data.Documents
                .Where(d => d.ClientId == c.Id)
                .Select(d => new DocumentShort
                {
                    id = d.Id,
                    timestamp = d.LastSaved,
                    name = d.Name ?? "",
                    hasMyRevisions = d.Revisions.Any(r => r.AuthorId == me),
                })
                .ToArray();
            return Reply.With(w => w
                .WriteGuid(c.Id)
                .WriteText(c.Name)
                .WriteText(c.ContactName)
                .WriteText(c.ContactInfo)
                .WriteGuid(c.LogoId)
                .WriteArray(documents));
        }

        private Reply CreateNewDocument(Session s, Packet rq)
        {
            Guid clientId = rq.ReadGuid();
            Guid documentId = rq.ReadGuid();
            if (FindClient(clientId) == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            DocumentRecord d = FindDocument(documentId);
            if (d != null)
            {
                if (d.ClientId != Guid.Empty && d.ClientId != clientId)
                {
                    return Reply.Fail(ServerError.ERROR_ALREADY_EXISTS);
                }
                // a deferred revision upload overtook this request and created the document already
                d.ClientId = clientId;
                changed = true;
                return Reply.Ok;
            }
            uint now = Now();
            Data.Documents.Add(new DocumentRecord { Id = documentId, ClientId = clientId, Created = now, LastSaved = now, Name = "" });
            changed = true;
            return Reply.Ok;
        }

        private Reply PostDocumentBytes(Session s, Packet rq)
        {
            Guid documentId = rq.ReadGuid();
            Guid revisionId = rq.ReadGuid();
            Guid authorId = rq.ReadGuid();
            string name = rq.ReadText();
            string description = rq.ReadText();
            string dataSerialized = rq.ReadText();
            if (FindRevision(revisionId) != null)
            {
                return Reply.Fail(ServerError.ERROR_ALREADY_EXISTS);
            }
            uint now = Now();
            DocumentRecord d = FindDocument(documentId);
            if (d == null)
            {
                // CREATE_NEW_DOCUMENT will attach it to its client
                d = new DocumentRecord { Id = documentId, ClientId = Guid.Empty, Created = now };
                Data.Documents.Add(d);
            }
            d.Revisions.Add(new RevisionRecord
            {
                Id = revisionId,
                AuthorId = authorId,
                Name = name,
                Description = description,
                DataSerialized = dataSerialized,
                SavedAt = now,
            });
            d.Name = name;
            d.LastSaved = now;
            changed = true;
            return Reply.Ok;
        }

        private Reply GetDocument(Session s, Packet rq)
        {
            DocumentRecord d = FindDocument(rq.ReadGuid());
            if (d == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            Guid me = s.UserId.Value;
            bool hasMyRevisions = d.Revisions.Any(r => r.AuthorId == me);
            Guid[] revisions = d.Revisions.Select(r => r.Id).ToArray();
            return Reply.With(w => w
                .WriteGuid(d.Id)
                .WriteGuid(d.ClientId)
                .WriteBoolean(hasMyRevisions)
                .WriteGuidArray(revisions));
        }

        private Reply GetDocumentRevision(Session s, Packet rq)
        {
            return Revision(FindRevision(rq.ReadGuid()));
        }

        private Reply GetDocumentRevisionByShareKey(Session s, Packet rq)
        {
            Guid shareKey = rq.ReadGuid();
            DocumentRecord d = Data.Documents.FirstOrDefault(x => x.ShareKey == shareKey);
            return Revision(d == null ? null : d.Revisions.LastOrDefault());
        }

        private static Reply Revision(RevisionRecord r)
        {
            if (r == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            return Reply.With(w => w
                .WriteGuid(r.Id)
                .WriteGuid(r.AuthorId)
                .WriteText(r.Name)
                .WriteText(r.Description)
                .WriteText(r.DataSerialized));
        }

        private Reply DeleteDocument(Session s, Packet rq)
        {
            DocumentRecord d = FindDocument(rq.ReadGuid());
            if (d == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            Data.Documents.Remove(d);
            changed = true;
            return Reply.Ok;
        }

        private Reply AddDocShareKey(Session s, Packet rq)
        {
            Guid documentId = rq.ReadGuid();
            Guid shareKey = rq.ReadGuid();
            if (!IsManager(s))
            {
                return Denied;
            }
            DocumentRecord d = FindDocument(documentId);
            if (d == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            if (Data.Documents.Any(x => x != d && x.ShareKey == shareKey))
            {
                return Reply.Fail(ServerError.ERROR_ALREADY_EXISTS);
            }
            d.ShareKey = shareKey;
            changed = true;
            return Reply.Ok;
        }

        private Reply RemoveDocShareKey(Session s, Packet rq)
        {
            DocumentRecord d = FindDocument(rq.ReadGuid());
            if (d == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            d.ShareKey = null;
            changed = true;
            return Reply.Ok;
        }

        // IMAGES AND FILES =====================================================================================================

        private Reply PostImageBytes(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            string name = rq.ReadText();
            string description = rq.ReadText();
            byte[] bytes = rq.ReadBytes();
            if (Data.Images.Any(i => i.Id == id))
            {
                // also a deferred resend: the client counts this as success
                return Reply.Fail(ServerError.ERROR_ALREADY_EXISTS);
            }
            try
            {
                store.SaveImageBytes(id, bytes);
            }
            catch (IOException ex)
            {
                Log("image {0} not saved: {1}", id, ex.Message);
                return Reply.Fail(ServerError.ERROR_FILE_SAVE_ERROR);
            }
            Data.Images.Add(new ImageRecord { Id = id, Name = name, Description = description });
            changed = true;
            return Reply.Ok;
        }

        private Reply GetImageBytes(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            ImageRecord image = Data.Images.FirstOrDefault(i => i.Id == id);
            if (image == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            byte[] bytes = store.LoadImageBytes(id);
            return Reply.With(w => w.WriteGuid(image.Id).WriteText(image.Name).WriteText(image.Description).WriteBytes(bytes));
        }

        private Reply GetFile(Session s, Packet rq)
        {
            byte[] body = store.TryReadFile(rq.ReadText());
            if (body == null)
            {
                return Reply.Fail(ServerError.ERROR_FILE_NOT_FOUND);
            }
            return Reply.With(w => w.WriteBytes(body));
        }

        // TRANSLATIONS =========================================================================================================

        private Reply GetLanguagePacks(Session s, Packet rq)
        {
            string[] packs = Data.LanguagePacks.Keys.OrderBy(k => k, StringComparer.Ordinal).ToArray();
            return Reply.With(w =>
            {
                w.WriteUInt32((uint)packs.Length);
                foreach (string pack in packs)
                {
                    w.WriteText(pack);
                }
            });
        }

        private Reply GetTranslations(Session s, Packet rq)
        {
            Dictionary<string, string> pack;
            if (!Data.LanguagePacks.TryGetValue(rq.ReadText() ?? "", out pack))
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            return Pairs(pack);
        }

        private Reply SetTranslation(Session s, Packet rq)
        {
            string packId = rq.ReadText();
            if (string.IsNullOrEmpty(packId))
            {
                return Reply.Fail(ServerError.ERROR_BAD_DATA);
            }
            Dictionary<string, string> pack;
            if (!Data.LanguagePacks.TryGetValue(packId, out pack))
            {
                pack = new Dictionary<string, string>();
                Data.LanguagePacks[packId] = pack;
            }
            return SetPair(pack, rq);
        }

        private Reply DeleteTranslation(Session s, Packet rq)
        {
            Dictionary<string, string> pack;
            if (!Data.LanguagePacks.TryGetValue(rq.ReadText() ?? "", out pack))
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            return DeletePair(pack, rq);
        }

        // PRODUCTS AND CATEGORIES ==============================================================================================

        private Reply GetProducts(Session s, Packet rq)
        {
            Product[] products = Data.Products.Select(p => new Product { id = p.Id, name = p.Name }).ToArray();
            return Reply.With(w => w.WriteArray(products));
        }

        private Reply AddProduct(Session s, Packet rq)
        {
            Product product = ReadItem<Product>(rq);
            if (!IsManager(s))
            {
                return Denied;
            }
            if (Data.Products.Any(p => p.Id == product.id))
            {
                return Reply.Fail(ServerError.ERROR_ALREADY_EXISTS);
            }
            Data.Products.Add(new ProductRecord { Id = product.id, Name = product.name });
            changed = true;
            return Reply.Ok;
        }

        private Reply EditProduct(Session s, Packet rq)
        {
            Product product = ReadItem<Product>(rq);
            if (!IsManager(s))
            {
                return Denied;
            }
            ProductRecord p = Data.Products.FirstOrDefault(x => x.Id == product.id);
            if (p == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            p.Name = product.name;
            changed = true;
            return Reply.Ok;
        }

        private Reply DeleteProduct(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            if (!IsManager(s))
            {
                return Denied;
            }
            if (Data.Products.RemoveAll(p => p.Id == id) == 0)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            foreach (CategoryRecord c in AllCategories())
            {
                c.ProductIds.Remove(id);
            }
            changed = true;
            return Reply.Ok;
        }

        private Reply GetCategoriesTeam(Session s, Packet rq)
        {
            TeamRecord t = FindTeam(rq.ReadGuid());
            // a team without categories (or unknown) gets an empty list: the client then falls back to the global ones
            return Categories(t == null ? new List<CategoryRecord>() : t.Categories);
        }

        private static Reply Categories(List<CategoryRecord> categories)
        {
            Category[] items = categories
                .Select(c => new Category { id = c.Id, name = c.Name, order = c.Order, products = c.ProductIds.ToArray() })
                .ToArray();
            return Reply.With(w => w.WriteArray(items));
        }

        private Reply AddCategoryGlobal(Session s, Packet rq)
        {
            Category category = ReadItem<Category>(rq);
            return AddCategory(s, Data.Categories, category);
        }

        private Reply AddCategoryTeam(Session s, Packet rq)
        {
            Guid teamId = rq.ReadGuid();
            Category category = ReadItem<Category>(rq);
            TeamRecord t = FindTeam(teamId);
            if (IsManager(s) && t == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            return AddCategory(s, t == null ? null : t.Categories, category);
        }

        private Reply AddCategory(Session s, List<CategoryRecord> list, Category category)
        {
            if (!IsManager(s))
            {
                return Denied;
            }
            if (FindCategory(category.id) != null)
            {
                return Reply.Fail(ServerError.ERROR_ALREADY_EXISTS);
            }
            list.Add(new CategoryRecord
            {
                Id = category.id,
                Name = category.name,
                Order = category.order,
                ProductIds = (category.products ?? new Guid[0]).ToList(),
            });
            changed = true;
            return Reply.Ok;
        }

        private Reply EditCategory(Session s, Packet rq)
        {
            Category category = ReadItem<Category>(rq);
            if (!IsManager(s))
            {
                return Denied;
            }
            CategoryRecord c = FindCategory(category.id);
            if (c == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            c.Name = category.name;
            c.Order = category.order;
            c.ProductIds = (category.products ?? new Guid[0]).ToList();
            changed = true;
            return Reply.Ok;
        }

        private Reply DeleteCategory(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            if (!IsManager(s))
            {
                return Denied;
            }
            int removed = Data.Categories.RemoveAll(c => c.Id == id);
            foreach (TeamRecord t in Data.Teams)
            {
                removed += t.Categories.RemoveAll(c => c.Id == id);
            }
            if (removed == 0)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            changed = true;
            return Reply.Ok;
        }

        private Reply GetSummaryReportConfig(Session s, Packet rq)
        {
            SummaryReportProductConfig[] items = Db(s).SummaryReport.Select(ToWire).ToArray();
            return Reply.With(w => w.WriteArray(items));
        }

        private Reply SetSummaryReportConfig(Session s, Packet rq)
        {
            SummaryReportProductConfig[] items = rq.ReadArray<SummaryReportProductConfig>();
            Db(s).SummaryReport = items.Select(FromWire).ToList();
            changed = true;
            return Reply.Ok;
        }

        private static SummaryReportProductConfig ToWire(ReportProductConfig c)
        {
            return new SummaryReportProductConfig(new DTS.SummaryReportConfig.ProductConfig
            {
                productId = c.ProductId,
                categoryName = c.CategoryName,
                name = c.Name,
                sizeMetric = c.SizeMetric,
                sizeImperial = c.SizeImperial,
                showInReport = c.ShowInReport,
                price = c.Price,
                weight = c.Weight,
                additionalNotes = c.AdditionalNotes,
            });
        }

        private static ReportProductConfig FromWire(SummaryReportProductConfig item)
        {
            DTS.SummaryReportConfig.ProductConfig c = item.GetAsProductConfig();
            return new ReportProductConfig
            {
                ProductId = (Guid)c.productId,
                CategoryName = c.categoryName,
                Name = c.name,
                SizeMetric = c.sizeMetric,
                SizeImperial = c.sizeImperial,
                ShowInReport = c.showInReport,
                Price = c.price,
                Weight = c.weight,
                AdditionalNotes = c.additionalNotes,
            };
        }

        // INBOX ================================================================================================================

        private Reply SendMessage(Session s, Packet rq)
        {
            Guid messageId = rq.ReadGuid();
            Guid[] recipients = rq.ReadGuidArray() ?? new Guid[0];
            string text = rq.ReadText();
            if (recipients.Any(r => FindUser(r) == null))
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            int added = 0;
            uint now = Now();
            foreach (Guid recipient in recipients.Distinct())
            {
                if (!Data.Messages.Any(m => m.Id == messageId && m.RecipientId == recipient))
                {
                    Data.Messages.Add(new InboxMessage { Id = messageId, RecipientId = recipient, SenderId = s.UserId.Value, Text = text, Time = now });
                    added++;
                }
            }
            if (added == 0 && recipients.Length > 0)
            {
                return Reply.Fail(ServerError.ERROR_ALREADY_EXISTS);
            }
            changed = true;
            return Reply.Ok;
        }

        private Reply GetMessagesList(Session s, Packet rq)
        {
            Guid[] ids = MyMessages(s).OrderBy(m => m.Time).Select(m => m.Id).ToArray();
            return Reply.With(w => w.WriteGuidArray(ids));
        }

        private Reply GetMessage(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            InboxMessage m = MyMessages(s).FirstOrDefault(x => x.Id == id);
            if (m == null)
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            return Reply.With(w => w.WriteGuid(m.Id).WriteGuid(m.SenderId).WriteUInt32(m.Time).WriteText(m.Text));
        }

        private Reply DeleteMessage(Session s, Packet rq)
        {
            Guid id = rq.ReadGuid();
            Guid me = s.UserId.Value;
            if (Data.Messages.RemoveAll(m => m.Id == id && m.RecipientId == me) > 0)
            {
                changed = true;
            }
            return Reply.Ok;
        }

        private IEnumerable<InboxMessage> MyMessages(Session s)
        {
            Guid me = s.UserId.Value;
            return Data.Messages.Where(m => m.RecipientId == me);
        }

        // MAILS ================================================================================================================

        private Reply SendScreenshot(Session s, Packet rq)
        {
            string sender = rq.ReadText();
            string subject = rq.ReadText();
            string bodyText = rq.ReadText();
            Attachment attachment = ReadItem<Attachment>(rq);
            OutboxMail mail = new OutboxMail
            {
                Kind = "Screenshot",
                Sender = sender,
                To = Me(s).EMail,
                Subject = subject,
                Body = bodyText,
            };
            List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>
            {
                new KeyValuePair<string, byte[]>(string.IsNullOrEmpty(attachment.name) ? "screenshot" + Extension(attachment.body) : attachment.name, attachment.body),
            };
            return SendMail(mail, files) ?? Reply.Ok;
        }

        private Reply SendSystemLog(Session s, Packet rq)
        {
            string sender = rq.ReadText();
            string subject = rq.ReadText();
            string bodyText = rq.ReadText();
            string recipients = rq.ReadText();
            Attachment[] attachments = rq.ReadArray<Attachment>() ?? new Attachment[0];
            string loggerRecipients;
            if (string.IsNullOrWhiteSpace(recipients) && Data.SharedSettings.TryGetValue("LoggerRecipients", out loggerRecipients))
            {
                recipients = loggerRecipients;
            }
            OutboxMail mail = new OutboxMail
            {
                Kind = "SystemLog",
                Sender = sender,
                To = string.IsNullOrWhiteSpace(recipients) ? Me(s).EMail : recipients,
                Subject = subject,
                Body = bodyText,
            };
            List<KeyValuePair<string, byte[]>> files = attachments
                .Select(a => new KeyValuePair<string, byte[]>(a.name, a.body))
                .ToList();
            return SendMail(mail, files) ?? Reply.Ok;
        }

        private Reply SendSummaryReport(Session s, Packet rq)
        {
            string sender = rq.ReadText();
            string recipients = rq.ReadText();
            string subject = rq.ReadText();
            string bodyText = rq.ReadText();
            bool showTitlePage = rq.ReadBoolean();
            bool showImagesPage = rq.ReadBoolean();
            bool showPricesPage = rq.ReadBoolean();
            string documentName = rq.ReadText();
            AttachmentNoName teamLogo = ReadItem<AttachmentNoName>(rq);
            string pricesFormat = rq.ReadText();
            string weightsFormat = rq.ReadText();
            bool useImperialSizes = rq.ReadBoolean();
            AttachmentNoName[] images = rq.ReadArray<AttachmentNoName>() ?? new AttachmentNoName[0];
            SummaryReportProductInfo[] products = rq.ReadArray<SummaryReportProductInfo>() ?? new SummaryReportProductInfo[0];
            string localizationJson = rq.ReadText();

            List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();
            if (teamLogo.body != null && teamLogo.body.Length > 0)
            {
                files.Add(new KeyValuePair<string, byte[]>("team_logo" + Extension(teamLogo.body), teamLogo.body));
            }
            for (int i = 0; i < images.Length; i++)
            {
                files.Add(new KeyValuePair<string, byte[]>("image_" + i + Extension(images[i].body), images[i].body));
            }
            List<Dictionary<string, object>> productList = new List<Dictionary<string, object>>();
            for (int i = 0; i < products.Length; i++)
            {
                string icon = null;
                if (products[i].iconImageBody != null && products[i].iconImageBody.Length > 0)
                {
                    icon = "product_" + i + "_" + products[i].productId.ToString("D") + Extension(products[i].iconImageBody);
                    files.Add(new KeyValuePair<string, byte[]>(icon, products[i].iconImageBody));
                }
                ProductRecord known = Data.Products.FirstOrDefault(p => p.Id == products[i].productId);
                productList.Add(new Dictionary<string, object>
                {
                    { "ProductId", products[i].productId },
                    { "Name", known == null ? null : known.Name },
                    { "Quantity", products[i].quantity },
                    { "Icon", icon },
                });
            }

            OutboxMail mail = new OutboxMail
            {
                Kind = "SummaryReport",
                Sender = sender,
                To = string.IsNullOrWhiteSpace(recipients) ? Me(s).EMail : recipients,
                Subject = subject,
                Body = bodyText,
            };
            mail.Details["ShowTitlePage"] = showTitlePage;
            mail.Details["ShowImagesPage"] = showImagesPage;
            mail.Details["ShowPricesPage"] = showPricesPage;
            mail.Details["DocumentName"] = documentName;
            mail.Details["PricesFormat"] = pricesFormat;
            mail.Details["WeightsFormat"] = weightsFormat;
            mail.Details["UseImperialSizes"] = useImperialSizes;
            mail.Details["Products"] = productList;
            mail.Details["Localization"] = localizationJson;
            return SendMail(mail, files) ?? Reply.Ok;
        }

        /// <summary>Writes the mail to the outbox; null on success, ERROR_SENDING_EMAIL when it cannot be written.</summary>
        private Reply SendMail(OutboxMail mail, List<KeyValuePair<string, byte[]>> attachments)
        {
            try
            {
                string folder = store.WriteMail(mail, attachments);
                Log("mail {0} to '{1}' written to {2}", mail.Kind, mail.To, folder);
                return null;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log("mail {0} not written: {1}", mail.Kind, ex.Message);
                return Reply.Fail(ServerError.ERROR_SENDING_EMAIL);
            }
        }

        private static string Extension(byte[] image)
        {
            if (image != null && image.Length > 2 && image[0] == 0xFF && image[1] == 0xD8)
            {
                return ".jpg";
            }
            return ".png";
        }

        // KEY/VALUE LISTS (settings, meta data, translations) ==================================================================

        private static Reply Pairs(Dictionary<string, string> values)
        {
            WirePair[] pairs = values.Select(p => new WirePair { key = p.Key, value = p.Value }).ToArray();
            return Reply.With(w => w.WriteArray(pairs));
        }

        private static Reply Value(Dictionary<string, string> values, string key)
        {
            string value;
            if (key == null || !values.TryGetValue(key, out value))
            {
                return Reply.Fail(ServerError.ERROR_NOT_FOUND);
            }
            return Reply.With(w => w.WriteText(value));
        }

        /// <summary>Reads "T key, T value" and stores it.</summary>
        private Reply SetPair(Dictionary<string, string> values, Packet rq)
        {
            string key = rq.ReadText();
            string value = rq.ReadText();
            if (string.IsNullOrEmpty(key))
            {
                return Reply.Fail(ServerError.ERROR_BAD_DATA);
            }
            values[key] = value ?? "";
            changed = true;
            return Reply.Ok;
        }

        /// <summary>Reads "T key" and removes it; a missing key is no error.</summary>
        private Reply DeletePair(Dictionary<string, string> values, Packet rq)
        {
            string key = rq.ReadText();
            if (key != null && values.Remove(key))
            {
                changed = true;
            }
            return Reply.Ok;
        }

        // LOOK-UPS =============================================================================================================

        /// <summary>The session's database instance; a new instance starts as a copy of instance 0.</summary>
        private DatabaseData Db(Session s)
        {
            string key = s.DatabaseId.ToString();
            DatabaseData db;
            if (!Data.Databases.TryGetValue(key, out db))
            {
                DatabaseData template;
                db = Data.Databases.TryGetValue("0", out template)
                    ? JsonConvert.DeserializeObject<DatabaseData>(JsonConvert.SerializeObject(template))
                    : new DatabaseData();
                Data.Databases[key] = db;
                changed = true;
            }
            return db;
        }

        private UserRecord FindUser(Guid id)
        {
            return Data.Users.FirstOrDefault(u => u.Id == id);
        }

        /// <summary>Case-insensitive; a user that is not removed wins over removed ones.</summary>
        private UserRecord FindUserByEMail(string eMail)
        {
            if (string.IsNullOrWhiteSpace(eMail))
            {
                return null;
            }
            eMail = eMail.Trim();
            List<UserRecord> matches = Data.Users.Where(u => string.Equals(u.EMail, eMail, StringComparison.OrdinalIgnoreCase)).ToList();
            return matches.FirstOrDefault(u => !u.IsRemoved) ?? matches.FirstOrDefault();
        }

        private UserRecord Me(Session s)
        {
            return FindUser(s.UserId.Value);
        }

        private TeamRecord FindTeam(Guid id)
        {
            return Data.Teams.FirstOrDefault(t => t.Id == id);
        }

        private ClientRecord FindClient(Guid id)
        {
            return Data.Clients.FirstOrDefault(c => c.Id == id);
        }

        private DocumentRecord FindDocument(Guid id)
        {
            return Data.Documents.FirstOrDefault(d => d.Id == id);
        }

        private RevisionRecord FindRevision(Guid id)
        {
            return Data.Documents.SelectMany(d => d.Revisions).FirstOrDefault(r => r.Id == id);
        }

        private IEnumerable<CategoryRecord> AllCategories()
        {
            return Data.Categories.Concat(Data.Teams.SelectMany(t => t.Categories));
        }

        private CategoryRecord FindCategory(Guid id)
        {
            return AllCategories().FirstOrDefault(c => c.Id == id);
        }

        private IEnumerable<UserRecord> Members(TeamRecord t)
        {
            return Data.Users.Where(u => u.TeamId == t.Id && !u.IsRemoved);
        }

        private bool IsInAutoTeam(UserRecord u)
        {
            TeamRecord t = FindTeam(u.TeamId);
            return t != null && t.IsAutogenerated;
        }

        private bool IsManager(Session s)
        {
            return s.LoggedIn && IsManager(Me(s));
        }

        private static bool IsManager(UserRecord u)
        {
            return u != null && u.AccessLevel != UserAccessLevel;
        }

        private static T ReadItem<T>(RawStream rq) where T : IStreamable, new()
        {
            T item = new T();
            item.ReadFromStream(rq);
            return item;
        }

        public static string HashPassword(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? ""))).ToLowerInvariant();
        }

        private static uint Now()
        {
            return (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private void Log(string format, params object[] args)
        {
            if (log != null)
            {
                lock (log)
                {
                    log.WriteLine("[server] " + string.Format(format, args));
                }
            }
        }
    }
}
