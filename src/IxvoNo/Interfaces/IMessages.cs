/*
 * Lists, reads, sends and deletes inbox messages. GetAll gives ids only, and GetById gives one
 * message.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    public interface IMessages
    {
        IPromise<Guid[]> GetAll(bool forceUpdateFromServer);
        IPromise<Inbox.Message> GetById(Guid messageId);
        IPromise Send(Guid messageId, Guid[] recipients, string text);
        IPromise Delete(Guid messageId);
    }
}
