/*
 * The fields used to create a client: id, name, contact details and a logo id. The ClientInfo
 * constructor copies them.
 */
using System;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct ClientCreationKit
    {
        public GuidSerializable id;
        public string name;
        public string contactName;
        public string contactInfo;
        public GuidSerializable logoId;
    }
}
