/*
 * Loads and saves summary report settings kept as JSON, either in the global settings store or in
 * the current team's metadata. GetRaw picks the store for a coverage and yields the raw string.
 * Get turns that string into a SummaryReportSettings and reports an empty string as
 * NotFoundException. GetActive chains Get calls so team settings win over global ones, with
 * SummaryReportSettings.Default as the last fallback. Save serializes the settings and writes them
 * to the same store that GetRaw reads.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using UnityEngine;
using IxvoNo.Common.Serialization;
using System;
using IxvoNo.Common.LogHelper;

namespace IxvoNo.Profile
{
    internal class SummaryReportSettingsWrapper : ISummaryReportSettings
    {
        /// <summary>
        /// Supplies the login state and current team, which decide whether Team coverage can be
        /// read or written.
        /// </summary>
        private readonly Profile profile;
        /// <summary>
        /// Gives access to the global settings store and to team metadata.
        /// </summary>
        private readonly IData data;

        public SummaryReportSettingsWrapper(Profile profile, IData data)
        {
            this.profile = profile;
            this.data = data;
        }

        /// <summary>
        /// Resolves to the first settings found, in the order Team, then Global, then Default. A
        /// failure that is not a NotFoundException rejects at once instead of falling through.
        /// </summary>
        public IPromise<SummaryReportSettings> GetActive()
        {
            var deferred = Deferred<SummaryReportSettings>.GetFromPool();
            Get(SummaryReportSettings.Coverage.Team)
                .Done(teamSettings =>
                    {
                        deferred.Resolve(teamSettings);
                    })
                .Fail(ex1 =>
                    {
                        // When no user is logged in, the team lookup fails with
                        // NotSupportedException rather than NotFoundException. GetActive then
                        // rejects without trying Global.
                        if(ex1 is NotFoundException)
                        {
                            Get(SummaryReportSettings.Coverage.Global)
                                .Done(globalSettings =>
                                    {
                                        deferred.Resolve(globalSettings);
                                    })
                                .Fail(ex2 =>
                                    {
                                        if(ex2 is NotFoundException)
                                        {
                                            // Neither store holds settings, so the built-in
                                            // defaults are used and the promise never stays
                                            // unresolved here.
                                            deferred.Resolve(SummaryReportSettings.Default);
                                        }
                                        else
                                        {
                                            deferred.Reject(ex2);
                                        }
                                    });
                        }
                        else
                        {
                            deferred.Reject(ex1);
                        }              
                    });
            return deferred;
        }

        /// <summary>
        /// Null and empty JSON both count as "no settings stored" and reject with
        /// NotFoundException. This rejection is what lets GetActive move on to the next coverage.
        /// </summary>
        public IPromise<SummaryReportSettings> Get(SummaryReportSettings.Coverage coverage)
        {
            var deferred = Deferred<SummaryReportSettings>.GetFromPool();
            GetRaw(coverage)
                .Done(json =>
                    {
                        if(string.IsNullOrEmpty(json))
                        {
                            deferred.Reject(new NotFoundException());
                        }
                        else
                        {
                            try
                            {
                                // A parse failure rejects with the parser's own exception, not
                                // NotFoundException. GetActive therefore does not fall back on
                                // malformed JSON.
                                var result = JsonUtility.FromJson<SummaryReportSettings>(json);
                                deferred.Resolve(result);
                            }
                            catch(Exception e)
                            {
                                Collector.LogWarning(null, "json file failed to parse: " + json);
                                deferred.Reject(e);
                            }
                        }
                    })
                .Fail(ex =>
                    {
                        deferred.Reject(ex);
                    });
            return deferred;
        }

        /// <summary>
        /// Writes with the same key and store per coverage that GetRaw reads, so a saved value is
        /// returned by a later Get for that coverage.
        /// </summary>
        public IPromise Save(SummaryReportSettings.Coverage coverage, SummaryReportSettings settings)
        {
            string settingsJson = JsonUtility.ToJson(settings);
            switch(coverage)
            {
                case SummaryReportSettings.Coverage.Global:
                    return data.Settings.Set(SettingPrivateKey.SummaryReportSettings, settingsJson);
                case SummaryReportSettings.Coverage.Team:
                    // Team settings are stored under the id of the current team, so a logged-in
                    // user is required to save them.
                    if(profile.UserExists.Value)
                    {
                        GuidSerializable teamId = profile.CurrentTeamInfo.Value.id;
                        return data.Teams.SetMetaData(teamId, TeamMetaDataKey.SummaryReportSettings, settingsJson);
                    }
                    else
                    {
                        return Deferred.Rejected(new NotSupportedException("can't save SummaryReportSettings of team without logging in"));
                    }
                default:
                    return Deferred.Rejected(new NotSupportedException(string.Format("coverage of type {0} not supported", coverage)));
            }
        }

        /// <summary>
        /// Returns the stored JSON string unparsed. Get interprets an empty result as not found.
        /// </summary>
        private IPromise<string> GetRaw(SummaryReportSettings.Coverage coverage)
        {
            switch(coverage)
            {
                case SummaryReportSettings.Coverage.Global:
                    return data.Settings.Get(SettingPrivateKey.SummaryReportSettings);
                case SummaryReportSettings.Coverage.Team:
                    if(profile.UserExists.Value)
                    {
                        var team = profile.CurrentTeamInfo.Value;
                        var teamId = team.id;
                        return data.Teams.GetMetaData(teamId, TeamMetaDataKey.SummaryReportSettings);
                    }
                    else
                    {
                        // Rejects instead of throwing, so callers see the failure through the
                        // promise's Fail handler.
                        return Deferred<string>.Rejected(new NotSupportedException("can't load SummaryReportSettings of team without logging in"));
                    }
                default:
                    return Deferred<string>.Rejected(new NotSupportedException(string.Format("coverage of type {0} not supported", coverage)));
            }
        }
    }
}
