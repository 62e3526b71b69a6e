/*
 * A user's inbox: the ids of all messages, plus a list of loaded messages, each with its sender, a
 * uint timestamp and its text.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct Inbox
    {
        public GuidSerializable[] allMessages;
        public List<Message> loadedMessages;

        [Serializable]
        public struct Message
        {
            public GuidSerializable id;
            public GuidSerializable senderId;
            public uint timestamp;
            public string text;
        }
    }
}
