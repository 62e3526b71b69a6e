/*
 * Holds the logged-in user and team as stateful events that other code observes, and owns the
 * Authentication, Documents and summary-report helpers built in Init. Init must run before the
 * other members, since it supplies the data layer and client config and creates the helpers.
 * Authentication fills the state through SetUser and clears it through SetNull. While someone is
 * logged in, data-layer change events keep the held user and team current, and OnDestroy removes
 * those handlers.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.Interfaces;
using UnityEngine;


namespace IxvoNo.Profile
{
    
    public class Profile : MonoBehaviour, IProfile
    {
        public IStatefulEvent<bool> UserExists { get { return userExists; } }
        public IStatefulEvent<UserInfo> CurrentUserInfo { get { return currentUserInfo; } }
        public IStatefulEvent<TeamInfo> CurrentTeamInfo { get { return currentTeamInfo; } }
        public IAuthentication Authentication { get { return authentication; } }
        public IUserDocuments UserDocuments { get { return documents; } }
        public ISummaryReportSettings SummaryReportSettings { get { return summaryReportSettingsWrapper; } }

        StatefulEventInt<bool> userExists = StatefulEventInt.Create(false);
        /// <summary>
        /// Both start as empty UserInfo and TeamInfo values rather than null; SetNull restores
        /// these empty values.
        /// </summary>
        StatefulEventInt<UserInfo> currentUserInfo = StatefulEventInt.CreateCustom(new UserInfo(), UserInfo.Equals);
        StatefulEventInt<TeamInfo> currentTeamInfo = StatefulEventInt.CreateCustom(new TeamInfo(), TeamInfo.Equals);
    
        Authentication authentication;
        Documents documents;
        SummaryReportSettingsWrapper summaryReportSettingsWrapper;
        IData data;
        ClientConfig clientConfig;
    
    
        public void Init(IData data, IServerConnector serverConnector, ILocalCache localCache, ClientConfig clientConfig)
        {
            this.data = data;
            this.clientConfig = clientConfig;
            this.data.Teams.OnChanged += Teams_OnChanged;
            this.data.Users.OnChanged += Users_OnChanged;
            this.data.Users.OnDeleted += Users_OnDeleted;
        
            authentication = new Authentication(this, serverConnector, data, localCache);
            documents = new Documents(this, data, localCache);
            summaryReportSettingsWrapper = new SummaryReportSettingsWrapper(this, data);
        }

        /// <summary>
        /// Returns false with default values when no one is logged in, so callers need no separate
        /// UserExists check.
        /// </summary>
        public bool TryGetCurrents(out UserInfo currentUser, out TeamInfo currentTeam)
        {
            if (userExists.Value)
            {
                currentUser = currentUserInfo.Value;
                currentTeam = currentTeamInfo.Value;
                return true;
            }
            else
            {
                currentUser = default(UserInfo);
                currentTeam = default(TeamInfo);
                return false;
            }
        }

        public bool CurrentUserIsTheOnlyMemberOfTeam
        {
            get
            {
                // The check on userExists comes first, so the empty team is never read. The team
                // must have exactly one teammate, and that teammate must be the current user.
                return userExists.Value 
                    && currentTeamInfo.Value.teammates.Count == 1 
                    && currentTeamInfo.Value.teammates[0].userId == currentUserInfo.Value.id;
            }
        }

        public IPromise<Texture2D> GetCurrentTeamLogo()
        {
            // The brand logo from ClientConfig is returned both when no one is logged in and when
            // the image lookup fails, so this promise does not reject.
            if (!userExists.Value)
            {
                return Deferred<Texture2D>.Resolved(clientConfig.brandLogoTexture);
            }

            var result = Deferred<Texture2D>.GetFromPool();
            data.Images.Get(currentTeamInfo.Value.logoId)
            .Done(image =>
            {
                result.Resolve(image.texture);
            })
            .Fail(ex =>
            {
                result.Resolve(clientConfig.brandLogoTexture);
            });
            
            return result;
        }

        void Users_OnDeleted(GuidSerializable userid)
        {
            // The deletion is only logged; the current user and team stay set.
            if (userExists.Value && userid == currentUserInfo.Value.id)
            {
                LogHelper.Collector.LogError(this, "currently logged user just deleted... what to do?");
            }
        }

        void Users_OnChanged(UserInfo userInfo)
        {
            // Changes to other users are ignored; only a change to the logged-in user replaces the
            // held value.
            if (userExists.Value && userInfo.id == currentUserInfo.Value.id)
            {
                currentUserInfo.Set(userInfo);
            }
        }
    
        void Teams_OnChanged(TeamInfo teamInfo)
        {
            // Same filter for teams: only changes to the current team are applied, and none while
            // logged out.
            if (userExists.Value && teamInfo.id == currentTeamInfo.Value.id)
            {
                currentTeamInfo.Set(teamInfo);
            }
        }


        /// <summary>
        /// Unlike the change handlers, these overloads set the value without checking ids or
        /// whether anyone is logged in.
        /// </summary>
        public void UpdatePart(TeamInfo teamInfo)
        {
            currentTeamInfo.Set(teamInfo);
        }

        public void UpdatePart(UserInfo userInfo)
        {
            currentUserInfo.Set(userInfo);
        }

        internal void SetUser(UserInfo userInfo, TeamInfo teamInfo)
        {
            // User and team are set before UserExists turns true, so handlers reacting to
            // UserExists already see both values.
            currentUserInfo.Set(userInfo);
            currentTeamInfo.Set(teamInfo);
            userExists.Set(true);
        }
    
        public void SetNull()
        {
            // The order is reversed here: UserExists turns false before the values are emptied.
            userExists.Set(false);
            currentUserInfo.Set(new UserInfo());
            currentTeamInfo.Set(new TeamInfo());
        }


        void OnDestroy()
        {
            // Null when Init never ran, in which case nothing was subscribed.
            if (data != null)
            {
                data.Teams.OnChanged -= Teams_OnChanged;
                data.Users.OnChanged -= Users_OnChanged;
                data.Users.OnDeleted -= Users_OnDeleted;
            }
        }
    }
}
