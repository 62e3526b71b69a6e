/*
 * Builds and runs a side menu for editing either the open document or the products currently
 * selected in the scene, in one of two layouts: a compact quick panel or a wider full panel.
 * Initialize stores the callbacks it will forward edits to, picks the layout, wires the Accept and
 * Cancel buttons, records an undo snapshot and builds the controls. Each later selection or
 * document change calls DocumentAndSelectedProductsChanged, which destroys every tracked control
 * and rebuilds the menu as a product menu when products are selected, otherwise as a document
 * menu. Product options are turned into controls by matching their runtime type, and most controls
 * are filled in only when the option reports its value is set. The form hides itself while the
 * busy-state aggregator reports progress, and it reports quick-panel moves every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using IxvoNo.Attributes.LocalResources;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using BelnoMex.UI.WindowParts.Width270;
using IxvoNo.DTS.Localization;
using IxvoNo.RootInterfaces;
using IxvoNo.SceneControllers;
using IxvoNo.Utility;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.Interfaces.Products.Options;
using IxvoNo.UI.Controls;

using IxvoNo.Common;
using IxvoNo.Common.Extensions;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.DTS.Products;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.UI.Windows.Popups;

using UnityExtensions.Extensions;
using UnityExtensions.NodeSystem;

using BelnoMex;
using static BelnoMex.Core;
using BelnoMex.Common;

namespace IxvoNo.uGUIForms
{
    /// <summary>
    /// Menu form whose layout is chosen once per Initialize call; all option controls are rebuilt
    /// from scratch on every RefreshMenuOptions rather than updated in place.
    /// </summary>
    [ResourcesPath("UI/Forms/OptionsMenu")]
    public class OptionsMenu : Base
    {
        /// <summary>
        /// Root of the compact layout; its anchored position is reported through
        /// onQuickMenuPositionChanged from Update and can be restored from a saved value in
        /// Initialize.
        /// </summary>
        public RectTransform quickPanel;
        /// <summary>
        /// Parent for controls built while in quick mode; every control factory in this class picks
        /// this or fullLayoutGroup by the current mode.
        /// </summary>
        public VerticalLayoutGroup quickLayoutGroup;

        /// <summary>
        /// Root of the wide layout; its width also sets the focus offset passed to
        /// toggleFocusOnSelectedProducts, and Show and Hide slide it in and out as a right panel.
        /// </summary>
        public RectTransform fullPanel;
        /// <summary>
        /// Parent for controls built while in full mode.
        /// </summary>
        public VerticalLayoutGroup fullLayoutGroup;

        /// <summary>
        /// Title text of the full layout: the localized document title in the document menu, or the
        /// product name with selection count in the product menu.
        /// </summary>
        public Text menuName;

        /// <summary>
        /// Kept so OnDestroy can unsubscribe the same handler that Initialize attached.
        /// </summary>
        private IBusyStatesAggregator busyStatesAggregator;
        /// <summary>
        /// Shown only in full mode; pressing it leaves full mode unless the rename popup is open
        /// and records an undo state.
        /// </summary>
        private Controls.Accept acceptButton;
        /// <summary>
        /// Shown only in full mode; pressing it either discards a new document or rolls the scene
        /// back to stateForUndo.
        /// </summary>
        private Controls.Cancel cancelButton;

        /// <summary>
        /// Exposes the Accept button's Button so other code can reach it after Initialize has
        /// created it.
        /// </summary>
        public Button OKButton { get; private set; }

        /// <summary>
        /// Set only when the full-mode document menu is built; stays at its last value after a
        /// rebuild as a product menu or in quick mode.
        /// </summary>
        public InputField DocumentNameInputField { get; private set; }

        /// <summary>
        /// The callbacks below are stored by Initialize and invoked by the controls built in
        /// RefreshMenuOptions; this form changes no scene data itself beyond the option objects it
        /// edits directly.
        /// </summary>
        private Action<string> onDocumentNameChanged;
        private Action<bool> onFloorEnabledValueChanged;
        private Action onHideButton;
        private Action<float> onRotationAngleChanged;

        private Action onDeleteButton;

        /// <summary>
        /// Wired to the quick-mode document footer as the create-document action.
        /// </summary>
        private Action onCreateDocument;

        /// <summary>
        /// Receives the banner option of a single selected product and the header text shown at the
        /// time the artboard button is pressed.
        /// </summary>
        private Action<ProductControllerOptionBannerMulti, string> onArtboardEditorProduct;
        private Action<LocalizationKey> onArtboardEditorDocument;

        /// <summary>
        /// Invoked by the group/ungroup button that appears when more than one product is selected.
        /// </summary>
        private Action onGroupUngroupCommand;

        /// <summary>
        /// Opens a palette chooser with the given colors and calls back with the chosen color; used
        /// when a color option has predefined colors.
        /// </summary>
        private Action<Color[], Action<Color>> onSelectColorFromListCommand;
        /// <summary>
        /// Opens a free color picker starting at the given color; used when a color option has no
        /// predefined colors.
        /// </summary>
        private Action<Color, Action<Color>> onSelectColorFromColorPickerCommand;

        private Action<Vector3> onSceneDimensionsChanged;

        /// <summary>
        /// Null or empty means the document menu is built; otherwise the product menu reads
        /// products and options from it.
        /// </summary>
        private ProductsSelectionPack selectedProducts;
        /// <summary>
        /// Every GameObject created for the current menu build is added here so the next
        /// RefreshMenuOptions can destroy them all; panel-constructor sliders remove themselves
        /// when their axis cannot be resized.
        /// </summary>
        private List<GameObject> menuControlsActive = new List<GameObject>();

        private Action<Vector2> onQuickMenuPositionChanged;
        private Action onMenuModeChangeToQuick;
        private Action onMenuModeChangeToFull;
        /// <summary>
        /// Non-null while a freshly created document has not yet been accepted; Accept clears it,
        /// which makes Cancel use the undo snapshot route instead.
        /// </summary>
        private Action onCancelNewDocument;
        /// <summary>
        /// Scene snapshot Cancel jumps back to; taken at the end of Initialize and again on every
        /// selection change that is not flagged as an after-changes callback.
        /// </summary>
        private RevisionData stateForUndo;

        /// <summary>
        /// Set once per Initialize call; every builder, the Accept and Cancel visibility, command
        /// handling, Update and Show/Hide branch on it.
        /// </summary>
        private bool currentModeIsQuickMenu;
        /// <summary>
        /// While true, Accept records an undo state but stays in full mode and keeps
        /// onCancelNewDocument.
        /// </summary>
        private bool documentRenamePopupIsOpened = false;

        /// <summary>
        /// Starts at the zero vector, so unless the quick panel sits exactly at (0,0) the first
        /// Update in quick mode reports its position once.
        /// </summary>
        private Vector2 lastKnownQuickPanelAnchoredPosition;

        /// <summary>
        /// Places this form on the options-menu UI layer of the base form system.
        /// </summary>
        public override UILayers myUILayer
        {
            get { return UILayers.OptionsMenu; }
        }

        /// <summary>
        /// Must run before any other member: RefreshMenuOptions, Update and HandleCommand rely on
        /// the buttons, callbacks and mode it sets. The returned promise is already resolved, so
        /// callers can chain on it but never wait.
        /// </summary>
        public IPromise Initialize(bool newModeIsQuickMenu, Vector2? quickMenuPosition, Action onHideButton, Action<string> onDocumentNameChanged, Action<bool> onFloorEnabledValueChanged, Action<Vector3> onSceneDimensionsChanged, Action<float> onRotationAngleChanged, Action onDeleteButton, Action onCreateDocument, Action<ProductControllerOptionBannerMulti, string> onArtboardEditorProduct, Action<LocalizationKey> onArtboardEditorDocument, Action onGroupUngroupCommand, Action<Color[], Action<Color>> onSelectColorFromListCommand, Action<Color, Action<Color>> onSelectColorFromColorPickerCommand, ToggleFocusOnSelectedProducts toggleFocusOnSelectedProducts, Action<Vector2> onQuickMenuPositionChanged, Action onMenuModeChangeToQuick, Action onMenuModeChangeToFull, Action<bool> onSetSelectionWidgetsState, Action onCancelNewDocument)
        {
            this.onHideButton = onHideButton;
            this.onDocumentNameChanged = onDocumentNameChanged;
            this.onFloorEnabledValueChanged = onFloorEnabledValueChanged;
            this.onSceneDimensionsChanged = onSceneDimensionsChanged;
            this.onRotationAngleChanged = onRotationAngleChanged;

            this.onDeleteButton = onDeleteButton;

            this.onCreateDocument = onCreateDocument;

            this.onArtboardEditorProduct = onArtboardEditorProduct;
            this.onArtboardEditorDocument = onArtboardEditorDocument;

            this.onGroupUngroupCommand = onGroupUngroupCommand;

            this.onSelectColorFromListCommand = onSelectColorFromListCommand;
            this.onSelectColorFromColorPickerCommand = onSelectColorFromColorPickerCommand;

            this.onMenuModeChangeToQuick = onMenuModeChangeToQuick;
            this.onMenuModeChangeToFull = onMenuModeChangeToFull;
            this.onQuickMenuPositionChanged = onQuickMenuPositionChanged;

            this.onCancelNewDocument = onCancelNewDocument;

            //position
            quickPanel.SetAnchor(Anchor.MiddleLeft, Defaults.OptionsMenuOffset);
            // The anchor and default offset are applied first, then a saved position, when given,
            // replaces the offset so a panel the user dragged earlier reappears where it was left.
            if (quickMenuPosition != null)
                quickPanel.anchoredPosition = quickMenuPosition.Value;

            currentModeIsQuickMenu = newModeIsQuickMenu;
            // Lets the caller switch its selection widgets to match the chosen layout before any
            // menu content is built.
            onSetSelectionWidgetsState(currentModeIsQuickMenu);

            // Exactly one of the two panels stays active; controls are parented into the active
            // one's layout group.
            if (currentModeIsQuickMenu)
            {
                quickPanel.gameObject.SetActive(true);
                fullPanel.gameObject.SetActive(false);
            }
            else
            {
                fullPanel.gameObject.SetActive(true);
                quickPanel.gameObject.SetActive(false);
            }

            // In full mode focus shifts by half the full panel's width in screen pixels, to the
            // left; for example a width of 300 at scale factor 1.5 gives an offset of (-225, 0).
            // In quick mode the same vector is passed with the focus flag false.
            toggleFocusOnSelectedProducts(!newModeIsQuickMenu, new Vector2(-fullPanel.sizeDelta.x, 0) * 0.5f * Canvas.scaleFactor, null, null);

            //buttons
            acceptButton = AddRoundButton<Controls.Accept>(Anchor.UpperLeft, 1f);
            // Accept: when the rename popup is closed, returns to quick mode and forgets the
            // new-document cancel path, so a later Cancel restores the undo snapshot instead of
            // discarding the document.
            acceptButton.Initialize(
                (callbacks) =>
                {
                    if (!documentRenamePopupIsOpened)
                    {
                        this.onMenuModeChangeToQuick();
                        this.onCancelNewDocument = null;
                    }

                    // Records the accepted state in undo history whether or not the mode changed,
                    // then keeps this form as the active one.
                    BelnoMex.Core.UndoHistory.RememberState();
                    callbacks.ProcessedAndReturnToThisForm();

                }
            );
            OKButton = acceptButton.button;

            // Cancel always returns to this form after acting, whichever branch runs.
            cancelButton = AddRoundButton<Controls.Cancel>(Anchor.LowerLeft, 1f);
            cancelButton.Initialize(
                (callbacks) =>
                {
                    // A pending new document is discarded through its own callback; no undo jump
                    // or mode switch happens here in that case.
                    if (this.onCancelNewDocument != null)
                    {
                        this.onCancelNewDocument();
                    }
                    else
                    {
                        // Rolls the whole scene back to the snapshot captured at Initialize or at
                        // the last non-after-changes selection change, then drops to quick mode.
                        BelnoMex.Core.UndoHistory.JumpToCustomState(stateForUndo);

                        this.onMenuModeChangeToQuick();

                    }
                    callbacks.ProcessedAndReturnToThisForm();
                }
            );

            // Removes controls left from an earlier Initialize on the same instance before the
            // first build.
            menuControlsActive.ForEach(x => Destroy(x));
            menuControlsActive.Clear();
            UndoHistory.RememberState(); //нам это нужно чтобы в нашу историю добавля закдку после которой можно сделать unod
            // The menu is built before stateForUndo is captured, so the snapshot is taken after
            // the undo history mark above.
            RefreshMenuOptions();
            stateForUndo = BelnoMex.Core.SceneController.GetCurrent();

            // Unsubscribing first keeps exactly one handler attached even when Initialize runs
            // more than once on the same form.
            busyStatesAggregator = Core_old.GetBusyStatesAggregator();
            busyStatesAggregator.OnBusyProgressChanged -= busyStatesAggregator_OnBusyProgressChanged;
            busyStatesAggregator.OnBusyProgressChanged += busyStatesAggregator_OnBusyProgressChanged;

            return new Deferred().Resolve();
        }

        /// <summary>
        /// Detaches from the aggregator so a destroyed form is not shown or hidden by later
        /// progress events; the null check covers a form destroyed before Initialize.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (busyStatesAggregator != null)
                busyStatesAggregator.OnBusyProgressChanged -= busyStatesAggregator_OnBusyProgressChanged;
        }

        /// <summary>
        /// In quick mode the scene controller node gets the first chance at each command, and Undo
        /// it does not take steps back one undo state here; in full mode every command goes
        /// straight to the base form.
        /// </summary>
        protected internal override void HandleCommand(InputConfig.Command command)
        {
            if (currentModeIsQuickMenu)
            {
                if (NodesController.GetExistingNode<IxvoNo.NodeSystem.Nodes.SceneController>().TryHandleCommand(command))
                    return;

                if (command == InputConfig.Command.Undo)
                {
                    UndoHistory.UndoOneStep();

                    return;
                }
            }

            base.HandleCommand(command);
        }

        /// <summary>
        /// A null progress means no busy work, so the form is shown; any numeric progress,
        /// including zero, hides it without the instant flag.
        /// </summary>
        private void busyStatesAggregator_OnBusyProgressChanged(float? progress)
        {
            if (progress == null)
                Show();
            else
                Hide(null, false);
        }

        /// <summary>
        /// Entry point for each document or selection change: stores the new selection and rebuilds
        /// the menu immediately.
        /// </summary>
        public void DocumentAndSelectedProductsChanged(ProductsSelectionPack selectedProducts, bool isCallbackAfterChanges)
        {
            this.selectedProducts = selectedProducts;
            RefreshMenuOptions();

            // When the flag is true the previous snapshot is kept, so Cancel still rolls back past
            // changes already made through this menu; otherwise the current scene becomes the new
            // Cancel target.
            if (isCallbackAfterChanges == false)
            {
                stateForUndo = BelnoMex.Core.SceneController.GetCurrent();
            }
        }

        /// <summary>
        /// Only toggles the flag read by the Accept handler; nothing is rebuilt.
        /// </summary>
        public void DocumentRenamePopupIsOpened(bool isOpened)
        {
            documentRenamePopupIsOpened = isOpened;
        }

        /// <summary>
        /// Can be called from outside this form at any time after Initialize; acceptButton and
        /// cancelButton must already exist.
        /// </summary>
        public void RefreshMenuOptions()
        {
            // Unity's overloaded equality makes a destroyed form compare equal to null, so a call
            // arriving after destruction does nothing.
            if (this == null)
                return;

            // Accept and Cancel only make sense in full mode, where changes are made against the
            // stored undo snapshot.
            acceptButton.gameObject.SetActive(currentModeIsQuickMenu == false);
            cancelButton.gameObject.SetActive(currentModeIsQuickMenu == false);

            // The list is copied and cleared before destroying so it is already empty when the
            // builders below start adding new controls; Unity's Destroy removes the objects at the
            // end of the frame.
            var menuControlsActiveTransposition = new List<GameObject>(menuControlsActive);
            menuControlsActive.Clear();
            menuControlsActiveTransposition.ForEach(x => Destroy(x));

            // Any selection with at least one product builds the product menu; a null pack or an
            // empty product list falls back to the document menu.
            if (selectedProducts != null && selectedProducts.products.Count > 0)
                RefreshMenuOptionsAsProductMenu();
            else
                RefreshMenuOptionsAsDocumentMenu();
        }

        /// <summary>
        /// Builds the document menu; in quick mode it shows a header, units, floor size and a
        /// footer, and full mode adds naming, brightness, floor view and floor extras.
        /// </summary>
        private void RefreshMenuOptionsAsDocumentMenu()
        {
            var document = stateController.CurrentDocument;
            // With no current document, the controls destroyed by RefreshMenuOptions are not
            // replaced, leaving only the Accept and Cancel buttons.
            if (document == null)
                return;

            if (currentModeIsQuickMenu)
            {
                var headerControl = InstantiateControl<Controls.Header>();
                headerControl.Initialize(onHideButton);

                // An empty or null document name shows a fixed localized label instead of a blank
                // header.
                if (string.IsNullOrEmpty(stateController.Name))
                    headerControl.SetLabel(LocalizationKey._36);
                else
                    headerControl.SetLabel(stateController.Name);
            }
            else
            {
                Localize(menuName, LocalizationKey._45);

                // Captured once per build, so the comparison in the callback below is against the
                // name shown when the menu was built, not against later renames.
                string oldDocumentName = string.IsNullOrEmpty(stateController.Name) ? string.Empty : stateController.Name;

                var inputDocumentName = InstantiateControl<Controls.TitledInput>();
                inputDocumentName.Initialize(
                    (newDocumentName) =>
                    {
                        // Rename fires only for a non-empty value that differs from the captured
                        // name; for example with a captured name of "" typing "Stage" fires, while
                        // clearing the field or retyping the same name does not.
                        if (newDocumentName.IsNonEmptyValue() == true && newDocumentName != oldDocumentName)
                            onDocumentNameChanged(newDocumentName);
                    },
                    null,
                    oldDocumentName);
                inputDocumentName.SetLabel(LocalizationKey._46);
                // Exposes the field so other code can reach the freshly built input; it is
                // replaced on each full-mode rebuild.
                DocumentNameInputField = inputDocumentName.input;
            }

            // Window parts are not created through InstantiateControl, so each one is added to
            // menuControlsActive by hand to be destroyed on the next rebuild.
            MeasurementUnitSwitcher control = AddWindowPart<MeasurementUnitSwitcher>(currentModeIsQuickMenu ? quickLayoutGroup.transform : fullLayoutGroup.transform);
            menuControlsActive.Add(control.gameObject);
            // Hands the new switcher to MetaController, which uses it for measurement-unit
            // changes.
            MetaController.SetMeasurementUnitControl(control);
            control.Show();

            var currentFloorSize = FloorController.GetFloorSize();

            //floor dimensions
            var floor = InstantiateControl<Controls.Dimensions>();
            // Floor size is edited only on X and Z and clamped to the document size limits from
            // Defaults; the unit id is read at build time, so a unit change needs a rebuild to
            // update the display.
            floor.Initialize(
                currentFloorSize,
                Defaults.DocumentMinSize,
                Defaults.DocumentMaxSize,
                AxisUsed.X | AxisUsed.Z,
                MetaController.GetMeasurementUnitId(),
                onSceneDimensionsChanged
            );
            floor.SetLabel(LocalizationKey._48);

            //brightness control
            if (currentModeIsQuickMenu == false)
            {
                // Only reached in full mode, so the slider always lands in the full layout;
                // EnvironmentController takes it over as its brightness control.
                BelnoMex.UI.WindowParts.Width270.Slider brightnessSlider = AddWindowPart<BelnoMex.UI.WindowParts.Width270.Slider>(currentModeIsQuickMenu ? quickLayoutGroup.transform : fullLayoutGroup.transform);
                menuControlsActive.Add(brightnessSlider.gameObject);
                EnvironmentController.SetBrightnessControl(brightnessSlider);
                brightnessSlider.Show();
            }

            // Fixed 15-unit gap separating the floor size and brightness block from the floor
            // toggles below.
            if (currentModeIsQuickMenu == false)
                InstantiateControl<Controls.Spacer>().Initialize(15);

            //Floor view
            if (currentModeIsQuickMenu == false)
            {
                // The toggle starts from the floor's current enabled state and reports changes
                // through onFloorEnabledValueChanged.
                bool isFloorEnabled = FloorController.GetFloorEnabled();
                var floorView = CreateToggle();
                floorView.Initialize(LocalizationKey._47, isFloorEnabled, onFloorEnabledValueChanged);
            }

            //Floor material
            if (currentModeIsQuickMenu == false && FloorController.GetFloorEnabled())
            {
                BelnoMex.UI.WindowParts.Width270.MaterialSelector floorMaterialSelector = AddWindowPart<MaterialSelector>(currentModeIsQuickMenu ? quickLayoutGroup.transform : fullLayoutGroup.transform);
                menuControlsActive.Add(floorMaterialSelector.gameObject);
                // FloorController takes over the selector so it can fill it with materials and
                // react to picks.
                FloorController.SetFloorMaterialSelector(floorMaterialSelector);
                floorMaterialSelector.Show();
            }

            //Document Artboard
            if (currentModeIsQuickMenu == false && FloorController.GetFloorEnabled())
            {
                var artboard = InstantiateControl<Controls.ArtboardButton>();
                // Pressing passes the same localization key used for the button title to the
                // document artboard callback, then lets another form take over.
                artboard.Initialize(
                    LocalizationKey.TTL_Document,
                    (callbacks) =>
                    {
                        onArtboardEditorDocument(LocalizationKey.TTL_Document);
                        callbacks.ProcessedAndOpenAnotherForm();
                    }
                );
            }

            //footer
            if (currentModeIsQuickMenu)
                InstantiateControl<Controls.SmallButtonsFooterHandler>().Init(
                    null,
                    onCreateDocument,
                    null,
                    onMenuModeChangeToFull
                );
        }

        /// <summary>
        /// Builds the product menu for the current selection: header text, artboard or group
        /// button, rotation, a shared snapping toggle for multiple products, then per-option
        /// controls for a single product and a quick-mode footer.
        /// </summary>
        private void RefreshMenuOptionsAsProductMenu()
        {
            string headerText = string.Empty;

            // Stays null in full mode; AssignProductNameToHeaderControl writes to menuName in that
            // mode, so the null header is never used.
            Controls.Header headerControl = null;
            if (currentModeIsQuickMenu)
            {
                headerControl = InstantiateControl<Controls.Header>();
                headerControl.Initialize(onHideButton);
            }

            //product name
            switch (MetaController.GetMeasurementUnit())
            {
                case MeasurementUnits.Meters:
                    {
                        Root.Root.Data.Products.GetCustomizedName(selectedProducts.products[0].BaseProductId, Common.MeasurementUnit.Meter)
                            .Done((productName) => AssignProductNameToHeaderControl(productName))
                            .Fail(ex => {
                                // A failed lookup is logged and the literal fallback text is
                                // shown, so the header is never left unset by a failure.
                                LogHelper.Collector.LogException(ex);
                                AssignProductNameToHeaderControl("product not found");
                            }
                            );
                        break;
                    }

                case MeasurementUnits.Feet:
                    {
                        Root.Root.Data.Products.GetCustomizedName(selectedProducts.products[0].BaseProductId, Common.MeasurementUnit.Feet)
                            .Done((productName) => AssignProductNameToHeaderControl(productName))
                            .Fail(ex => {
                                LogHelper.Collector.LogException(ex);
                                AssignProductNameToHeaderControl("product not found");
                            }
                            );
                        break;                        
                    }
                default:
                    {
                        Root.Root.Data.Products.GetById(selectedProducts.products[0].BaseProductId)
                        .Done(productInfo => AssignProductNameToHeaderControl(productInfo.name))
                        .Fail(ex => {
                            LogHelper.Collector.LogException(ex);
                            AssignProductNameToHeaderControl("product not found");
                        }
                        );

                        break;
                    }
            }
            

            // Local function shared by all three lookups; writes into headerText, which the
            // artboard callback below captures and reads only when pressed.
            void AssignProductNameToHeaderControl(string productName)
            {
                headerText = productName;

                // Extra products are shown as a count; for example three selected products named
                // "Chair" give "Chair (+2)".
                if (selectedProducts != null && selectedProducts.products.Count > 1)
                    headerText += $" (+{selectedProducts.products.Count - 1})";

                if (currentModeIsQuickMenu)
                    headerControl.SetLabel(headerText);
                else
                    menuName.text = headerText;
            }

            //artboard banner
            if (selectedProducts.products.Count == 1)
            {
                // Takes the first banner option of the single product; the loop further down skips
                // banner options because this button covers them.
                var artboardOption = (ProductControllerOptionBannerMulti)selectedProducts.options.Find(x => x is ProductControllerOptionBannerMulti);

                Action<ButtonProcessResultCallbacks> onPressCallback = null;
                // When no banner option exists, the callback stays null and the button is still
                // created, only without a press action.
                if (artboardOption)
                    onPressCallback = (callbacks) =>
                    {
                        onArtboardEditorProduct(artboardOption, headerText);
                        callbacks.ProcessedAndOpenAnotherForm();
                    };

                var button = InstantiateControl<Controls.ArtboardButton>();
                button.Initialize(new LocalizationKeyKeeper(LocalizationKey.TTL_Banner), onPressCallback);
            }
            else
            {
                var button = InstantiateControl<Controls.SimpleButton>();
                button.Initialize(
                    (callbacks) =>
                    {
                        onGroupUngroupCommand();
                        callbacks.ProcessedAndReturnToThisForm();
                    }
                );
                // The label depends on whether every selected product already belongs to one
                // group, choosing between two localized labels.
                if (selectedProducts.productsBelongToSingleGroup)
                    button.SetLabel(LocalizationKey._49);
                else
                    button.SetLabel(LocalizationKey._50);
            }

            //rotation control
            var rotationEuler = selectedProducts.products[0].Rotation;
            var rotation = InstantiateControl<Controls.RotationHandler>();
            rotation.Init(
                rotationEuler,
                (r) => onRotationAngleChanged(r)
            );
           

            //grid size
            if (selectedProducts.products.Count > 1 && currentModeIsQuickMenu == false)
            {
                var firstSnappingSwitcher = selectedProducts.options.Find(x => x is ISnappingSwitcher) as ISnappingSwitcher;
                if (firstSnappingSwitcher != null)
                {
                    // The toggle is created now so its layout position is fixed, and filled in
                    // once the first switcher reports its value is set.
                    var optionToggle = CreateToggle();
                    (firstSnappingSwitcher as ProductControllerOptionBase).ExecuteWhenValueSetted(
                        () =>
                        {
                            // Skips setup when a later rebuild has already destroyed the toggle.
                            if (optionToggle)
                                optionToggle.Initialize(firstSnappingSwitcher.GetLocalization(), firstSnappingSwitcher.ValueBool,
                                    newValue =>
                                    {
                                        // Writes the new value to every snapping switcher in the
                                        // selection; for example switching on with three products
                                        // that each have one sets all three to true.
                                        foreach (var option in selectedProducts.options)
                                        {
                                            if (option is ISnappingSwitcher)
                                                (option as ISnappingSwitcher).ValueBool = newValue;
                                        }
                                    }
                            );
                        }
                    );
                }
            }

            // Per-option controls are built only for a single selected product.
            if (selectedProducts.products.Count == 1)
            {
                foreach (var option in selectedProducts.options)
                {
                    // In quick mode only resizable options get controls; full mode shows every
                    // option type handled below.
                    if (currentModeIsQuickMenu == false || option is IResizable)
                    {

                        // Each branch creates its control immediately, keeping controls in option
                        // order, and fills it once the option reports a set value; the control
                        // checks guard against a rebuild that destroyed it in between.
                        if (option is ProductControllerOptionColor)
                        {
                            ProductOptionColor control = InstantiateControl<Controls.ProductOptionColor>();

                            option.ExecuteWhenValueSetted(
                                () =>
                                {
                                    if (control)
                                    {
                                        var optionColor = (ProductControllerOptionColor)option;
                                        var color = optionColor.ValueColor;

                                        control.Initialize(
                                            color,
                                            () =>
                                            {
                                                // Writes the chosen color to the option and
                                                // refreshes the swatch, whichever chooser produced
                                                // it.
                                                Action<Color> callback =
                                                (newValue) =>
                                                {
                                                    optionColor.ValueColor = newValue;
                                                    control.SetValue(newValue);
                                                };

                                                // A non-empty predefined list limits the choice to a
                                                // palette; an empty list opens the free picker
                                                // starting at the current color.
                                                if (optionColor.PredefinedColors.Length != 0)
                                                onSelectColorFromListCommand(
                                                    optionColor.PredefinedColors,
                                                    callback
                                                );
                                            else
                                                onSelectColorFromColorPickerCommand(
                                                    optionColor.ValueColor,
                                                    callback
                                                );
                                        }
                                    );
                                    // Labels the swatch with the option's own name key.
                                    control.SetLabel(optionColor.NameKey);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionGeometrySwitcher)
                    {
                        var optionToggle = CreateToggle();

                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (optionToggle)
                                {
                                    var optionGeometrySwitcher = (ProductControllerOptionGeometrySwitcher)option;
                                    var value = optionGeometrySwitcher.ValueBool;

                                    // The toggle writes straight into the geometry switcher; the
                                    // option itself applies the change.
                                    optionToggle.Initialize(optionGeometrySwitcher.NameKey, value, newValue => optionGeometrySwitcher.ValueBool = newValue);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionSizer)
                    {
                        var optionDimensions = InstantiateControl<Controls.Dimensions>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (optionDimensions)
                                {
                                    var optionSizer = (ProductControllerOptionSizer)option;
                                    var size = optionSizer.ValueVector3Size;

                                    // Size is clamped to the resizable-product limits and only the
                                    // axes the option allows are editable; each edit writes the
                                    // whole new size vector back.
                                    optionDimensions.Initialize(
                                        size,
                                        Defaults.ResizeableProductMinSize,
                                        Defaults.ResizeableProductMaxSize,
                                        optionSizer.AxisAllowedToScale,
                                        MetaController.GetMeasurementUnitId(),
                                        newSize => optionSizer.ValueVector3Size = newSize) ;

                                    optionDimensions.SetLabel(optionSizer.NameKey);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionPartialSizer)
                    {
                        var optionDimensions = InstantiateControl<Controls.Dimensions>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (optionDimensions)
                                {
                                    var optionSizer = (ProductControllerOptionPartialSizer)option;
                                    var size = optionSizer.ValueVector3Size;

                                    // Same dimension editing as the full sizer, using the partial
                                    // sizer's own allowed axes.
                                    optionDimensions.Initialize(
                                        size,
                                        Defaults.ResizeableProductMinSize,
                                        Defaults.ResizeableProductMaxSize,
                                        optionSizer.AxisAllowedToScale,
                                        MetaController.GetMeasurementUnitId(),
                                        newSize => optionSizer.ValueVector3Size = newSize);

                                    optionDimensions.SetLabel(optionSizer.NameKey);

                                }
                            }
                        );
                    }
                    else if (option is ISnappingSwitcher)
                    {
                        var optionToggle = CreateToggle();

                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (optionToggle)
                                {
                                    var snappingSwitcher = (ISnappingSwitcher)option;
                                    var value = snappingSwitcher.ValueBool;

                                    // Single-product snapping toggle, labeled by the switcher's
                                    // own localization rather than a name key.
                                    optionToggle.Initialize(snappingSwitcher.GetLocalization(), value, newValue => snappingSwitcher.ValueBool = newValue);

                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionThingsJumpOnMeSwitcher)
                    {
                        var optionToggle = CreateToggle();

                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (optionToggle)
                                {
                                    var optionStackingSwitcher = (ProductControllerOptionThingsJumpOnMeSwitcher)option;
                                    var value = optionStackingSwitcher.ValueBool;

                                    // Toggle for whether other products may be stacked on this
                                    // one, labeled with a fixed key.
                                    optionToggle.Initialize(LocalizationKey.CanHostOtherProducts, value, newValue => optionStackingSwitcher.ValueBool = newValue);

                                }

                            }
                        );
                    }
                    else if (option is ProductControllerOptionIJumpOnThingsSwitcher)
                    {
                        var optionToggle = CreateToggle();

                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (optionToggle)
                                {
                                    var optionStackingSwitcher = (ProductControllerOptionIJumpOnThingsSwitcher)option;
                                    var value = optionStackingSwitcher.ValueBool;

                                    // Toggle for whether this product may be placed on others,
                                    // labeled with a fixed key.
                                    optionToggle.Initialize(LocalizationKey.PlaceableOnOtherProducts, value, newValue => optionStackingSwitcher.ValueBool = newValue);

                                }

                            }
                        );
                    }
                    else if (option is ProductControllerOptionOptions)
                    {
                        var control = InstantiateControl<Controls.SimpleButtonTripleValue>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (control)
                                {
                                    var optionSelector = (ProductControllerOptionOptions)option;

                                    // Pressing opens a popup listing the option's items with the
                                    // current one marked; picking sets the option and relabels
                                    // this button, cancelling just returns to this form.
                                    control.Initialize(
                                        callbacks => UIController.Show<OptionsListPopup>(win =>
                                        {
                                            win.Init(optionSelector.GetListOfItems());
                                            win.SetCurrentOption(optionSelector.ValueTextKey.GetLocalizationKey());

                                            win.OnOptionSelected += selectedOption =>
                                            {
                                                optionSelector.ValueTextKey = selectedOption.nameKey;
                                                control.SetKeyColonKey(optionSelector.NameKey, optionSelector.ValueTextKey);
                                                callbacks.ProcessedAndReturnToThisForm();
                                            };

                                            win.OnOptionSelectCancelled += () => callbacks.ProcessedAndReturnToThisForm();
                                        }),
                                        true);



                                    // Initial label pairs the option's name with its current
                                    // value.
                                    control.SetKeyColonKey(optionSelector.NameKey, optionSelector.ValueTextKey);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionMaterialSwitcher)
                    {
                        var control = InstantiateControl<Controls.SimpleButtonTripleValue>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (control)
                                {
                                    var optionSelector = (ProductControllerOptionMaterialSwitcher)option;
                                    // Value captured at build time for the initial label below;
                                    // the popup itself rereads the live value each time it opens.
                                    LocalizationKeyKeeper currentOptionSelected = optionSelector.ValueTextKey;
                                    
                                    control.Initialize(
                                        callbacks => UIController.Show<OptionsListPopup>(win =>
                                        {
                                            win.Init(optionSelector.GetListOfItems());
                                            win.SetCurrentOption(optionSelector.ValueTextKey.GetLocalizationKey());
                                            win.OnOptionSelected += selectedOption =>
                                            {
                                                optionSelector.ValueTextKey = selectedOption.nameKey;
                                                control.SetKeyColonKey(optionSelector.NameKey, optionSelector.ValueTextKey);
                                                callbacks.ProcessedAndReturnToThisForm();
                                            };

                                            win.OnOptionSelectCancelled += () => callbacks.ProcessedAndReturnToThisForm();
                                        }),
                                        true);

                                    // Later changes from the popup relabel the button directly, so
                                    // this captured value is used only once.
                                    control.SetKeyColonKey(optionSelector.NameKey, currentOptionSelected);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionBannerMulti)
                    {
                        //handled by the artboard button above
                    }
                    else if (option is ProductControllerOptionAnimation)
                    {
                        // Animation position is shown as a percentage of the option's normalized
                        // value and written back on each slider change.
                        var sliderControl = InstantiateControl<Controls.SliderControl>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (sliderControl)
                                {
                                    var optionAnimation = (ProductControllerOptionAnimation)option;
                                    float currentValue = optionAnimation.ValueNormalized;

                                    sliderControl.Init(
                                        currentValue,
                                        Controls.SliderControl.SliderControlModes.Percents,
                                        MetaController.GetMeasurementUnitId(),
                                        (value) => optionAnimation.ValueNormalized = value
                                    );

                                    sliderControl.SetLabel(optionAnimation.NameKey);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionDiscreteAnimation)
                    {
                        var sliderControl = InstantiateControl<Controls.SliderControl>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (sliderControl)
                                {
                                    var optionAnimation = (ProductControllerOptionDiscreteAnimation)option;
                                    int currentIndex = optionAnimation.StepIndex;

                                    // Slider runs from 0 to MaxValue in steps of 1 and starts at
                                    // the current step index.
                                    sliderControl.Init(
                                        currentIndex,
                                        optionAnimation.SliderMode,
                                        MetaController.GetMeasurementUnitId(),
                                        (value) =>
                                        {
                                            // The slider value is rounded to a step, for example
                                            // 2.6 becomes step 3, and the displayed text is
                                            // replaced by the option's text for that step.
                                            optionAnimation.StepIndex = Mathf.RoundToInt(value);
                                            sliderControl.OverrideDisplayValue(optionAnimation.GetDisplayValueForCurrentIndex());
                                        },
                                        0,
                                        optionAnimation.MaxValue,
                                        1
                                    );

                                    sliderControl.SetLabel(optionAnimation.NameKey);
                                    // Applies the step text once at build, since Init alone would
                                    // show the raw index.
                                    sliderControl.OverrideDisplayValue(optionAnimation.GetDisplayValueForCurrentIndex());
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionMover)
                    {
                        var sliderControl = InstantiateControl<Controls.SliderControl>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (sliderControl)
                                {
                                    var optionMover = (ProductControllerOptionMover)option;
                                    var currentValue = optionMover.ValueFloat;

                                    // Mover slider uses the option's own display mode and bounds
                                    // and writes a float on each change.
                                    sliderControl.Init(
                                        currentValue,
                                        optionMover.SliderMode,
                                        MetaController.GetMeasurementUnitId(),
                                        (value) => optionMover.ValueFloat = value,
                                        optionMover.MinValue,
                                        optionMover.MaxValue
                                    );

                                    sliderControl.SetLabel(optionMover.NameKey);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionTransformShifter)
                    {
                        var sliderControl = InstantiateControl<Controls.SliderControl>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (sliderControl)
                                {
                                    var optionTransformShifter = (ProductControllerOptionTransformShifter)option;
                                    var currentValue = optionTransformShifter.ValueNumeric;

                                    // Shift value is shown in length units and bounded by the
                                    // option's own min and max.
                                    sliderControl.Init(
                                        currentValue,
                                        Controls.SliderControl.SliderControlModes.Units,
                                        MetaController.GetMeasurementUnitId(),
                                        (value) => optionTransformShifter.ValueNumeric = value,
                                        optionTransformShifter.MinValue,
                                        optionTransformShifter.MaxValue
                                    );

                                    sliderControl.SetLabel(optionTransformShifter.NameKey);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionBendedMesh)
                    {
                        var sliderControl = InstantiateControl<Controls.SliderControl>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (sliderControl)
                                {
                                    var optionBendedMesh = (ProductControllerOptionBendedMesh)option;
                                    var currentValue = optionBendedMesh.BendValue;

                                    // Bend is edited in degrees with the option's own bounds and
                                    // step size.
                                    sliderControl.Init(
                                        currentValue,
                                        Controls.SliderControl.SliderControlModes.Degrees,
                                        MetaController.GetMeasurementUnitId(),
                                        (value) => optionBendedMesh.BendValue = value,
                                        optionBendedMesh.MinValue,
                                        optionBendedMesh.MaxValue,
                                        optionBendedMesh.StepValue
                                    );

                                    sliderControl.SetLabel(optionBendedMesh.NameKey);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionBendedMeshWithTubes)
                    {
                        var sliderControlBend = InstantiateControl<Controls.SliderControl>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (sliderControlBend)
                                {
                                    var optionBendedMesh = (ProductControllerOptionBendedMeshWithTubes)option;
                                    var currentValue = optionBendedMesh.BendValue;

                                    // Same degree-based bend slider as above, for the tube variant
                                    // of the bent mesh.
                                    sliderControlBend.Init(
                                        currentValue,
                                        Controls.SliderControl.SliderControlModes.Degrees,
                                        MetaController.GetMeasurementUnitId(),
                                        (value) => optionBendedMesh.BendValue = value,
                                        optionBendedMesh.MinValue,
                                        optionBendedMesh.MaxValue,
                                        optionBendedMesh.StepValue
                                    );

                                    sliderControlBend.SetLabel(optionBendedMesh.NameKey);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionTrussConstructor4Supports)
                    {
                        var optionDimensions = InstantiateControl<Controls.Dimensions>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (optionDimensions)
                                {
                                    var optionFrameworkConstructor = (ProductControllerOptionTrussConstructor4Supports)option;
                                    var size = optionFrameworkConstructor.ValueVector3Size;

                                    // Truss constructor dimensions use the same resizable-product
                                    // limits and the option's allowed axes as the plain sizer.
                                    optionDimensions.Initialize(
                                        size,
                                        Defaults.ResizeableProductMinSize,
                                        Defaults.ResizeableProductMaxSize,
                                        optionFrameworkConstructor.AxisAllowedToScale,
                                        MetaController.GetMeasurementUnitId(),
                                        newSize => optionFrameworkConstructor.ValueVector3Size = newSize);

                                    optionDimensions.SetLabel(optionFrameworkConstructor.NameKey);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionTrussConstructor2Supports)
                    {
                        var optionDimensions = InstantiateControl<Controls.Dimensions>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (optionDimensions)
                                {
                                    var optionFrameworkConstructor = (ProductControllerOptionTrussConstructor2Supports)option;
                                    var size = optionFrameworkConstructor.ValueVector3Size;

                                    // Two-support truss variant, edited the same way as the
                                    // four-support one.
                                    optionDimensions.Initialize(
                                        size,
                                        Defaults.ResizeableProductMinSize,
                                        Defaults.ResizeableProductMaxSize,
                                        optionFrameworkConstructor.AxisAllowedToScale,
                                        MetaController.GetMeasurementUnitId(),
                                        newSize => optionFrameworkConstructor.ValueVector3Size = newSize);

                                    optionDimensions.SetLabel(optionFrameworkConstructor.NameKey);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionTrussConstructorSupport)
                    {
                        var optionDimensions = InstantiateControl<Controls.Dimensions>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (optionDimensions)
                                {
                                    var optionFrameworkConstructor = (ProductControllerOptionTrussConstructorSupport)option;
                                    var size = optionFrameworkConstructor.ValueVector3Size;

                                    // Single-support truss variant, edited the same way as the
                                    // other truss constructors.
                                    optionDimensions.Initialize(
                                        size,
                                        Defaults.ResizeableProductMinSize,
                                        Defaults.ResizeableProductMaxSize,
                                        optionFrameworkConstructor.AxisAllowedToScale,
                                        MetaController.GetMeasurementUnitId(),
                                        newSize => optionFrameworkConstructor.ValueVector3Size = newSize);

                                    optionDimensions.SetLabel(optionFrameworkConstructor.NameKey);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionTrussConstructorHorizontal)
                    {
                        var optionDimensions = InstantiateControl<Controls.Dimensions>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (optionDimensions)
                                {
                                    var optionFrameworkConstructor = (ProductControllerOptionTrussConstructorHorizontal)option;
                                    var size = optionFrameworkConstructor.ValueVector3Size;

                                    // Horizontal truss variant, edited the same way as the other
                                    // truss constructors.
                                    optionDimensions.Initialize(
                                        size,
                                        Defaults.ResizeableProductMinSize,
                                        Defaults.ResizeableProductMaxSize,
                                        optionFrameworkConstructor.AxisAllowedToScale,
                                        MetaController.GetMeasurementUnitId(),
                                        newSize => optionFrameworkConstructor.ValueVector3Size = newSize);

                                    optionDimensions.SetLabel(optionFrameworkConstructor.NameKey);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionPanelConstructor)
                    {
                        // Both sliders are created up front so they keep their place in the
                        // layout; one is removed later if its axis cannot be resized.
                        var sliderControlX = InstantiateControl<Controls.SliderControl>();
                        var sliderControlY = InstantiateControl<Controls.SliderControl>();

                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                // Both sliders must still exist; if either was destroyed by a
                                // rebuild, neither is set up.
                                if (sliderControlX && sliderControlY)
                                {
                                    var optionPanelConstructor = (ProductControllerOptionPanelConstructor)option;
                                    var currentElementsCount = optionPanelConstructor.ValueVector3ElementsCount;

                                    //constructor sliders
                                    if (optionPanelConstructor.AxisXSettings.Resize)
                                    {
                                        // X counts whole elements from 1 up to the axis maximum in
                                        // steps of 1.
                                        sliderControlX.Init(
                                            currentElementsCount.x,
                                            Controls.SliderControl.SliderControlModes.Numbers,
                                            MetaController.GetMeasurementUnitId(),
                                            (value) =>
                                            {
                                                // Rereads the current counts so only X changes; for
                                                // example counts (4, 2, 0) with X set to 5 become
                                                // (5, 2, 0).
                                                var newElements = optionPanelConstructor.ValueVector3ElementsCount;
                                                newElements.x = value;
                                                optionPanelConstructor.ValueVector3ElementsCount = newElements;
                                            },
                                            1,
                                            optionPanelConstructor.AxisXSettings.MaxSize,
                                            1
                                        );
                                        sliderControlX.SetLabel(optionPanelConstructor.AxisXSettings.NameKey);
                                    }
                                    else
                                    {
                                        // An axis that cannot be resized loses its slider;
                                        // removing it from the list first keeps the next rebuild
                                        // from destroying it a second time.
                                        this.menuControlsActive.Remove(sliderControlX.gameObject);
                                        GameObject.Destroy(sliderControlX.gameObject);
                                    }

                                    if (optionPanelConstructor.AxisYSettings.Resize)
                                    {
                                        // Y runs from 0.5 up to the axis maximum in steps of 0.5,
                                        // so half-element counts are allowed.
                                        sliderControlY.Init(
                                            currentElementsCount.y,
                                            Controls.SliderControl.SliderControlModes.Numbers,
                                            MetaController.GetMeasurementUnitId(),
                                            (value) =>
                                            {
                                                // Only Y changes; for example counts (4, 2, 0) with
                                                // Y set to 2.5 become (4, 2.5, 0).
                                                var newElements = optionPanelConstructor.ValueVector3ElementsCount;
                                                newElements.y = value;
                                                optionPanelConstructor.ValueVector3ElementsCount = newElements;
                                            },
                                            0.5f,
                                            optionPanelConstructor.AxisYSettings.MaxSize,
                                            0.5f
                                        );
                                        sliderControlY.SetLabel(optionPanelConstructor.AxisYSettings.NameKey);
                                    }
                                    else
                                    {
                                        this.menuControlsActive.Remove(sliderControlY.gameObject);
                                        GameObject.Destroy(sliderControlY.gameObject);
                                    }
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionPanelCurvedConstructor)
                    {
                        var sliderControlX = InstantiateControl<Controls.SliderControl>();
                        var sliderControlY = InstantiateControl<Controls.SliderControl>();
                        option.ExecuteWhenValueSetted(
                            () =>
                            {
                                if (sliderControlX && sliderControlY)
                                {
                                    // Curved panels always show both sliders, with no per-axis
                                    // resize check.
                                    var optionPanelConstructor = (ProductControllerOptionPanelCurvedConstructor)option;
                                    var currentElementsCount = optionPanelConstructor.ValueVector3ElementsCount;

                                    //constructor sliders
                                    sliderControlX.Init(
                                        currentElementsCount.x,
                                        Controls.SliderControl.SliderControlModes.Numbers,
                                        MetaController.GetMeasurementUnitId(),
                                        (value) =>
                                        {
                                            // Same X update as the flat panel: whole steps from 1,
                                            // other components kept.
                                            var newElements = optionPanelConstructor.ValueVector3ElementsCount;
                                            newElements.x = value;
                                            optionPanelConstructor.ValueVector3ElementsCount = newElements;
                                        },
                                        1,
                                        optionPanelConstructor.AxisXSettings.MaxSize,
                                        1
                                    );
                                    sliderControlX.SetLabel(optionPanelConstructor.AxisXSettings.NameKey);

                                    sliderControlY.Init(
                                        currentElementsCount.y,
                                        Controls.SliderControl.SliderControlModes.Numbers,
                                        MetaController.GetMeasurementUnitId(),
                                        (value) =>
                                        {
                                            // Same Y update as the flat panel: half steps from
                                            // 0.5, other components kept.
                                            var newElements = optionPanelConstructor.ValueVector3ElementsCount;
                                            newElements.y = value;
                                            optionPanelConstructor.ValueVector3ElementsCount = newElements;
                                        },
                                        0.5f,
                                        optionPanelConstructor.AxisYSettings.MaxSize,
                                        0.5f
                                    );
                                    sliderControlY.SetLabel(optionPanelConstructor.AxisYSettings.NameKey);
                                }
                            }
                        );
                    }
                    else if (option is ProductControllerOptionBoxMeshGenerator)
                    {
                    }
                    else
                    {
                        // Any option type not matched above is reported in the Unity log and gets
                        // no control.
                        UnityEngine.Debug.LogError($"type {option.GetType()} is not recognized as product option");
                    }
                    }
                }
                //end of foreach
            }

            // Quick-mode product footer: delete and switch-to-full actions, with the other two
            // slots left empty.
            if (currentModeIsQuickMenu)
            {
                InstantiateControl<Controls.SmallButtonsFooterHandler>().Init(
                    onDeleteButton,
                    null,
                    null,
                    onMenuModeChangeToFull
                );
            }
        }

        /// <summary>
        /// Creates a toggle in the active layout and tracks it so the next rebuild destroys it.
        /// </summary>
        private ToggleIxvoNo CreateToggle()
        {
            var optionToggle = ToggleIxvoNo.CreateVerticalLayoutGreenBackground(currentModeIsQuickMenu ? quickLayoutGroup.transform : fullLayoutGroup.transform);
            menuControlsActive.Add(optionToggle.gameObject);
            return optionToggle;
        }

        /// <summary>
        /// Every base control built by the menu goes through here, so it lands in the active layout
        /// and is destroyed on the next rebuild.
        /// </summary>
        private T InstantiateControl<T>() where T : Controls.Base
        {
            var control = InstantiateControl<T>(currentModeIsQuickMenu ? quickLayoutGroup.transform : fullLayoutGroup.transform);
            menuControlsActive.Add(control.gameObject);
            return control;
        }

        /// <summary>
        /// Polls the quick panel each frame and reports only actual position changes, so dragging
        /// produces one callback per frame that moved it.
        /// </summary>
        private void Update()
        {
            if (currentModeIsQuickMenu)
            {
                var quickPanelAnchoredPosition = quickPanel.anchoredPosition;
                if (lastKnownQuickPanelAnchoredPosition != quickPanelAnchoredPosition)
                {
                    onQuickMenuPositionChanged(quickPanel.anchoredPosition);
                    lastKnownQuickPanelAnchoredPosition = quickPanelAnchoredPosition;
                }
            }
        }

        /// <summary>
        /// Full mode also slides the full panel in as a right panel; quick mode relies on the base
        /// form alone.
        /// </summary>
        public override void Show(Action onComplete = null)
        {
            base.Show(onComplete);

            if (currentModeIsQuickMenu == false)
                ShowRightPanel(fullPanel);
        }

        /// <summary>
        /// Full mode also slides the full panel out, honoring the instant flag; busy-state hiding
        /// uses the non-instant path.
        /// </summary>
        public override void Hide(Action onComplete = null, bool instant = false)
        {
            base.Hide(onComplete, instant);

            if (currentModeIsQuickMenu == false)
                HideRightPanel(fullPanel, instant);
        }
    }
}
