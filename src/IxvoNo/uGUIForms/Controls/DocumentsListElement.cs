/*
 * Displays one document tile in a list and wires its open and delete commands into the generic
 * editable-list element. Initialize shows a preload logo and a label straight away, then fetches
 * the document twice (second argument false, then true) and its revision to fill in the name and
 * preview image. A stateful availability value, together with the online flag, decides which
 * marker is shown and whether opening is allowed. Every async callback checks `this` and `docID`
 * against the captured id, so results that arrive after the element is destroyed or re-initialized
 * for another document are dropped. The returned promise resolves once the first fetch finishes,
 * whether it succeeds or fails.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.Network;
using IxvoNo.Root;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Extensions;
using IxvoNo.uGUIForms.Overrides;
using IxvoNo.Utility;
using UnityEngine.Serialization;
using Image = UnityEngine.UI.Image;

namespace IxvoNo.uGUIForms.Controls
{
	public class DocumentsListElement : EditableListElement<DocumentsListElement>
	{
		public GuidSerializable docID { get; private set; }
		
		private bool isInOnlineMode;
	
		private IStatefulEvent<DocumentAvailability> documentAvailability;

		[SerializeField]
		private Image unavailableCover;
		
		[SerializeField]
		private Image CloudOnlyMarker;
		[SerializeField]
		private Image OfflineChangesMarker;
		[SerializeField]
		private Image AvailableOfflineMarker;

		/// <summary>
		/// Requires `documentAvailability` to be set, which Initialize does. For example, offline
		/// with availability Cloud gives false, so the tap is not opened and the unavailable cover
		/// is shown.
		/// </summary>
		private bool canBeOpened => isInOnlineMode || 
			documentAvailability.Value == DocumentAvailability.AvailableOffline ||
			documentAvailability.Value == DocumentAvailability.OfflineChanges;

		public IPromise Initialize(
			ClientInfo.Document documentShortData, 
			DocumentsList baseList, 
			Action<GuidSerializable, ButtonProcessResultCallbacks> onOpenCommand,
			Action<GuidSerializable, ButtonProcessResultCallbacks> onDeleteCommand,
			bool isInOnlineMode)
		{
			var promise = new Deferred();

			docID = documentShortData.id;
			this.isInOnlineMode = isInOnlineMode;
			
			// Null when no command is given. `canBeOpened` is read at click time, so availability
			// or online-mode changes made after Initialize still take effect.
			Action<ButtonProcessResultCallbacks> onOpen = onOpenCommand == null ? null : callbacks =>
			{
				if (canBeOpened)
				{
					onOpenCommand.Invoke(documentShortData.id, callbacks);
				}
				else
				{
					callbacks.ProcessedAndReturnToThisForm();
				}
			};
			
			Action<ButtonProcessResultCallbacks> onDelete = onDeleteCommand == null ? null : callbacks =>
			{
				onDeleteCommand.Invoke(documentShortData.id, callbacks);
			};

			// No drag-over handler is passed, so dropping this tile onto another tile does
			// nothing. If both commands are null the base disables the button.
			Initialize(
				baseList, 
				EditableListMode.Open,
				onOpen,
				onDelete,
				null);
			
			
			// The brand logo shows first and is replaced by the team logo when that promise
			// completes. Both calls go through SetPreloadImage, which hides the main image.
			SetPreloadImage(Root.Root.ClientConfig.brandLogoTexture);

			Root.Root.Profile.GetCurrentTeamLogo().Done(SetPreloadImage);

			if(string.IsNullOrEmpty(documentShortData.name))
				SetLabel(LocalizationKey.ThisMomentDocument);
			else
				SetLabel(documentShortData.name);

			// Drops the old subscription so that re-initializing a reused element does not leave a
			// second handler attached.
			if (documentAvailability != null)
				documentAvailability.OnValueChanged -= DocumentAvailability_OnValueChanged;
			
			documentAvailability = Root.Root.Data.Documents.GetAvailability(documentShortData.id);
			documentAvailability.OnValueChanged += DocumentAvailability_OnValueChanged;
			
			// The subscription only fires on changes, so the current value is applied once by hand
			// to set the markers now.
			DocumentAvailability_OnValueChanged(documentAvailability.Value);
			
			Root.Root.Data.Documents.Get(documentShortData.id, false)
				.Done(doc=>
				{
					// Unity's overloaded bool is false once the object is destroyed. The id
					// comparison rejects results meant for an earlier document.
					if (this && docID == documentShortData.id)
					{
						UpdateContent(doc);
						
						Root.Root.Data.Documents.Get(
								documentShortData.id, 
								true)
							.Done(updatedDoc =>
							{
								if (this && docID == documentShortData.id)
								{
									UpdateContent(updatedDoc);
								}
							});
					}
				})
				.Always(()=>promise.Resolve());
					
			// Show only sets the visible target; the base Update then fades the alpha in from 0.
			Show();

			UpdateStateVisualization();

			return promise;
		}

		private void DocumentAvailability_OnValueChanged(DocumentAvailability availability)
		{
			UpdateStateVisualization();
		}

		/// <summary>
		/// Needs three chained async hops: revision, then preview image. The same `this`/docID
		/// guard is repeated at each hop, and an empty revision name falls back to the localized
		/// key, as in Initialize.
		/// </summary>
		private void UpdateContent(DocumentInfo doc)
		{
			Core_old.GetRevisionByDocId(doc.id).Done(revision =>
			{
				if (this && docID == doc.id)
				{
					Root.Root.Data.Images.Get(revision.Data.PreviewImageId).Done(img=> { if (this && docID == doc.id) SetMainImage(img.texture); });

					if(string.IsNullOrEmpty(revision.Data.Name))
						SetLabel(LocalizationKey.ThisMomentDocument);
					else
						SetLabel(revision.Data.Name);
				}
			});
		}
		
		/// <summary>
		/// Called by the owner when connectivity changes. Only the visuals need refreshing, because
		/// the open wrapper reads the field on each click.
		/// </summary>
		public void OnlineModeChanged(bool isInOnlineMode)
		{
			this.isInOnlineMode = isInOnlineMode;
			
			UpdateStateVisualization();
		}

		/// <summary>
		/// Each marker is optional and is turned on for exactly one availability value. The cover
		/// follows `canBeOpened`, so it also reacts to online mode.
		/// </summary>
		private void UpdateStateVisualization()
		{
			if (AvailableOfflineMarker)
			{
				AvailableOfflineMarker.gameObject.SetActive(documentAvailability.Value == DocumentAvailability.AvailableOffline);
			}

			if (CloudOnlyMarker)
			{
				CloudOnlyMarker.gameObject.SetActive(documentAvailability.Value == DocumentAvailability.Cloud);
			}

			if (OfflineChangesMarker)
			{
				OfflineChangesMarker.gameObject.SetActive(documentAvailability.Value == DocumentAvailability.OfflineChanges);
			}

			if (unavailableCover)
			{
				unavailableCover.gameObject.SetActive(!canBeOpened);
			}
		}
		
		/// <summary>
		/// Unsubscribes so that later availability changes no longer reach this destroyed element.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			if (documentAvailability != null)
				documentAvailability.OnValueChanged -= DocumentAvailability_OnValueChanged;
		}
	}
}
