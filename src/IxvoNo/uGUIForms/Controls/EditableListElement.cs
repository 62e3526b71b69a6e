/*
 * Base for list tiles that turn pointer input into list commands. A click runs open or delete
 * depending on the current mode. A long tap enters dragging mode, and releasing then either
 * deletes the item (if it is near the list's delete button) or reports a drop onto the element
 * under the pointer. Other drag and scroll events are forwarded to the list's ScrollRect, so the
 * list still scrolls through its tiles. Before any command runs, the whole list is made
 * non-interactable; one shared callbacks object, built in Initialize, carries the action that
 * re-enables it. The element also fades in through a CanvasGroup driven by Update and swaps
 * between preload and main images.
 */
using System;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.Root;
using IxvoNo.uGUIForms.Overrides;
using IxvoNo.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityExtensions.Extensions;
using Extensions = UnityExtensions.Extensions.Extensions;
using RawImage = UnityEngine.UI.RawImage;

namespace IxvoNo.uGUIForms.Controls
{
	/// <summary>
	/// The self-referencing constraint lets EditableList&lt;ET&gt; hold and return the concrete
	/// subclass type.
	/// </summary>
	public abstract class EditableListElement<ET> : Base where ET : EditableListElement<ET>
	{
		public Image background;
		public RawImage preloadImage;
		[FormerlySerializedAs("image")]
		public RawImage mainImage;
		public Text captionText;
		public RectTransform mainContainer;
		public ButtonDraggable button;
		public RectTransform draggableRectTransform;
		public MultimodeImage frame;
		
		protected override Text MainTextLabel => captionText;

		private EditableList<ET> baseList;
		private EditableListMode mode;
		private bool selected;
		/// <summary>
		/// Created once per Initialize and handed to every command; its action re-enables the list.
		/// </summary>
		private ButtonProcessResultCallbacks buttonProcessResultCallbacks;

		private CanvasGroup myCanvasGroup;
		
		private bool draggingMode = false;
		/// <summary>
		/// Computed on each Drag by UpdateDraggingElementState and read on pointer Up to choose
		/// delete over drop.
		/// </summary>
		private bool lastKnownStateIsOverDeleteButton = false;

		/// <summary>
		/// Exists only while dragging, so the dragged tile can sort above its siblings.
		/// </summary>
		private Canvas bringToTopCanvas;
		
		public void Initialize(
			EditableList<ET> baseList,
			EditableListMode defaultMode,
			Action<ButtonProcessResultCallbacks> onOpenCommand,
			Action<ButtonProcessResultCallbacks> onDeleteCommand,
			Action<EditableListElement<ET>, ButtonProcessResultCallbacks> onDraggedOverAnotherElement)
		{
			this.baseList = baseList;
			
			// Reuses an existing CanvasGroup or adds one. Alpha 0 keeps the tile invisible until
			// Show lets Update fade it in.
			myCanvasGroup = GetComponent<CanvasGroup>();
			if (!myCanvasGroup) myCanvasGroup = gameObject.AddComponent<CanvasGroup>();
			myCanvasGroup.alpha = 0;
			
			buttonProcessResultCallbacks = new ButtonProcessResultCallbacks(() => { SetBaseListInteractable(true); });

			SetMode(defaultMode);
			
			// With all three handlers null the button is disabled and receives no pointer events
			// at all.
			if (onOpenCommand != null || onDeleteCommand != null || onDraggedOverAnotherElement != null)
			{
				button.onEvent = (eType, eData) =>
				{
					switch (eType)
					{
						case PointerEventTypes.Click:
							// In mode None, as set by ResetControl, a click falls through and does
							// nothing.
							switch (mode)
							{
								case EditableListMode.Open:
									if (onOpenCommand != null)
									{
										SetBaseListInteractable(false);
										onOpenCommand(buttonProcessResultCallbacks);
									}
									break;

								case EditableListMode.Delete:
									if (onDeleteCommand != null)
									{
										SetBaseListInteractable(false);
										onDeleteCommand(buttonProcessResultCallbacks);
									}
									break;
							}

							break;
						case PointerEventTypes.LongTap:
						{
							// in doc view - proper share button implementation - do not allow page deletion
							if (Core_old.GetConfiguration().DocViewerMode) return;
							
							SetDraggingMode(true);
							button.ButtonIsDraggable = true;
							break;
						}
						// Ignored unless a long tap started a drag. Deletion takes priority over
						// the drop target.
						case PointerEventTypes.Up:
						{
							if(draggingMode == false)
								return;

							button.ButtonIsDraggable = false;

							SetDraggingMode(false);


							if (lastKnownStateIsOverDeleteButton)
							{
								if (onDeleteCommand != null)
								{
									SetBaseListInteractable(false);
									onDeleteCommand(buttonProcessResultCallbacks);
								}
							}
							else
							{
								// A drop on this same element is skipped.
								var targetElement = baseList.GetElementAtScreenPosition(eData.position);
								if (targetElement != this && onDraggedOverAnotherElement!=null)
								{
									SetBaseListInteractable(false);
									onDraggedOverAnotherElement(targetElement, buttonProcessResultCallbacks);
								}
							}
							
							// With dragging now off, this resets the scale to 1, clears the
							// over-delete flag, tells the delete button that nothing is over it
							// and restores Open mode.
							UpdateDraggingElementState();
							
							break;
						}
						case PointerEventTypes.BeginDrag:
							if (baseList)
								ExecuteEvents.Execute(baseList.ContentScrollRect.gameObject, eData,
									ExecuteEvents.beginDragHandler);
							break;
						case PointerEventTypes.Drag:
							// While dragging, the tile follows the pointer instead of scrolling
							// the list; otherwise the drag is passed on to the ScrollRect.
							if (draggingMode)
							{
								UpdateDraggingElementState();
							}
							else
							{
								if (baseList)
									ExecuteEvents.Execute(baseList.ContentScrollRect.gameObject, eData,
										ExecuteEvents.dragHandler);
							}

							break;
						case PointerEventTypes.EndDrag:
							if (baseList)
								ExecuteEvents.Execute(baseList.ContentScrollRect.gameObject, eData,
									ExecuteEvents.endDragHandler);
							break;
						case PointerEventTypes.Scroll:
							if (baseList)
								ExecuteEvents.Execute(baseList.ContentScrollRect.gameObject, eData,
									ExecuteEvents.scrollHandler);
							break;
					}
				};
			}
			else
			{
				button.enabled = false;
			}
		}

		private void SetBaseListInteractable(bool interactable)
		{
			if(baseList != null && baseList)
				baseList.SetInteractable(interactable);
		}

		/// <summary>
		/// Hides the background and caption and scales the container. A Canvas with overrideSorting
		/// at the list layer + 1 draws the dragged tile on top; it is destroyed again on exit.
		/// </summary>
		private void SetDraggingMode(bool isDragging)
		{
			draggingMode = isDragging;
			
			background.gameObject.SetActive(!isDragging);
			captionText.gameObject.SetActive(!isDragging);

			mainContainer.localScale = (isDragging ? Defaults.GridElementScaleOnDrag : 1) * Vector3.one;
			
			// manage layer issues (for setting up a dragging element always on top)
			if (bringToTopCanvas && !isDragging)
			{
				Destroy(bringToTopCanvas);
			}
			else if (!bringToTopCanvas && isDragging)
			{
				bringToTopCanvas = mainContainer.gameObject.AddComponent<Canvas>();
				bringToTopCanvas.overrideSorting = true;
				bringToTopCanvas.sortingOrder = (int) baseList.myUILayer + 1;
			}
		}
		
		/// <summary>
		/// Scale is 1 when not dragging. While dragging it is
		/// GridElementScaleOnDraggedOverDeleteButton if the tile is close to an active delete
		/// button, and GridElementScaleOnDrag otherwise. Being over the button switches the mode to
		/// Delete so the frame shows the delete look; SetMode is only called when the mode actually
		/// changes.
		/// </summary>
		private void UpdateDraggingElementState()
		{
			float targetScale = 1f;

			lastKnownStateIsOverDeleteButton = false;

			
			var targetLogicalMode = EditableListMode.Open;
			
			if (draggingMode)
			{
				if (baseList != null && baseList.DeleteButton && baseList.DeleteButton.gameObject.activeInHierarchy && baseList.DeleteButton.DraggableButtonCloseEnoughToDelete(draggableRectTransform))
				{
					targetScale = Defaults.GridElementScaleOnDraggedOverDeleteButton;
					lastKnownStateIsOverDeleteButton = true;

					targetLogicalMode = EditableListMode.Delete;
				}
				else
				{
					targetScale = Defaults.GridElementScaleOnDrag;
				}
			}
			
			mainContainer.localScale = targetScale * Vector3.one;

			if(baseList != null && baseList.DeleteButton && baseList.DeleteButton.gameObject.activeInHierarchy)
				baseList.DeleteButton.SomethingOverButtonForDeletionExists(lastKnownStateIsOverDeleteButton);

			if (targetLogicalMode != mode)
				SetMode(targetLogicalMode);
		}

		/// <summary>
		/// Main and preload images are mutually exclusive. The `this` check lets async callers
		/// finish safely after the element is destroyed.
		/// </summary>
		public void SetMainImage(Texture2D texture)
		{
			if (this)
			{
				mainImage.SetTexture(texture);
				mainImage.enabled = true;
				preloadImage.enabled = false;
			}
		}

		public void SetPreloadImage(Texture2D texture)
		{
			if (this)
			{
				preloadImage.SetTexture(texture);
				preloadImage.enabled = true;
				mainImage.enabled = false;
			}
		}

		/// <summary>
		/// Open restores the selected or regular frame from the stored selection. Delete shows the
		/// delete frame. Any other value only stores the mode.
		/// </summary>
		public void SetMode(EditableListMode state)
		{
			mode = state;
			switch (mode)
			{
				case EditableListMode.Open:
					SetSelection(selected);
					break;
				case EditableListMode.Delete:
					if(frame != null)frame.SetMode(MultimodeImage.Mode.Delete);
					break;
			}
		}

		public void SetSelection(bool state)
		{
			selected = state;
			if (frame != null)
				frame.SetMode(selected ? MultimodeImage.Mode.Selected : MultimodeImage.Mode.Regular);
		}
		
		private bool targetStateIsVisible;
		
		protected void Show()
		{
			targetStateIsVisible = true;
			gameObject.SetActive(true);
		}
		
		private void Update()
		{
			if (myCanvasGroup == null)
				return;
			
			// Alpha moves 5 units per second, so a fade from 0 to 1 takes 0.2 s. The object
			// deactivates once alpha drops below 0.01 while the target is hidden.
			myCanvasGroup.alpha = Mathf.MoveTowards(myCanvasGroup.alpha, targetStateIsVisible ? 1.0f : 0, Time.deltaTime * 5);

			if (myCanvasGroup.alpha < 0.01f && !targetStateIsVisible)
			{
				gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// The no-op handler plus mode None leave the pooled element inert until it is initialized
		/// again.
		/// </summary>
		public override void ResetControl()
		{
			button.onEvent = (PointerEventTypes x, PointerEventData y) => { };

			SetSelection(false);
			SetMode(EditableListMode.None);
		}

		protected virtual void OnDestroy()
		{
			if(myCanvasGroup)
				Destroy(myCanvasGroup);
		}
	}
}
