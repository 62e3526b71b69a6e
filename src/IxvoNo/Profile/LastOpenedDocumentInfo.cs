/*
 * Cached pairing of a user id with the document that user last opened.
 */
using System;
using IxvoNo.Common.Serialization;



namespace IxvoNo.Profile
{
    
    [Serializable]
    public class LastOpenedDocumentInfo
    {
        public GuidSerializable userId;
        public GuidSerializable docId;
    }
}
