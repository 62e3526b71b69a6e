/*
 * Tracks which document is open and its loaded revision, and mirrors that revision's metadata into
 * public properties. Opening a document is two chained asynchronous lookups: first the document,
 * then its revision. OnNewDocumentOpened fires only after both succeed, and before the caller's
 * onDone. Initialize subscribes to the profile's user-exists flag and OnDestroy removes that
 * subscription. Unsaved changes are only logged, never blocked.
 */
using System;
using UnityEngine;
using UnityExtensions.NodeSystem;
using DTS = IxvoNo.DTS;
using IxvoNo.Root;
using IxvoNo.DTS;

namespace IxvoNo.NodeSystem.Nodes
{
    public class StateNode : NodeBase
    {
        /// <summary>
        /// Null when the loaded revision is the default one, otherwise that revision's id.
        /// </summary>
        public Guid? ParentRevisionId { get; set; } = null;
        public DateTime SaveTimeStampUTC { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid PreviewImageId { get; set; }
        /// <summary>
        /// The no-op default lets the event be invoked without a null check. It carries the opened
        /// document id, or null on close.
        /// </summary>
        public event Action<Guid?> OnNewDocumentOpened = x => { };

        DocumentInfo? currentDocument = null;
        public DTS.DocumentInfo? CurrentDocument
        {
            get
            {
                return currentDocument;
            }
        }

        /// <summary>
        /// Stays null between the document loading and its revision loading.
        /// CheckUnsavedDocumentChanges does nothing during that window.
        /// </summary>
        DocumentRevisionInfo? currentDocumentRevision = null;


        public void SetValuesFromRevisionData(DTS.Products.RevisionData data)
        {
            Description = data.Description;
            Name = data.Name;
            ParentRevisionId = data.ParentRevisionId;
            PreviewImageId = data.PreviewImageId;
            SaveTimeStampUTC = data.SaveTimeStampUTC;
        }

        protected override bool[] EverythingIsReadyForInit()
        {
            return new bool[0];
        }

        protected override void Initialize()
        {
            Root.Root.Profile.UserExists.OnValueChanged += UserExists_OnValueChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Root.Root.Profile.UserExists.OnValueChanged -= UserExists_OnValueChanged;
        }

        private void UserExists_OnValueChanged(bool userExists)
        {
            // Only a change to true triggers the check; false is ignored.
            if (userExists)
                CheckUnsavedDocumentChanges();
        }

        public void CheckUnsavedDocumentChanges()
        {
            if (currentDocument.HasValue && currentDocumentRevision.HasValue)
            {
                var unsavedChanges = BelnoMex.Core.SceneController.GetCurrent().ChangesToSave(currentDocumentRevision.Value);
                if (unsavedChanges != DTS.Products.RevisionDelta.Identical)
                {
                    Debug.LogError($"document has unsaved changes but you closing it: {unsavedChanges}");
                }
            }
        }

        /// <summary>
        /// The UI node is looked up before the request starts. On success it hides all forms and
        /// shows the newly current document.
        /// </summary>
        public void SetNewCurrentDocument(Guid documentId, bool checkForUnsavedChanges, Action onError)
        {
            var uiNode = NodesController.GetExistingNode<UI>();
            SetNewCurrentDocument(documentId, checkForUnsavedChanges, () =>
            {
                uiNode.HideAllFormsAndOpenCurrentDocument(true);
            }, onError);
        }

        public void SetNewCurrentDocument(Guid documentId, bool checkForUnsavedChanges, Action onDone, Action onError)
        {
            Root.Root.Data.Documents.Get(documentId)
                .Done(doc =>
                {
                    // Runs before currentDocument is replaced, so it compares against the outgoing
                    // revision.
                    if (checkForUnsavedChanges)
                        CheckUnsavedDocumentChanges();

                    currentDocument = doc;
                    // Cleared so a failed revision load cannot leave the old revision paired with
                    // the new document.
                    currentDocumentRevision = null;

                    Core_old.GetRevisionByDocId(documentId)
                        .Done(revision =>
                        {
                            currentDocumentRevision = revision;

                            SetValuesFromRevisionData(revision.Data);
                            // Must follow SetValuesFromRevisionData, because it overwrites the
                            // ParentRevisionId that call copied.
                            ParentRevisionId = revision.isDefaultRevision ? null : (Guid?)revision.id;

                            OnNewDocumentOpened(documentId);

                            onDone();
                        })
                        .Fail(() =>
                        {
                            Debug.LogError("critical error - we can't load current document's revision");
                            // The document itself stays set as current even though its revision
                            // failed.
                            onError();
                        });

                })
                .Fail(() =>
                {
                    Debug.LogError("critical error - we can't change current document");
                    onError();
                });

        }

        public void CloseDocument()
        {
            currentDocument = null;
            currentDocumentRevision = null;

            // Null tells listeners that no document is open.
            OnNewDocumentOpened(null);

           Root.Root.Data.ClearMemoryCache();
        }
    }
}
