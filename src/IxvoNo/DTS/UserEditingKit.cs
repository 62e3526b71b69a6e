/*
 * Editable user fields by id, with a password-changed flag beside the new password.
 */
using System;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct UserEditingKit
    {
        public GuidSerializable id;
        public string displayName;
        public string eMail;
        public GuidSerializable avatarId;
        public bool passwordChanged;
        public string newPassword;
    }
}
