/*
 * Confirms deletion of a document. On yes, it deletes the document from each client of the current
 * team that lists it. Setup first looks up the document's revision to show its name, and uses null
 * if that lookup fails. The returned promise resolves only after the yes/no dialog is built.
 * onComplete serves both as the final callback after the deletions and as the no handler.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.Root;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.Utility;
using System;

namespace IxvoNo.uGUIForms
{
    public class MessageConfirmDocumentDelete : MessageYesNo
    {
        private Cancel noButton;

        public IPromise Initialize(GuidSerializable docId, Action<ButtonProcessResultCallbacks> onComplete, UnityEngine.RectTransform image)
        {
            Deferred result = new Deferred();

            Action<ButtonProcessResultCallbacks> onYes = callbacks =>
            {
                var teamClients = Root.Root.Profile.CurrentTeamInfo.Value.clientIds;
                // Counts outstanding client fetches. It is decremented in Always, so a failed
                // fetch still counts, and onComplete runs after the last fetch settles. With three
                // clients the count goes 3, 2, 1, 0.
                int pendingRequestsCount = teamClients.Count;
                for (int i = 0; i < teamClients.Count; i++)
                {
                    Root.Root.Data.Clients.Get(teamClients[i], false)
                        .Done(client =>
                        {
                            foreach (var document in client.documents)
                            {
                                // Each matching entry in the client's list issues its own Delete
                                // call.
                                if (document.id == docId)
                                    Root.Root.Data.Documents.Delete(client.id, docId);
                            }
                        })
                        .Always(() =>
                        {
                            --pendingRequestsCount;

                            if (pendingRequestsCount == 0)
                            {
                                onComplete(callbacks);
                            }
                        });
                }
            };

            // Both the success and failure branches use this, so the dialog is built either way
            // before the promise resolves.
            Action<string> baseInit = docName =>
            {
                Initialize(LocalizationKey.CONFIRM_DELETE, LocalizationKey.DOCUMENT_LABEL, onYes, onComplete, image, docName);
                result.Resolve();
            };

            Core_old.GetRevisionByDocId(docId)
                .Done(revision =>
                {
                    baseInit(revision.Data.Name);
                }).Fail(() => { baseInit(null); });
            return result;
        }
    }
}
