/*
 * Main document screen: it shows the name and save status, the team logo, view-mode switches,
 * save, PDF and server-status buttons, and draggable product handles that follow the current
 * selection on screen. Initialize wires the buttons to caller callbacks, hides or destroys editing
 * controls in doc viewer mode, and subscribes to the input system, the options-menu state and the
 * document lock. OnDestroy removes those three subscriptions. SelectedProductsChanged stores the
 * selection, which the handle tracking lambdas read each time they are evaluated.
 * SetProductButtonsState moves the handles between states, driven by handle pointer events and by
 * selection changes.
 */
using System;
using BelnoMex.UI.WindowParts.Dialogue;


namespace IxvoNo.uGUIForms
{
	using IxvoNo.Attributes.LocalResources;
	using Common.Promises;
	using Controls;
	using DTS;
	using DTS.Enums;
	using DTS.Localization;
	using DTS.Products;
	using Data;
	using Data.Enums;
	using Overrides;
	using RootInterfaces;
	using Utility;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;
	using Image = UnityEngine.UI.Image;
	using UnityExtensions.Extensions;

	[ResourcesPath("UI/Forms/Document")]
	public class Document : Base
	{
		public Text DocumentNameText;
		public Text DocumentInfoText;
		public Button MenuButton;
		public RawImage TeamLogo;
		public Button PerspectiveSwitchButton2D;
		public Button PerspectiveSwitchButton3D;
		public Button ChooseProductForPlaceButton;
		public Button SelectedProductsMenuButton;
		public Button DocumentOptionsButton;
		public Text SelectedProductsMenuButtonText;
		public ButtonDraggable ProductCopyHandler1;
		public ButtonDraggable ProductCopyHandler2;
		public ButtonDraggable ProductGroupHandler;

		/// <summary>
		/// Overlay that is active only while the document is locked.
		/// </summary>
		public RawImage DocumentLocker;
		public Image DocumentLockerLogo;

		[SerializeField]
		RectTransform requestQuoteDialogueContainer;
		[SerializeField]
		BelnoMex.Dialogues.Config requestQuoteDialogueConfig;

		public Button PDFButton => pdfButton.button;

		public Button SaveButton => saveButton.button;

		/// <summary>
		/// Set by UpdateInfoText. It stays null when free text is shown or no save time was passed.
		/// </summary>
		public DateTime? LastSaveDateTimeUTC { get; private set; }

		private DocumentViewMode documentViewMode;

		private Action<DocumentViewMode> onPerspectiveSwitchButton;
		private Func<Vector3, Vector2, Vector2, Vector2> worldToScreenTranslator;
		private ProductsSelectionPack productsSelection;
		private WidgetState productButtonsState;
		private ProductData handlingProduct;
		private bool someProductIsSelected;
		/// <summary>
		/// The last pointer position during a press or drag, reset to null on release. A non-null
		/// value means a selection change arrived while the pointer was still down.
		/// </summary>
		private Vector2? clickThroughInterfaceButtonPressPosition;
		private Action onGroupHandlerPickedAutoAction;
		private IInputSystem inputSystem;
		/// <summary>
		/// The subscribed delegate is kept so OnDestroy can remove exactly that instance.
		/// </summary>
		private Action<PointerEventTypes, PointerEventData> onPointerEvent;

		public override UILayers myUILayer => UILayers.Document;

		public Vector2 TeamLogoScreenSize => TeamLogo.rectTransform.GetScreenRect().size;

		Controls.PDF pdfButton;
		Controls.SaveButton saveButton;

		private IUIRoot uiRoot;

		private bool isPdfBusy;

		public bool IsPdfBusy
		{
			get => isPdfBusy;
			// The field is updated even when the button is absent; the Unity bool test is false
			// for a button that was never created or was destroyed.
			set
			{
				isPdfBusy = value;
				if (pdfButton)
					pdfButton.IsBusy = value;
			}
		}

		/// <summary>
		/// A Yes answer from the dialogue sends the quote request; any other result does nothing.
		/// </summary>
		public void ShowRequestQuoteDialogue()
		{
			AddWindowPart<Dialogue>(requestQuoteDialogueContainer)
				.ShowDialogue(requestQuoteDialogueConfig, true)
				.Done(result =>
				{
					if (result ==  BelnoMex.Dialogues.Results.Yes)
						BelnoMex.Core.ImagesSender.SendRequestQuote();
				});
		}
		private bool isSaveBusy;

		public bool IsSaveBusy
		{
			get => isSaveBusy;
			set
			{
				isSaveBusy = value;
				if (saveButton)
					saveButton.IsBusy = value;
			}
		}

		public IPromise Initialize(DocumentViewMode documentViewMode
			, Action onMenuButton
			, Action<DocumentViewMode> onPerspectiveSwitchButton
			, Action<ButtonProcessResultCallbacks> onSaveButton
			, Action<ButtonProcessResultCallbacks> onScreenshotButton
			, Action onDocumentOptions
			, Action onChooseProductForPlaceButton
			, Action onSelectedProductMenuButton
			, Action<int> onGroupButton
			, Action<PointerEventData> onHandlerCopyButton
			, Func<Vector3, Vector2, Vector2, Vector2> worldToScreenTranslator) 
		{
			if (string.IsNullOrEmpty(stateController.Name))
				Localize(DocumentNameText, LocalizationKey.document_try_save_name_new_caption);
			else
				this.SetCustomText(DocumentNameText, stateController.Name);
			

			// Precedence: a persistent save in progress comes first, then no current document
			// (text stamped with the current time), then the stored save time.
			if (Controls.SaveButton.IsBusyPersistent)
				UpdateInfoText("Saving...");
			else if (!stateController.CurrentDocument.HasValue)
				UpdateInfoText();
			else
				UpdateInfoText(stateController.SaveTimeStampUTC);

			bool docViewerMode = Core_old.GetConfiguration().DocViewerMode;
			
			if (!docViewerMode)
			{
				MenuButton.onClick.AddListener(() => onMenuButton());
			}
			else
			{
				MenuButton.gameObject.SetActive(false);
			}
		
			UpdateCurrentTeamData();

			// The callback must be stored first, because SetDocumentViewMode calls it immediately.
			this.onPerspectiveSwitchButton = onPerspectiveSwitchButton;
			SetDocumentViewMode(documentViewMode);

			PerspectiveSwitchButton2D.onClick.AddListener(() => SetDocumentViewMode(DocumentViewMode.Orthographic));
			PerspectiveSwitchButton3D.onClick.AddListener(() => SetDocumentViewMode(DocumentViewMode.Projective));
			
			if (!docViewerMode)
			{
				pdfButton = AddRoundButton<Controls.PDF>(Anchor.LowerRight, 1.0f);
				pdfButton.Initialize(onScreenshotButton);
				PDFButton.gameObject.AddComponent<ServerStatusObjectSwitcher>();
			}

			var serverStatus = AddRoundButton<Controls.ServerStatus>(Anchor.LowerRight, 1.0f);
			serverStatus.Initialize(docViewerMode);

			if (!docViewerMode)
			{
				saveButton = AddRoundButton<Controls.SaveButton>(Anchor.UpperRight, 1.0f);
				saveButton.Initialize(onSaveButton);
			}
			if (!docViewerMode)
			{
				DocumentOptionsButton.onClick.AddListener(() =>
				{
					// Document options are ignored while the document is locked.
					if (!Root.Root.Profile.UserDocuments.DocumentLock.Value)
						onDocumentOptions();
				});
				ChooseProductForPlaceButton.onClick.AddListener(() => onChooseProductForPlaceButton());
			}
			else
			{
				Destroy(ChooseProductForPlaceButton.gameObject);
			}
			
			inputSystem = Core_old.InputSystem;
			// The assignment stores the lambda in onPointerEvent and subscribes that same
			// instance.
			inputSystem.OnPointerEvent += onPointerEvent = (type, evnt) =>
			{
				switch (type)
				{
					case PointerEventTypes.Down:
					case PointerEventTypes.Drag:
						clickThroughInterfaceButtonPressPosition = evnt.position;
						break;
					case PointerEventTypes.Up:
						clickThroughInterfaceButtonPressPosition = null;
						break;
				}
			};

			SelectedProductsMenuButton.onClick.AddListener(() =>
			{
				// The button hides itself on click; SetMenuButtonEnabledState shows it again on
				// the next selection or menu change.
				SelectedProductsMenuButton.gameObject.SetActive(false);
				onSelectedProductMenuButton();
			});

			this.uiRoot = Core_old.GetUIRoot();
			uiRoot.OnOptionsMenuStateChanged += SetMenuButtonEnabledState;
			
			if (!docViewerMode)
			{
				void HandleClickThroughButtonsEvent(PointerEventTypes type, PointerEventData evnt)
				{
					switch (type)
					{
						case PointerEventTypes.Down:
							// On press, only tracking stops, since Pressed is not Normal; the
							// handles' visual state is unchanged. Recording Pressed stops
							// SelectedProductsChanged from deactivating the handles mid-drag.
							SetProductButtonsState(WidgetState.Pressed, true);
							onHandlerCopyButton(evnt);
							break;
						case PointerEventTypes.Drag:
							SetProductButtonsState(WidgetState.Disabled);
							break;
						case PointerEventTypes.Up:
							SetProductButtonsState(WidgetState.Deactivated);
							break;
					}

					// Every handle event is also forwarded to the document input handling, so a
					// drag that starts on a handle continues into the document.
					Core_old.InputSystem.HandleDocumentEvent(type, evnt);
				}

				void HandleGroupPickedButtonsEvent(PointerEventTypes type, PointerEventData evnt)
				{
					if (type == PointerEventTypes.Down)
						onGroupButton(this.handlingProduct.GroupId);

					Core_old.InputSystem.HandleDocumentEvent(type, evnt);
				}

				ProductCopyHandler1.onEvent = HandleClickThroughButtonsEvent;
				ProductCopyHandler1.ButtonIsDraggable = true;
				ProductCopyHandler2.onEvent = HandleClickThroughButtonsEvent;
				ProductCopyHandler2.ButtonIsDraggable = true;
				ProductGroupHandler.onEvent = HandleGroupPickedButtonsEvent;
				ProductGroupHandler.ButtonIsDraggable = true;
			}
			else
			{
				Destroy(ProductCopyHandler1.gameObject);
				Destroy(ProductCopyHandler2.gameObject);
				Destroy(ProductGroupHandler.gameObject);
			}

			// Runs the same action as pressing the group handle; it is used when a selection
			// arrives while the pointer is still down.
			this.onGroupHandlerPickedAutoAction = () => onGroupButton(this.handlingProduct.GroupId);
			this.worldToScreenTranslator = worldToScreenTranslator;
			
			Root.Root.Profile.UserDocuments.DocumentLock.OnValueChanged += UpdateDocumentLockStatus;
			// The current lock state is applied once now, and later changes arrive through the
			// event.
			UpdateDocumentLockStatus(Root.Root.Profile.UserDocuments.DocumentLock.Value);
			
			return new Deferred().Resolve();
		}

		public void UpdateCurrentTeamData()
		{
			Root.Root.Profile.GetCurrentTeamLogo()
				.Done(tex =>
				{
					// The logo may be destroyed before the texture promise resolves.
					if (TeamLogo)
						TeamLogo.SetTexture(tex);
				});
		}

		void Update()
		{
			// Pending text is applied to the info label on the next frame and then cleared, so it
			// is written once.
			if (configText != "")
			{
				this.DocumentInfoText.text = configText;
				configText = "";
			}
		}

		protected override void OnDestroy()
		{
			this.uiRoot.OnOptionsMenuStateChanged -= SetMenuButtonEnabledState;
			Root.Root.Profile.UserDocuments.DocumentLock.OnValueChanged -= UpdateDocumentLockStatus;
			inputSystem.OnPointerEvent -= onPointerEvent;
			base.OnDestroy();
		}

		public void UpdateInfoText(DateTime? lastRevisionSaveTimeUTC = null)
		{
			// With no time given, the text shows the current local time but LastSaveDateTimeUTC
			// stays null.
			Localize(this.DocumentInfoText, LocalizationKey.need_to_save_alert,
				(lastRevisionSaveTimeUTC ?? DateTime.UtcNow).ToLocalTime());
			LastSaveDateTimeUTC = lastRevisionSaveTimeUTC;
		}

		public void UpdateInfoText(string text)
		{
			this.DocumentInfoText.text = text;
			LastSaveDateTimeUTC = null;
		}
		
		public void SelectedProductsChanged(ProductsSelectionPack productsSelection)
		{
			this.productsSelection = productsSelection;

			if (productsSelection != null && productsSelection.products != null && productsSelection.products.Count > 0)
			{
				this.someProductIsSelected = true;
				SetMenuButtonEnabledState();
				// The label shows the first product's base name, plus a count of the rest; for
				// example, three products give "Name (+2)". The name arrives asynchronously.
				Root.Root.Data.Products.GetById(productsSelection.products[0].BaseProductId).Done(page => 
				{
					SelectedProductsMenuButtonText.text = page.name;
					if (productsSelection.products.Count > 1)
						SelectedProductsMenuButtonText.text += $" (+{productsSelection.products.Count - 1})";
				});
				// With handlers, the first product becomes the handled one and the handles start
				// tracking it.
				if (productsSelection.withHandlers)
				{
					this.handlingProduct = productsSelection.products[0];
					SetProductButtonsState(WidgetState.Normal);

					// If the pointer is still down from the press that made this selection, the
					// group handle is picked at once. It then follows the pointer, falling back to
					// the group's top point after release.
					if (clickThroughInterfaceButtonPressPosition != null)
					{
						onGroupHandlerPickedAutoAction();
						ProductGroupHandler.TrackScreenPosition(() => clickThroughInterfaceButtonPressPosition ?? worldToScreenTranslator(CalculateVerticalOffset(), Vector2.zero, Vector2.zero));
					}
				}
				else
				{
					this.handlingProduct = null;
					// An active copy drag (Pressed) is left alone.
					if(this.productButtonsState != WidgetState.Pressed)
						SetProductButtonsState(WidgetState.Deactivated);
				}
			}
			else
			{
				this.someProductIsSelected = false;
				SetMenuButtonEnabledState();
				this.handlingProduct = null;
				if(this.productButtonsState != WidgetState.Pressed)
					SetProductButtonsState(WidgetState.Deactivated);
			}
		}
		
		public void UpdateDocumentLockStatus(bool documentIsLocked)
		{
			Sprite documentLockerSprite = Core_old.GetConfiguration().GetSplashScreenSprite();
			DocumentLockerLogo.sprite = documentLockerSprite;
			// The splash logo appears only when a sprite exists and doc viewer mode is on; its
			// alpha fades to 1 or 0 over 0.5.
			DocumentLockerLogo.enabled =
				documentLockerSprite != null && Core_old.GetConfiguration().DocViewerMode;
			
			Core_old.GetValueAnimator().AnimateAlpha(DocumentLockerLogo, null, documentIsLocked ? 1.0f : 0.0f, 0.5f);
			
			DocumentLocker.gameObject.SetActive(documentIsLocked);
			
			// These buttons may not exist in doc viewer mode, hence the Unity checks.
			if (pdfButton)
				pdfButton.gameObject.SetActive(!documentIsLocked);
			if (saveButton)
				saveButton.gameObject.SetActive(!documentIsLocked);
			if (ChooseProductForPlaceButton)
				ChooseProductForPlaceButton.gameObject.SetActive(!documentIsLocked);
			
			if (documentIsLocked)
			{
				PerspectiveSwitchButton2D.gameObject.SetActive(false);
				PerspectiveSwitchButton3D.gameObject.SetActive(false);
			}
			else
			{
				// Unlocking shows only the switch to the other view mode.
				UpdateSwitchDocumentViewModeButtons();
			}

		}

		private void SetDocumentViewMode(DocumentViewMode newMode)
		{
			documentViewMode = newMode;
			onPerspectiveSwitchButton(documentViewMode);
			UpdateSwitchDocumentViewModeButtons();
		}
		
		private void UpdateSwitchDocumentViewModeButtons()
		{
			// Only the button leading to the other mode is shown: Projective shows the 2D button,
			// and Orthographic shows the 3D button.
			PerspectiveSwitchButton2D.gameObject.SetActive(documentViewMode == DocumentViewMode.Projective);
			PerspectiveSwitchButton3D.gameObject.SetActive(documentViewMode == DocumentViewMode.Orthographic);
		}
		
		private void SetMenuButtonEnabledState()
		{
			// Visible only while the options menu is closed and a selection exists.
			SelectedProductsMenuButton.gameObject.SetActive(!Core_old.GetUIRoot().OptionsMenuOpenedState &&
			                                                someProductIsSelected);
		}

		private void SetProductButtonsState(WidgetState state, bool trackScreenPositionOnly = false)
		{
			productButtonsState = state;
			
			// The state is recorded even when the handles have been destroyed.
			if (ProductGroupHandler == null || ProductCopyHandler1 == null || ProductCopyHandler2 == null)
				return;
			
			if (state == WidgetState.Normal)
			{
				// The lambdas are evaluated later and read the current productsSelection. The
				// group handle follows the top centre of the bounds. Each copy handle gets a
				// horizontal offset of a quarter of (x + z) on its own side, plus one scaled
				// button width. For example, with x 2 and z 2 the offsets are +1 and -1.
				ProductGroupHandler.TrackScreenPosition(() => worldToScreenTranslator(CalculateVerticalOffset(), Vector2.zero, Vector2.zero));
				float buttonWidth = ProductGroupHandler.GetComponent<RectTransform>().sizeDelta.x;
				ProductCopyHandler1.TrackScreenPosition(() => worldToScreenTranslator(CalculateVerticalOffset(), 
					CalculateCopyHandlerHorizontalOffset(0.25f), Vector2.right * Canvas.scaleFactor * buttonWidth));
				ProductCopyHandler2.TrackScreenPosition(() => worldToScreenTranslator(CalculateVerticalOffset(), 
					CalculateCopyHandlerHorizontalOffset(-0.25f), Vector2.right * Canvas.scaleFactor * buttonWidth * -1.0f));
			}
			else
			{
				ProductGroupHandler.TrackScreenPosition(null);
				ProductCopyHandler1.TrackScreenPosition(null);
				ProductCopyHandler2.TrackScreenPosition(null);
			}

			// Pressed uses trackScreenPositionOnly, which changes tracking without restyling the
			// handles.
			if (!trackScreenPositionOnly)
			{
				ProductGroupHandler.SetState(state);
				ProductCopyHandler1.SetState(state);
				ProductCopyHandler2.SetState(state);
			}
		}

		private Vector3 CalculateVerticalOffset()
		{
			// Top centre of the bounds; for example, centre y 1 with height 2 gives y 2.
			return productsSelection.groupCenter() + Vector3.up * productsSelection.groupBoundsSize.y * 0.5f;
		}
		
		private Vector2 CalculateCopyHandlerHorizontalOffset(float offsetFactor)
		{
			return Vector2.right * (productsSelection.groupBoundsSize.x + productsSelection.groupBoundsSize.z) * offsetFactor;
		}

		/// <summary>
		/// Pending info text; Update shows it and then resets it to empty.
		/// </summary>
		string configText = "";
	}
}
