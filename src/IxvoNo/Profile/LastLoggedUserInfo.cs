/*
 * Serializable record of the last logged user, which Authentication keeps in the local cache for
 * offline login.
 */
using System;
using IxvoNo.Common.Serialization;



namespace IxvoNo.Profile
{

    [Serializable]
    public class LastLoggedUserInfo
    {
        public GuidSerializable userId;
        public GuidSerializable teamId;
        public StringEncoded password;
        public string passwordHash;
    }
}
