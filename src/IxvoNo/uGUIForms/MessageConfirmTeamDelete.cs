/*
 * Confirms deletion of a team, shows the team's name in the prompt, and reports the outcome to
 * onComplete as a ServerError. Choosing no reports OK and deletes nothing.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Localization;
using IxvoNo.Root;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.Utility;
using System;

namespace IxvoNo.uGUIForms
{
    public class MessageConfirmTeamDelete : MessageYesNo
    {
        private Cancel noButton;

        public IPromise Initialize(Guid teamId, LocalizationKey message, Action<ServerError, ButtonProcessResultCallbacks> onComplete, UnityEngine.RectTransform image)
        {
            Deferred deferred = new Deferred();

            Action<ButtonProcessResultCallbacks> onYes = callbacks =>
            {
                // A successful deletion reports OK and a failed one reports UNKNOWN, so onComplete
                // is called with the clicked button's callbacks in both cases.
                Root.Root.Data.Teams.Delete(teamId)
                    .Done(() => onComplete(ServerError.OK, callbacks))
                    .Fail(ex => onComplete(ServerError.UNKNOWN, callbacks));
            };

            Action<ButtonProcessResultCallbacks> onNo = callbacks =>
            {
                onComplete(ServerError.OK, callbacks);
            };
            
            // The dialog is built whether or not the name lookup succeeds, with a null name on
            // failure. The returned promise resolves afterwards, in Always.
            Root.Root.Data.Teams.Get(teamId, false)
                .Done(team =>
                {
                    Initialize(message, LocalizationKey.PROJECT, onYes, onNo, image, team.name);
                })
                .Fail(() => 
                {
                    Initialize(message, LocalizationKey.PROJECT, onYes, onNo, image, null);
                })
                .Always(() => 
                {
                    deferred.Resolve();
                });

            return deferred;
        }
    }
}
