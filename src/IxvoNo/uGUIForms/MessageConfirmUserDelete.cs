/*
 * Confirms deletion of a user. On yes, it first removes the user from each team that lists them
 * and then deletes the user record. Every team gets its own removal promise. The user delete is
 * chained after Deferred.All over those promises, and a failure anywhere in the chain reports
 * UNKNOWN to onComplete. Choosing no reports OK. The user's display name is looked up first, and
 * the returned promise resolves after the dialog is built, whether or not that lookup succeeds.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Localization;
using IxvoNo.Root;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.Utility;
using System;
using System.Collections.Generic;

namespace IxvoNo.uGUIForms
{
    public class MessageConfirmUserDelete : MessageYesNo
    {
        private Cancel noButton;

        public IPromise Initialize(Common.Serialization.GuidSerializable userId, LocalizationKey message, Action<ServerError, ButtonProcessResultCallbacks> onComplete, UnityEngine.RectTransform image)
        {
            Deferred deferred = new Deferred();

            Action<ButtonProcessResultCallbacks> onYes = callbacks =>
            {
                var removals = new List<IPromise>();
                Root.Root.Data.Teams.GetList()
                    .Done(teamsList =>
                    {
                        foreach (var teamInfo in teamsList.teams)
                        {
                            // Each team gets one promise, collected for Deferred.All. It resolves
                            // after the user is removed, or at once if the user is not a teammate,
                            // and rejects if the team fetch or the removal fails.
                            Deferred removal = new Deferred();
                            removals.Add(removal);
                            Root.Root.Data.Teams.Get(teamInfo.id)
                                .Done(team =>
                                {
                                    // Starts resolved so teams without the user settle at once.
                                    // With two teams where the user is only in the second, one
                                    // RemoveUser call is made.
                                    IPromise removeUser = Deferred.Resolved();
                                    for (int i = 0; i < team.teammates.Count; ++i)
                                    {
                                        if (team.teammates[i].userId == userId)
                                        {
                                            removeUser = Root.Root.Data.Teams.RemoveUser(teamInfo.id, userId);

                                            // Only the first matching teammate entry triggers a
                                            // removal.
                                            break;
                                        }
                                    }
                                    removeUser.Done(() => removal.Resolve()).Fail(ex => removal.Reject(ex));
                                })
                                .Fail(ex => removal.Reject(ex));
                        }
                    })
                    .Then(() => Deferred.All(removals))
                    .Then(() => Root.Root.Data.Users.Delete(userId))
                    .Done(() => onComplete(ServerError.OK, callbacks))
                    .Fail(ex => onComplete(ServerError.UNKNOWN, callbacks));
            };

            Action<ButtonProcessResultCallbacks> onNo = callbacks =>
            {
                onComplete(ServerError.OK, callbacks);
            };
            
            Root.Root.Data.Users.Get(userId)
                .Done(user =>
                {
                    Initialize(message, LocalizationKey._37, onYes, onNo, image, user.displayName);
                })
                .Fail(() => 
                {
                    Initialize(message, LocalizationKey._37, onYes, onNo, image, null);
                })
                .Always(() => 
                {
                    deferred.Resolve();
                });

            return deferred;
        }
    }
}
