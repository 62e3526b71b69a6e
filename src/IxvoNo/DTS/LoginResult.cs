/*
 * What a successful login returns: the user id, the team id and a token.
 */
using System;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct LoginResult
    {
        public GuidSerializable userId;
        public GuidSerializable teamId;
        public string token;
    }
}
