/*
 * Reads, changes and merges teams. Creation, change and deletion are announced through events, and
 * the deletion event carries a GuidSerializable rather than a TeamInfo.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.Interfaces
{
    public interface ITeams
    {
        event Action<TeamInfo> OnCreated;
        event Action<TeamInfo> OnChanged;
        event Action<GuidSerializable> OnDeleted;

        /// <summary>
        /// Both reads default to forceUpdateFromServer = false.
        /// </summary>
        IPromise<TeamsList> GetList(bool forceUpdateFromServer = false);
        IPromise<TeamInfo> Get(Guid teamId, bool forceUpdateFromServer = false);
        IPromise Add(TeamCreationKit team);
        IPromise Edit(TeamEditingKit team);
        IPromise Delete(Guid teamId);
        IPromise AddClient(Guid teamId, Guid clientId, bool useAdminPrivileges);
        IPromise RemoveUser(Guid teamId, Guid userId);

        /// <summary>
        /// moves the donor team's members and clients to the main team, then deletes the donor
        /// </summary>
        IPromise MergeTeams(Guid mainTeamId, Guid donorTeamId);

        /// <summary>
        /// Metadata here is keyed by TeamMetaDataKey, while IServerAPI uses plain strings.
        /// </summary>
        IPromise<string> GetMetaData(Guid teamId, TeamMetaDataKey key);
        IPromise SetMetaData(Guid teamId, TeamMetaDataKey key, string value);
    }
}
