/*
 * Reads a client by id or adds one, each through a promise.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    public interface IClients
    {
        IPromise<ClientInfo> Get(Guid clientId, bool forceUpdateFromServer = false);
        IPromise Add(ClientCreationKit client);
    }
}
