using IxvoNo.Common.Promises;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using UnityEngine;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// the signed-in user, their team and what they do as that user
    /// </summary>
    public interface IProfile
    {
        IStatefulEvent<bool> UserExists { get; }
        IStatefulEvent<UserInfo> CurrentUserInfo { get; }
        IStatefulEvent<TeamInfo> CurrentTeamInfo { get; }
        IAuthentication Authentication { get; }
        IUserDocuments UserDocuments { get; }
        ISummaryReportSettings SummaryReportSettings { get; }
        /// <summary>
        /// Read from CurrentTeamInfo, so it only holds while a team is current.
        /// </summary>
        bool CurrentUserIsTheOnlyMemberOfTeam { get; }

        /// <summary>
        /// Needs data and serverConnector already initialised, since the profile reads users and
        /// teams through them.
        /// </summary>
        void Init(IData data, IServerConnector serverConnector, ILocalCache localCache, ClientConfig clientConfig);
        bool TryGetCurrents(out UserInfo currentUser, out TeamInfo currentTeam);

        /// <summary>
        /// the current team's logo; the brand logo when signed out or when the logo can't be had
        /// </summary>
        IPromise<Texture2D> GetCurrentTeamLogo();

        /// <summary>
        /// Replaces the current team's info, which CurrentTeamInfo then reports.
        /// </summary>
        void UpdatePart(TeamInfo teamInfo);
        /// <summary>
        /// Replaces the current user's info, which CurrentUserInfo then reports.
        /// </summary>
        void UpdatePart(UserInfo userInfo);
        /// <summary>
        /// Forgets the current user and team, as on signing out.
        /// </summary>
        void SetNull();
    }
}
