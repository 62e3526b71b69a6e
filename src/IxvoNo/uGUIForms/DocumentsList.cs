/*
 * Shows the user's documents as a searchable list built on EditableList, with a "new document"
 * entry first unless the app is in viewer mode. Initialize fetches the documents once and fills
 * the list. After that content is applied, it fetches again with GetAll(true) and refills the list
 * from the result. Every refill filters documentsAll by the search string into documentsShown,
 * then asks the base class for one row per shown document. InitializeElement reads documentsShown
 * by row index, so the two must stay in step. Connection-state changes are pushed to every row,
 * and open requests are gated by a single flag until the opener reports back.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using IxvoNo.Utility;
using IxvoNo.Common;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.Common.Promises;
using IxvoNo.Root;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.Common.Serialization;
using IxvoNo.Interfaces;


namespace IxvoNo.uGUIForms
{
    public class DocumentsList : EditableList<DocumentsListElement>
    {
        /// <summary>
        /// documentsAll holds the sorted and optionally owner-filtered documents. documentsShown is
        /// the subset matching searchString, and row indices refer to it.
        /// </summary>
        private List<ClientInfo.Document> documentsAll = new List<ClientInfo.Document>();
        private List<ClientInfo.Document> documentsShown = new List<ClientInfo.Document>();
        private string searchString = "";

        private IServerConnector serverConnector;
        private Action<Guid, ButtonProcessResultCallbacks> onOpenDocument;
        private Action<Guid, RectTransform, ButtonProcessResultCallbacks> onDeleteDocument;

        /// <summary>
        /// Id of the document that was current when the list was initialized; the matching row is
        /// drawn as selected.
        /// </summary>
        private GuidSerializable? currentDocumentId;
        /// <summary>
        /// Set while an open request is in progress, so clicks on any row are ignored until the
        /// completion callback clears it.
        /// </summary>
        private bool openNewDocumentLocked = false;

        public override UILayers myUILayer => UILayers.Windows;

        public Button NewDocumentButton { get; private set; }

        public IPromise Initialize(
            Action onMenuButton,
            Action<Guid, ButtonProcessResultCallbacks> onOpenDocument,
            Action<Guid, RectTransform, ButtonProcessResultCallbacks> onDeleteDocument,
            Action<ButtonProcessResultCallbacks> onNewDocumentButton,
            bool showOnlyMyDocuments
            )
        {
            // Sets up the base layout: menu button, search panel routed to ApplySearchFilter, and
            // delete toggle. It must run first because AddToLayout below needs the layout.
            Initialize(onMenuButton, ApplySearchFilter, true);
            this.onOpenDocument = onOpenDocument;
            this.onDeleteDocument = onDeleteDocument;

            currentDocumentId = Base.stateController.CurrentDocument?.id;

            // The fetch completes later; the overloaded Unity bool test on this is false once the
            // component has been destroyed, so the callback returns without touching it.
            Root.Root.Profile.UserDocuments.GetAll().Done(docs =>
            {
                if (!this)
                    return;

                // In viewer mode no new-document entry is created, and NewDocumentButton stays
                // null.
                if (!Core_old.GetConfiguration().DocViewerMode)
                {
                    var newDocumentListElement = AddToLayout<NewDocumentsListElement>();
                    newDocumentListElement.Initialize(this, onNewDocumentButton);
                    NewDocumentButton = newDocumentListElement.button;
                }

                SetMode(EditableListMode.Open);

                // The second fetch starts only after the first content's promise resolves, which
                // means its first batch of rows exists. Its result replaces the list through the
                // same owner filter and sort.
                UpdateContent(showOnlyMyDocuments, docs).Done(() =>
                {
                    Root.Root.Profile.UserDocuments.GetAll(true).Done(updatedDocs =>
                    {
                        if (!this)
                            return;

                        UpdateContent(showOnlyMyDocuments, updatedDocs);
                    });
                }).Fail(ex => { IxvoNo.Common.LogHelper.Collector.LogException(ex); });
            }).Fail(ex => { IxvoNo.Common.LogHelper.Collector.LogException(ex); });

            serverConnector = Root.Root.ServerConnector;
            serverConnector.State.OnValueChanged += ConnectionState_OnValueChanged;
            // Called once with the current state so rows that already exist match it. Rows created
            // later receive the state through InitDocumentListElement.
            ConnectionState_OnValueChanged(serverConnector.State.Value);
            // Resolves at once; it does not wait for the documents to load.
            return new Deferred().Resolve();
        }

        private void ConnectionState_OnValueChanged(ConnectionState state)
        {
            foreach (var el in elements)
            {
                el.OnlineModeChanged(state == ConnectionState.Connected);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (serverConnector != null)
            {
                // Unsubscribes so the connector no longer calls into a destroyed list.
                serverConnector.State.OnValueChanged -= ConnectionState_OnValueChanged;
            }
        }

        public void RemoveDocument(GuidSerializable docId)
        {
            // Only removes the document from the local list and rebuilds the rows; nothing is sent
            // anywhere here.
            int index = documentsAll.FindIndex(x => x.id == docId);
            if (index >= 0)
            {
                documentsAll.RemoveAt(index);
                UpdateContent();
            }
        }

        private void ApplySearchFilter(string newSearchFilter)
        {
            searchString = newSearchFilter;
            UpdateContent();
        }

        /// <summary>
        /// When showOnlyMyDocuments is false, documentsAll becomes the caller's own list, so the
        /// sort below reorders that list in place. Otherwise FindAll gives a separate filtered
        /// list.
        /// </summary>
        private IPromise UpdateContent(bool showOnlyMyDocuments, List<ClientInfo.Document> docs)
        {
            documentsAll = docs;

            if (showOnlyMyDocuments)
            {
                documentsAll = documentsAll.FindAll(x => x.hasMyRevisions);
            }

            // Sort by timestamp, newest first
            documentsAll.Sort((a, b) => -a.timestamp.CompareTo(b.timestamp));
            return UpdateContent();
        }

        private IPromise UpdateContent()
        {
            // Matching is a case-insensitive substring test against the lowercased name, or
            // against the untitled label when the name is empty. It also checks the id's string
            // form. For example, "plan" matches "Floor Plan".
            var searchFilterLowercase = searchString.ToLower();
            var untitledLabelLowercase = Core_old.GetLocalization().Localize(IxvoNo.DTS.Localization.LocalizationKey.UntitledDocumentLabel).ToLower();

            documentsShown.Clear();
            foreach (var doc in documentsAll)
            {
                // An empty search shows every document in sorted order.
                if (string.IsNullOrEmpty(searchString))
                {
                    documentsShown.Add(doc);
                }
                else
                {
                    var docName = string.IsNullOrEmpty(doc.name) ? untitledLabelLowercase : doc.name.ToLower();
                    var docGuid = doc.id.ToString();
                    if (docName.Contains(searchFilterLowercase) || docGuid.Contains(searchFilterLowercase))
                    {
                        documentsShown.Add(doc);
                    }
                }
            }

            // The promise comes from the base class and resolves once the first batch of rows is
            // in place.
            return SetElements(documentsShown.Count);
        }

        protected override IPromise InitializeElement(DocumentsListElement listElement, int index)
        {
            return InitDocumentListElement(documentsShown[index], listElement);
        }

        private IPromise InitDocumentListElement(ClientInfo.Document doc, DocumentsListElement docListElement)
        {
            Deferred deferred = new Deferred();
            // The row gets three things: an open handler guarded by openNewDocumentLocked,
            // DeleteDocument as its delete handler, and whether the server is connected right now.
            docListElement.Initialize(doc, this, (docId, callbacks) =>
                {
                    if (!openNewDocumentLocked)
                    {
                        openNewDocumentLocked = true;
                        // The lock is released only when the opener invokes
                        // ProcessedAndReturnToThisForm on these callbacks. Until then, every open
                        // click in the list is dropped.
                        onOpenDocument(docId, new ButtonProcessResultCallbacks (() =>
                        {
                            callbacks.ProcessedAndReturnToThisForm();
                            openNewDocumentLocked = false;
                        }));
                    }
                }, DeleteDocument,
                serverConnector.State.Value == ConnectionState.Connected
            )   .Done(() => {
                // Row setup is asynchronous, so the list or the row may already be destroyed.
                // Styling is skipped in that case, but the promise still resolves so the base
                // coroutine can continue.
                if (this && docListElement) {
                    docListElement.SetSelection(currentDocumentId.HasValue && currentDocumentId.Value == doc.id);
                    docListElement.SetMode(mode);
                }
                deferred.Resolve();
            }).Fail(ex => deferred.Reject(ex));
            return deferred;
        }

        private void DeleteDocument(GuidSerializable documentIdToDelete, ButtonProcessResultCallbacks callbacks)
        {
            // Builds a detached copy of the row, drawn unselected and in delete mode. Its
            // RectTransform is handed to onDeleteDocument along with the caller's callbacks.
            DocumentsListElement tempControl = Instantiate(GetControlPrefab<DocumentsListElement>());
            tempControl.Initialize(documentsAll.Find(x => x.id == documentIdToDelete), null, null, null, true);
            tempControl.SetSelection(false);
            tempControl.SetMode(EditableListMode.Delete);
            onDeleteDocument(documentIdToDelete, tempControl.GetComponent<RectTransform>(), callbacks);
            Destroy(tempControl);
        }
    }
}
