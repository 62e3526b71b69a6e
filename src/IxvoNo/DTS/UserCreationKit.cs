/*
 * Fields for creating a user: id, display name, email, password, language, avatar and team.
 */
using System;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS.Localization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct UserCreationKit
    {
        public GuidSerializable id;
        public string displayName;
        public string eMail;
        public string password;
        public Language language;
        public GuidSerializable avatarId;
        public GuidSerializable teamId;
    }
}
