/*
 * Runs the application's UI: it creates, orders, shows and destroys uGUI forms, and it connects
 * each form's button callbacks to the document, login, team, account and settings workflows. A
 * form is loaded by type and initialized through a promise, then shown on top of any earlier
 * instance of the same type, which is closed only after the new one has finished showing. Closing
 * forms move to their own list until their hide animation ends and are then destroyed. Callers use
 * that list to wait for a clean screen before opening the next form. Scene-side work goes only
 * through the public delegate properties, which the owning code assigns, and through the StateNode
 * handed in by ApplyStateController. Selection, view mode, product filters and the quick-menu
 * position are kept in fields so that forms created later start from the last known state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IxvoNo.API.Enums;
using IxvoNo.Common;
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Configuration;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Localization;
using IxvoNo.Extensions;
using IxvoNo.Interfaces;
using IxvoNo.Localization;
using IxvoNo.Network;
using IxvoNo.RootInterfaces;
using IxvoNo.SceneControllers;
using IxvoNo.uGUIForms;
using IxvoNo.UI.Common;
using IxvoNo.UI.Forms;
using IxvoNo.Utility;
using static BelnoMex.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityExtensions.NodeSystem;
using IxvoNo.Data;
using IxvoNo.Root;
using TeamsList = IxvoNo.uGUIForms.TeamsList;
using ProductsList = IxvoNo.uGUIForms.ProductsList;

namespace IxvoNo.NodeSystem.Nodes
{
    public class UI : NodeBase, IUIRoot
    {
        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public event Action OnSplashScreenAnimationCompleted = delegate { };
        public event Action OnSplashScreenHide = delegate { };
        public event Action OnOptionsMenuStateChanged = delegate { };

        /// <summary>
        /// Forms opened through ShowForm, in the order they were added, so the last entry is the
        /// most recently shown form; a form leaves this list as soon as CloseForm starts hiding it.
        /// </summary>
        private List<uGUIForms.Base> currentlyInstantiatedForms = new List<uGUIForms.Base>();
        /// <summary>
        /// Forms whose hide animation is still running; WaitForClosingFormsAndRun polls this list
        /// until it is empty before it runs its continuation.
        /// </summary>
        private List<uGUIForms.Base> currentlyClosingForms = new List<uGUIForms.Base>();
        private StateNode StateController;
        private IServerConnector serverConnector;
        /// <summary>
        /// Main-menu section that is highlighted when MainMenu opens and that ShowMenuMode returns
        /// to when the menu background is clicked; each list or document form sets it when it is
        /// shown.
        /// </summary>
        private IxvoNo.uGUIForms.MainMenu.Mode currentMenuMode = IxvoNo.uGUIForms.MainMenu.Mode.Document;
        /// <summary>
        /// Null until the user moves the quick menu; after that, each new OptionsMenu opens at the
        /// last reported position.
        /// </summary>
        private Vector2? quickMenuPosition = null;
        /// <summary>
        /// Camera mode that the Document form restores when it is reopened without an explicit
        /// mode; the perspective switch button updates it.
        /// </summary>
        private IxvoNo.DTS.Enums.DocumentViewMode currentViewMode = DocumentViewMode.Actual;
        /// <summary>
        /// Filters remembered between openings of the products list, so reopening it shows the same
        /// category and name filter.
        /// </summary>
        private string productListCategoryFilter;
        private string productListNameFilter;
        /// <summary>
        /// Last selection reported by SelectedProductsChanged; new Document and OptionsMenu forms
        /// replay it after they initialize, and it is cleared whenever the open document changes or
        /// closes.
        /// </summary>
        private ProductsSelectionPack productsSelectedCache;
        /// <summary>
        /// Start of the current autosave period, compared in Update; saves, reloads and closing the
        /// document all reset it, so any of these postpones the next autosave.
        /// </summary>
        private DateTime lastDocumentSaveTimeUTC = DateTime.UtcNow;
        /// <summary>
        /// Set from the cached TestTools settings in Initialize; when true, DebugLog writes form
        /// lifecycle messages to the Unity console.
        /// </summary>
        private bool debugUI = false;
        /// <summary>
        /// Created lazily by GetRootTransformForUIForms and reused for later calls.
        /// </summary>
        private RootForForms rootForForms;

        /// <summary>
        /// True while an OptionsMenu is in currentlyInstantiatedForms; it is recomputed after every
        /// form is shown or destroyed, and OnOptionsMenuStateChanged is raised each time, even when
        /// the value stays the same.
        /// </summary>
        public bool OptionsMenuOpenedState { get; private set; }

        private void DebugLog(string msg)
        {
            if (debugUI)
            {
                Debug.Log(msg);
            }
        }


        /// <summary>
        /// The delegate properties below are assigned by the owning code and are mostly write-only
        /// from outside. They are invoked without null checks, so a workflow that reaches an
        /// unassigned one throws a NullReferenceException.
        /// </summary>
        public Action<Guid> onDocumentOpened { get; set; }
        public Action onNullDocumentOpened { private get; set; }
        public Action onDocumentPropertiesChanged { private get; set; }
        public Action onCloseDocument { private get; set; }
        public Action<Guid, System.Action<ServerError, Guid?>> onSaveDocument { private get; set; }
        public Action<DocumentViewMode> onSceneViewModeChanged { private get; set; }
        public Action<Guid, float, bool> onProductPlacedOnScene { private get; set; }
        public Action<PointerEventTypes, PointerEventData> onInputEvent { private get; set; }
        public Action<float?, float?> onSelectedProductRotationChanged { private get; set; }
        public Action<PointerEventData> onCopySelectedGroup { private get; set; }
        public Action onDeleteSelectedProducts { private get; set; }
        public Action<int> onGroupDraggableButtonTouch { private get; set; }
        public Action onGroupUngroupCommand { private get; set; }
        /// <summary>
        /// Handed unchanged to the Document form when it is created.
        /// </summary>
        public Func<Vector3, Vector2, Vector2, Vector2> worldToScreenTranslator { private get; set; }
        public Func<Vector2, Vector3> screenToWorldTranslator { private get; set; }
        public ToggleFocusOnSelectedProducts toggleFocusOnSelectedProducts { private get; set; }
        public Action<bool> onSetSelectionWidgetsState { get; set; }
        public Action<bool> onScreenshotModeChanged { get; set; }

        /// <summary>
        /// Second registry, for form components that register themselves through RegisterForm; it
        /// is kept sorted by myUILayer and is also searched by ExecuteOnFormIfExists and
        /// ExecuteOnFormWhenItAppears.
        /// </summary>
        private List<IxvoNo.UI.Forms.Base> instantiatedForms = new List<IxvoNo.UI.Forms.Base>();


        public Action onRemoveSelection { private get; set; }
        public Action<Canvas> onCanvasNeedsCamera { private get; set; }
        public Action<Action<ProductControllerOptionBannerMulti>> onSceneFloorArtboardNeeded { private get; set; }

        private bool _isPdfBusy = false;

        /// <summary>
        /// Tracks whether a PDF job is running and pushes the flag to an open Document form; a
        /// Document created later receives the current value when its initialization completes.
        /// </summary>
        public bool IsPdfBusy
        {
            get => _isPdfBusy;
            set
            {
                // Skips repeated assignments so that the open form is only touched when the flag
                // really flips.
                if (_isPdfBusy == value) return;
                _isPdfBusy = value;
                ExecuteOnFormIfExists<uGUIForms.Document>(f => f.IsPdfBusy = _isPdfBusy);
            }
        }

        public Action onStartSelfTest { private get; set; }

        public Action<Action<LocalizationKey>, Action<Guid, Texture2D>> onImageUploadRequest { private get; set; }

        /// <summary>
        /// Readiness flags: each entry becomes true once ApplyStateController has stored the
        /// StateNode on this node and on the two form base classes.
        /// </summary>
        protected override bool[] EverythingIsReadyForInit()
        {
            return new bool[]
            {
                StateController != null,
                uGUIForms.Base.stateController != null,
                uGUIForms.Controls.Base.stateController != null,
            };
        }

        /// <summary>
        /// Connects to the server connector, the authentication and the input manager, and creates
        /// the busy indicator at start-up. OnDestroy removes the same three handlers.
        /// </summary>
        protected override void Initialize()
        {
            serverConnector = Root.Root.ServerConnector;
            serverConnector.NewMailAvailable.OnValueChanged += NewMailAvailable_OnValueChanged;
            Root.Root.Profile.Authentication.OnAutoLoginFailed += AutoLoginFailed;

            // create permanent ui forms
            uGUI_BusyIndicator();
            // The debug flag is read only when TestTools settings exist in the local cache;
            // otherwise debugUI stays false.
            if (Root.Root.LocalCache.Typed.TryLoad(out TestTools testToolsSettings))
            {
                debugUI = testToolsSettings.debugUI;
            }
            Root.Root.InputManager.OnCommand += HandleCommand;
        }


        /// <summary>
        /// Removes each handler that Initialize added, so a destroyed node receives no more mail,
        /// auto-login or input callbacks.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            serverConnector.NewMailAvailable.OnValueChanged -= NewMailAvailable_OnValueChanged;
            Root.Root.Profile.Authentication.OnAutoLoginFailed -= AutoLoginFailed;
            Root.Root.InputManager.OnCommand -= HandleCommand;
        }

        /// <summary>
        /// Subscribes to data-bank and profile changes and forwards each one to the matching list
        /// or menu form, but only if that form is open at that moment. Forms that are opened later
        /// load their own data.
        /// </summary>
        public void ApplyDataBankAndLocalizator()
        {
            Root.Root.Data.Teams.OnCreated += teamInfo =>
            {
                ExecuteOnFormIfExists<TeamsList>(f => f.UpdateTeamData(teamInfo.id));
            };
            Root.Root.Data.Teams.OnChanged += teamInfo =>
            {
                ExecuteOnFormIfExists<TeamsList>(f => f.UpdateTeamData(teamInfo.id));
            };
            Root.Root.Profile.CurrentTeamInfo.OnValueChanged += teamInfo =>
            {
                ExecuteOnFormIfExists<Document>(f => f.UpdateCurrentTeamData());
                ExecuteOnFormIfExists<MainMenu>(f => f.UpdateCurrentTeamData());
            };
            Root.Root.Profile.CurrentUserInfo.OnValueChanged += userInfo =>
            {
                ExecuteOnFormIfExists<MainMenu>(f => f.UpdateCurrentUserData(userInfo));
            };
            Root.Root.Data.Users.OnCreated += userInfo =>
            {
                ExecuteOnFormIfExists<TeammatesList>(f => f.UpdateUserData(userInfo.id));
                ExecuteOnFormIfExists<AccountsList>(f => f.UpdateAccountData(userInfo.id));
            };
            Root.Root.Data.Users.OnChanged += userInfo =>
            {
                ExecuteOnFormIfExists<TeammatesList>(f => f.UpdateUserData(userInfo.id));
                ExecuteOnFormIfExists<AccountsList>(f => f.UpdateAccountData(userInfo.id));
            };
            Root.Root.Data.Users.OnDeleted += userId =>
            {
                ExecuteOnFormIfExists<TeammatesList>(f => f.RemoveUser(userId));
                ExecuteOnFormIfExists<AccountsList>(f => f.RemoveAccount(userId));
            };
            // When the deleted document is the one currently open, all forms close and the user is
            // returned to the documents list before the list drops the entry.
            Root.Root.Data.Documents.OnDeleted += docId =>
            {
                if (StateController.CurrentDocument != null)
                {
                    if (StateController.CurrentDocument.Value.id == docId)
                        OpenNullDocument(null);
                }
                ExecuteOnFormIfExists<DocumentsList>(f => f.RemoveDocument(docId));
            };
        }

        /// <summary>
        /// Shares one StateNode with this node and with both form base classes through their static
        /// fields, so every form reads the same document state.
        /// </summary>
        public void ApplyStateController(StateNode stateController)
        {
            StateController = stateController;
            uGUIForms.Base.stateController = stateController;
            uGUIForms.Controls.Base.stateController = stateController;
        }

        /// <summary>
        /// Picks the first screen: a remembered user gets the short login with their details,
        /// otherwise the full login appears when sign-up is disabled, and the sign-up/sign-in
        /// chooser appears when it is enabled.
        /// </summary>
        public void ShowFirstForm(UserInfo? lastKnownUser)
        {
            if (lastKnownUser != null)
                uGUI_LoginHalf(lastKnownUser.Value);

            else if (!Core_old.GetConfiguration().GetAllowSignUpFlag())
                uGUI_LoginFull(string.Empty);
            else
                uGUI_SignUpSignIn();
        }

        /// <summary>
        /// On a failed auto-login the user sees the incorrect-login message, and pressing OK logs
        /// out with forgetUser true, so the next screen is the full login.
        /// </summary>
        private void AutoLoginFailed(Exception ex)
        {
            ShowAutoLoginFailedMessage(() => Logout(true, null));
        }

        /// <summary>
        /// Sends the input command only to the most recently shown form, the last entry of the
        /// list; with no forms open the command is dropped.
        /// </summary>
        private void HandleCommand(InputConfig.Command command)
        {
            List<uGUIForms.Base> currentForms = currentlyInstantiatedForms;

            if (currentForms.Count > 0)
            {
                currentForms[currentForms.Count - 1].HandleCommand(command);
            }
        }

        /// <summary>
        /// Creates the popup-message and background forms and allows the welcome screen to hide
        /// once it exists. Many error paths wait for PopupMessage, so it has to be created before
        /// they run.
        /// </summary>
        public void PrepareFirstForm()
        {
            uGUI_PopupMessage();
            uGUI_Background();

            ExecuteOnFormWhenItAppears<WelcomeScreen>((form) =>
            {
                form.AllowToHide();
            });
        }

        /// <summary>
        /// Only the change to true triggers a mail check; a change back to false does nothing.
        /// </summary>
        private void NewMailAvailable_OnValueChanged(bool newMailAvailable)
        {
            if (newMailAvailable)
                ExecuteOnFormIfExists<PopupMessage>(msgFrom => { msgFrom.CheckMailAndShowMessages(); });
        }

        /// <summary>
        /// Caches the selection before forwarding it, so a Document or OptionsMenu form created
        /// afterwards can start with the same selection.
        /// </summary>
        public void SelectedProductsChanged(ProductsSelectionPack productsSelected, bool isCallbackAfterOptionsChanges)
        {
            productsSelectedCache = productsSelected;

            ExecuteOnFormIfExists<Document>((f) => f.SelectedProductsChanged(productsSelected));
            ExecuteOnFormIfExists<OptionsMenu>((f) => f.DocumentAndSelectedProductsChanged(productsSelected, isCallbackAfterOptionsChanges));
        }

        #region uGUIForms lifetime manager

        /// <summary>
        /// Loads a new instance of T from local resources (optionally from customPath) and passes
        /// it to the private overload, which runs onInitPromise and then shows the form.
        /// </summary>
        public void ShowForm<T>(Func<T, IPromise> onInitPromise, string customPath = null) where T : uGUIForms.Base
        {
            DebugLog($"UI window create command received: {typeof(T).Name}");

            T newForm;

            newForm = Root.Root.LocalResources.GetInstance<T>(null, true, customPath);

            ShowForm(newForm, onInitPromise);
        }

        /// <summary>
        /// Hides everything managed by UIController, puts the new form on the "UI" layer, runs the
        /// optional initialization promise and, on success, shows the form. If initialization
        /// fails, the new GameObject is destroyed and no earlier form is closed.
        /// </summary>
        private void ShowForm<T>(T newForm, Func<T, IPromise> onInitPromise) where T : uGUIForms.Base
        {
            void ShowAfterInitialization()
            {
                // The canvas sorting order is the numeric value of the form's UI layer, so forms
                // on higher layers draw over lower ones.
                newForm.Canvas.sortingOrder = (int)newForm.myUILayer;
                // Starting fully hidden without animation lets Show play the complete appear
                // transition.
                newForm.Hide(instant: true);

                // Earlier forms of the same type (including subclasses, because of the is test)
                // are captured before the new form is added, so the new form is not among the ones
                // closed.
                List<uGUIForms.Base> destroyList = currentlyInstantiatedForms.FindAll(f => f is T);

                currentlyInstantiatedForms.Add(newForm);

                // The old instances close only after the new form has finished showing, which
                // avoids a frame where neither form is visible.
                newForm.Show(() => destroyList.ForEach(x => CloseForm(x)));

                DebugLog($"UI window created: {typeof(T).Name}");

                OptionsMenuOpenedState = currentlyInstantiatedForms.Exists(f => f is OptionsMenu);
                OnOptionsMenuStateChanged();
            }

            UIController.HideAll();
            newForm.gameObject.layer = LayerMask.NameToLayer("UI");

            // The chain starts from a pending Deferred that is resolved last, so the success and
            // failure handlers are attached before onInitPromise runs, including when it finishes
            // synchronously.
            Deferred start = new Deferred();
            IPromise initialization = start;
            if (onInitPromise != null)
                initialization = initialization.Then(() => onInitPromise(newForm));
            initialization.Done(ShowAfterInitialization).Fail(ex => UnityEngine.Object.Destroy(newForm.gameObject));
            start.Resolve();
        }

        /// <summary>
        /// Starts closing every open form that is a T. When onDone is given, it runs only after
        /// every closing form, including those closed by other callers, has been destroyed and
        /// unused assets are unloaded.
        /// </summary>
        private void HideForm<T>(System.Action onDone = null) where T : uGUIForms.Base
        {
            List<uGUIForms.Base> list = currentlyInstantiatedForms.FindAll(f => f is T);

            foreach (var form in list)
            {
                CloseForm(form);
            }

            if (onDone != null)
                WaitForClosingFormsAndRun(onDone);
        }
        /// <summary>
        /// Closes every open form except those whose IgnoreHideAllForms flag is set, then waits as
        /// HideForm does before calling onDone.
        /// </summary>
        private void HideAllForms(System.Action onDone)
        {
            // Iterates over a copy, because CloseForm removes entries from
            // currentlyInstantiatedForms during the loop.
            foreach (uGUIForms.Base form in  new List<uGUIForms.Base>(currentlyInstantiatedForms))
            {
                if (form.IgnoreHideAllForms == false)
                    CloseForm(form);
            }

            WaitForClosingFormsAndRun(onDone);
        }

        /// <summary>
        /// Moves the form from the open list to the closing list before hiding it, so
        /// OptionsMenuOpenedState and HandleCommand ignore it at once, while
        /// WaitForClosingFormsAndRun still waits for it.
        /// </summary>
        private void CloseForm(uGUIForms.Base form)
        {
            currentlyInstantiatedForms.Remove(form);
            currentlyClosingForms.Add(form);

            // After the hide animation the form is dropped from the closing list, the options-menu
            // state is recomputed, and the GameObject is destroyed.
            form.Hide(() =>
            {
                currentlyClosingForms.Remove(form);
                OptionsMenuOpenedState = currentlyInstantiatedForms.Exists(f => f is OptionsMenu);
                OnOptionsMenuStateChanged();
                DebugLog($"UI window destroyed: {form.GetType().Name}");
                UnityEngine.Object.Destroy(form.gameObject);

                Resources.UnloadUnusedAssets();
            });
        }

        private void WaitForClosingFormsAndRun(System.Action whatToRun)
        {
            StartCoroutine(WaitForClosingFormsAndRun_Coroutine(whatToRun));
        }

        /// <summary>
        /// First waits frame by frame until no form is closing, then waits for an asset unload to
        /// finish, then runs the action. It does not check whether the next form is opened during
        /// the wait.
        /// </summary>
        private IEnumerator WaitForClosingFormsAndRun_Coroutine(System.Action whatToRun)
        {
            while (currentlyClosingForms.Count > 0)
            {
                yield return null;
            }

            AsyncOperation unloader = UnityEngine.Resources.UnloadUnusedAssets();

            while (!unloader.isDone)
            {
                yield return null;
            }

            whatToRun();
        }

        /// <summary>
        /// Looks for a T first among forms shown through ShowForm and then among self-registered
        /// forms. If both lists contain one, onFound runs twice, once for each. When no form
        /// matches, nothing happens.
        /// </summary>
        public void ExecuteOnFormIfExists<T>(Action<T> onFound) where T : IxvoNo.UI.Forms.Base
        {
            T form = currentlyInstantiatedForms.Find(x => x is T) as T;

            if (form != null)
                onFound(form);

            form = instantiatedForms.Find(x => x is T) as T;

            if (form != null)
                onFound(form);
        }

        /// <summary>
        /// Runs onAppears on the first T found in either list. The coroutine checks once per frame
        /// for as long as none exists.
        /// </summary>
        public void ExecuteOnFormWhenItAppears<T>(Action<T> onAppears) where T : IxvoNo.UI.Forms.Base
        {
            StartCoroutine(ExecuteOnFormWhenItAppears_Coroutine(onAppears));
        }

        private IEnumerator ExecuteOnFormWhenItAppears_Coroutine<T>(Action<T> onAppears) where T : IxvoNo.UI.Forms.Base
        {
            T form = null;

            // The frame yield happens even after a match, so onAppears runs at the earliest one
            // frame after this call.
            while (form == null)
            {
                form = currentlyInstantiatedForms.Find(x => x is T) as T;

                if (form == null)
                    form = instantiatedForms.Find(x => x is T) as T;

                yield return null;
            }

            onAppears(form);
        }

        #endregion

        #region uGUIForms callers

        /// <summary>
        /// Shows a modal MessageOK with the localized text and its format arguments; no action runs
        /// on OK.
        /// </summary>
        public void ShowMessageOK(LocalizationKey textKey, params object[] args)
        {
            uGUI_MessageOK(textKey, null, args);
        }

        /// <summary>
        /// Logs the server error and shows its localized text in a modal OK dialog.
        /// </summary>
        public void ShowMessage(ServerError error, params object[] args)
        {
            Collector.LogError(this, $"showing error message: {error}");
            uGUI_MessageOK(ServerErrorToLocalizableKey.ToTextString(error), null, args);
        }

        /// <summary>
        /// Logs the exception and shows its localized description in a modal OK dialog.
        /// </summary>
        public void ShowMessage(Exception ex, params object[] args)
        {
            Collector.LogException(ex);
            uGUI_MessageOK(ExceptionsLocalizator.ExceptionToText(ex), null, args);
        }

        /// <summary>
        /// The toast-style methods below all wait for the PopupMessage form, so calls made before
        /// it exists are delivered once it appears.
        /// </summary>
        public void ShowNotification(LocalizationKey message)
        {
            ExecuteOnFormWhenItAppears<PopupMessage>(
                msgFrom => { msgFrom.ShowNotification(message); });
        }

        public void ShowMessagePopup(LocalizationKey message, params object[] args)
        {
            ExecuteOnFormWhenItAppears<PopupMessage>(
                msgFrom => { msgFrom.ShowNotification(message, args); });
        }

        public void ShowError(ServerError error)
        {
            ExecuteOnFormWhenItAppears<PopupMessage>(
                msgFrom => { msgFrom.ShowError(error); });
        }

        public void ShowErrorPopup(ServerError error)
        {
            ExecuteOnFormWhenItAppears<PopupMessage>(
                msgFrom => { msgFrom.ShowError(error); });
        }

        public void ShowErrorPopup(Exception ex)
        {
            ExecuteOnFormWhenItAppears<PopupMessage>(
                msgFrom => { msgFrom.ShowError(ex); });
        }

        public void ShowErrorPopup(LocalizationKey error, params object[] args)
        {
            ExecuteOnFormWhenItAppears<PopupMessage>(
                msgFrom => { msgFrom.ShowError(error, args); });
        }

        /// <summary>
        /// The OK action runs after the message form has fully closed.
        /// </summary>
        public void ShowAutoLoginFailedMessage(System.Action onOK)
        {
            uGUI_MessageOK(LocalizationKey.IncorrectLoginData, onOK);
        }

        /// <summary>
        /// Requests an image upload through the owner's delegate. On error, a message is shown and
        /// pressing OK starts a new request with the same onDone, so the user can retry until the
        /// upload works or they leave the dialog.
        /// </summary>
        public void UploadImageRequest(System.Action<Guid, Texture2D> onDone)
        {
            onImageUploadRequest(
                error =>
                {
                    uGUI_MessageOK(error, () => UploadImageRequest(onDone));
                }, onDone);
        }

        /// <summary>
        /// Autosave check on each frame. Example with a period of 60 s: if the timer was reset at t
        /// = 0 s, the first frame after t = 60 s saves and resets the timer to that frame's time,
        /// and the next save is due after about t = 120 s.
        /// </summary>
        private void Update()
        {
            if (DateTime.UtcNow > lastDocumentSaveTimeUTC.AddSeconds(Defaults.DocumentAutosavePeriodInSeconds))
            {

                // Without an open document nothing is saved, but the timer below is still reset.
                if (StateController.CurrentDocument != null)
                {
                    SaveCurrentDocumentAndLoadNewData();
                }

                lastDocumentSaveTimeUTC = DateTime.UtcNow;
            }
        }

        #endregion

        #region internal calls to uGUI forms

        /// <summary>
        /// Forwards the bug-report sending state to an open main menu; uGUI_ReportBug sets it to
        /// true when sending starts and to false when sending ends.
        /// </summary>
        public void SetReportBugSendingState(bool isSending)
        {
            ExecuteOnFormIfExists<MainMenu>(form => form.SetReportBugSendingState(isSending));
        }

        /// <summary>
        /// Reopens the bug-report form with the given text; it runs on a failed send so that the
        /// text is not lost.
        /// </summary>
        public void ShowReportBugForm(string reportText)
        {
            uGUI_ReportBug(default, reportText);
        }

        /// <summary>
        /// Shows the measurement-units editor and returns a promise that resolves with the dialog
        /// result on OK and is rejected on cancel. The form is hidden in either case.
        /// </summary>
        public IPromise<DialogOKCancelResults> ShowProductsReportInfoMeasurementUnitsEditorDialog(
            SummaryReportSettings.Coverage settingsCoverage, string uploadingFileName)
        {
            Deferred<DialogOKCancelResults> deferred = new Deferred<DialogOKCancelResults>();

            ShowForm<ProductsReportInfoMeasurementUnitsEditorDialog>(form =>
            {
                var initialization = form.Initialize(settingsCoverage, uploadingFileName, out var onOKRaw);

                onOKRaw
                    .Done((result, callbacks) =>
                    {
                        // The form is told it has been processed and another form is opening, so
                        // it does not wait to become interactive again.
                        callbacks.ProcessedAndOpenAnotherForm();
                        deferred.Resolve(result);
                    })
                    .Fail(() =>
                    {
                        deferred.Reject();
                    })
                    .Always(() => { HideForm<ProductsReportInfoMeasurementUnitsEditorDialog>(); });

                return initialization;
            });
            return deferred;
        }

        /// <summary>
        /// Creates the welcome screen and forwards its hide and animation-completed promises to the
        /// public splash-screen events.
        /// </summary>
        public void ShowWelcomeScreen()
        {
            WelcomeScreen.Create().Done(welcomeScreen =>
            {
                var progressForm = welcomeScreen.Initialize();

                progressForm.OnHide.Done(() => OnSplashScreenHide());
                progressForm.OnAnimationCompleted.Done(() => OnSplashScreenAnimationCompleted());
            });
        }

        /// <summary>
        /// Resolves with the transform that forms should be parented under. The root object is
        /// created on first use; Unity's object test also treats a destroyed root as missing, so a
        /// new one is created in that case.
        /// </summary>
        public IPromise<Transform> GetRootTransformForUIForms()
        {
            Deferred<Transform> deferred = new Deferred<Transform>();

            if (!rootForForms)
            {
                rootForForms = Root.Root.LocalResources.GetInstance<RootForForms>(null, false);
            }

            rootForForms
                .GetRootTransformForForms()
                .Done(
                    (rootForFormsTransform) =>
                    {
                        deferred.Resolve(rootForFormsTransform);
                    });

            return deferred;
        }

        /// <summary>
        /// Adds a self-managed form, re-sorts the registry by myUILayer, and sets every form as
        /// last sibling in sorted order. The hierarchy then matches layer order, and a higher layer
        /// is drawn over a lower one.
        /// </summary>
        public void RegisterForm(IxvoNo.UI.Forms.Base formComponent)
        {
            instantiatedForms.Add(formComponent);

            instantiatedForms.Sort((a, b) => a.myUILayer.CompareTo(b.myUILayer));

            for (int i = 0; i < instantiatedForms.Count; i++)
            {
                instantiatedForms[i].GetComponent<RectTransform>().SetAsLastSibling();
            }
        }

        /// <summary>
        /// Only removes the form from the registry; sibling order of the remaining forms is left as
        /// it is.
        /// </summary>
        public void UnregisterForm(IxvoNo.UI.Forms.Base formComponent)
        {
            instantiatedForms.Remove(formComponent);
        }

        /// <summary>
        /// Forwards the network-status waiting flag to the welcome screen if it is open.
        /// </summary>
        public void SetWaitingForNICStatus(bool waiting)
        {
            ExecuteOnFormIfExists<WelcomeScreen>(form => form.SetWaitingForNICStatus(waiting));
        }

        /// <summary>
        /// Waits for the welcome screen, shows its restart dialog, and passes the dialog's outcome
        /// to the returned promise.
        /// </summary>
        public IPromise ShowApplicationRestartDialog()
        {
            Deferred deferred = new Deferred();
            ExecuteOnFormWhenItAppears<WelcomeScreen>(form =>
            {
                form
                    .ShowApplicationRestartDialog()
                    .Done(() => deferred.Resolve())
                    .Fail(() => deferred.Reject());
            });
            return deferred;
        }

        /// <summary>
        /// Waits for the busy indicator, turns it into a retry button, and resolves the returned
        /// promise when the user presses it.
        /// </summary>
        public IPromise ShowRetryButton()
        {
            Deferred deferred = new Deferred();
            
            ExecuteOnFormWhenItAppears<BusyIndicator>(form =>
            {
                form.ConvertToRetryButton(() => deferred.Resolve());
            });

            return deferred;
        }

        /// <summary>
        /// Closes all forms, then opens the document workspace. In viewer mode only the Document
        /// form opens. In quick-menu mode the Document form opens with a quick OptionsMenu on top.
        /// In full mode only the full-screen OptionsMenu opens, with onCancelNewDocument passed
        /// through.
        /// </summary>
        private void ShowDocumentForm(bool isQuickMenu, System.Action onCancelNewDocument = null)
        {
            HideAllForms(() =>
            {
                if (Core_old.GetConfiguration().DocViewerMode)
                {
                    uGUI_Document();
                    return;
                }

                if (isQuickMenu)
                {
                    uGUI_Document();
                }

                uGUI_OptionsMenu(isQuickMenu, onCancelNewDocument);
            });
        }

        /// <summary>
        /// Shows the documents list for the given mode and records that mode as the current menu
        /// section. The last argument is true only for the user's own list.
        /// </summary>
        private void uGUI_DocumentsList(IxvoNo.uGUIForms.MainMenu.Mode documentsListMode)
        {
            currentMenuMode = documentsListMode;

            ShowForm<DocumentsList>(form => form.Initialize(
                onMenuButton: () => uGUI_MainMenu(),
                onOpenDocument: (docID, callbacks) =>
                {
                    // a locked document is still loading: it has nothing to save
                    (Root.Root.Profile.UserDocuments.DocumentLock.Value ? Deferred.Resolved() : SaveCurrentDocument()).Done(() =>
                    {
                        // The switch runs only after the save has succeeded; a failed save keeps
                        // the user on the list. Unsaved-change checks are skipped because the save
                        // has just happened.
                        StateController.SetNewCurrentDocument(docID,
                            checkForUnsavedChanges: false,
                            onError: () => OpenNullDocument(null));
                    }).Fail(() => callbacks.ProcessedAndReturnToThisForm());
                },
                onDeleteDocument: (docID, avatarUI, callbacks) =>
                {
                    uGUI_MessageConfirmDocumentDelete(docID, avatarUI, callbacks);
                },
                onNewDocumentButton: (callbacks) =>
                {
                    // The list passed as cancel action reopens this same list mode if the user
                    // backs out of the new document.
                    CreateAndOpenDocument(false, () => uGUI_DocumentsList(documentsListMode));
                    callbacks.ProcessedAndOpenAnotherForm();
                },
                documentsListMode == IxvoNo.uGUIForms.MainMenu.Mode.DocumentsMyList));
        }


        /// <summary>
        /// Shows the Document form in the given view mode, or in the remembered currentViewMode
        /// when none is given. Its buttons connect to saving, screenshots, options, product
        /// placement and group handling.
        /// </summary>
        private void uGUI_Document(DocumentViewMode? documentViewMode = null)
        {
            currentMenuMode = IxvoNo.uGUIForms.MainMenu.Mode.Document;

            ShowForm<Document>(form =>
            {
                var initialization = form.Initialize(
                    documentViewMode: documentViewMode ?? currentViewMode,
                    onMenuButton: () =>
                    {
                        // Selection widgets are turned off and the document is saved before the
                        // main menu opens, so leaving the document autosaves it.
                        onSetSelectionWidgetsState(false);
                        SaveCurrentDocumentAndLoadNewData();

                        uGUI_MainMenu();
                    },
                    onPerspectiveSwitchButton: (newMode) =>
                    {
                        // The new mode is remembered before the scene is told, so a Document form
                        // recreated later starts in the same mode.
                        currentViewMode = newMode;
                        onSceneViewModeChanged(newMode);
                    },
                    onSaveButton: (callbacks) =>
                    {
                        SaveCurrentDocumentAndLoadNewData(() => { callbacks.ProcessedAndReturnToThisForm(); });
                    },
                    onScreenshotButton: (callbacks) =>
                    {
                        // The logo size is read before HideAllForms destroys this form; afterwards
                        // the form cannot be queried.
                        Vector2 teamLogoScreenSize = form.TeamLogoScreenSize;

                        HideAllForms(() =>
                        {
                            // Images are sent once every form is gone; when they are done, the
                            // document workspace returns in quick-menu mode.
                            ImagesSender.SendImages(() => ShowDocumentForm(true), teamLogoScreenSize);
                        });
                        callbacks.ProcessedAndOpenAnotherForm();
                    },
                    onDocumentOptions: () =>
                    {
                        onRemoveSelection();
                        ShowDocumentForm(false);
                    },
                    onChooseProductForPlaceButton: () => uGUI_ProductsList(),
                    onSelectedProductMenuButton: () =>
                    {
                        uGUI_OptionsMenu(true);
                    },
                    onGroupButton: onGroupDraggableButtonTouch,
                    onHandlerCopyButton: onCopySelectedGroup,
                    worldToScreenTranslator: worldToScreenTranslator
                    );

                // After initialization the form receives the cached selection and the current PDF
                // busy flag, because changes made before it existed were not delivered to it.
                return initialization
                    .Done(() => form.SelectedProductsChanged(productsSelectedCache))
                    .Done(() => form.IsPdfBusy = IsPdfBusy);
            });
        }

        /// <summary>
        /// Marks the rename popup as open in OptionsMenu, then shows the popup. Each of its choices
        /// clears the mark again. Rename only closes the popup, while save-as-new saves a copy once
        /// the popup has fully closed.
        /// </summary>
        private void uGUI_RenameOrSaveAsNew()
        {
            ExecuteOnFormIfExists<OptionsMenu>(
                f => f.DocumentRenamePopupIsOpened(true));

            ShowForm<RenameOrSaveAsNew>(form =>
                form.Initialize(
                    onRename: callbacks =>
                    {
                        HideForm<RenameOrSaveAsNew>();
                        callbacks.ProcessedAndOpenAnotherForm();
                        ExecuteOnFormIfExists<OptionsMenu>(
                            f => f.DocumentRenamePopupIsOpened(false));
                    },
                    onSaveAsNew: callbacks =>
                    {
                        HideForm<RenameOrSaveAsNew>(onDone: SaveCurrentDocumentAsNew);
                        callbacks.ProcessedAndOpenAnotherForm();
                        ExecuteOnFormIfExists<OptionsMenu>(
                            f => f.DocumentRenamePopupIsOpened(false));
                    }
                )
            );

        }

        /// <summary>
        /// Gets the client ID for new documents, creates an empty document under a fresh GUID, and
        /// makes it current. On success the document workspace opens. On failure the user returns
        /// to the documents list.
        /// </summary>
        private void CreateAndOpenDocument(bool isQuickMenu, System.Action onCancelNewDocument = null)
        {
            Root.Root.Profile.UserDocuments
                .GetClientIdForNewDocuments()
                .Done((clientId) =>
                {
                    Guid documentId = Guid.NewGuid();

                    Root.Root.Data.Documents.Create(clientId, documentId);

                    Action deleteAndReturn = null;

                    // A cancel action is only built when the caller supplied one. Cancelling then
                    // deletes the just-created document, returns to the documents list, and calls
                    // the caller's action after that.
                    if (onCancelNewDocument != null)
                    {
                        deleteAndReturn = () =>
                        {
                            Root.Root.Data.Documents.Delete(clientId, documentId);

                            OpenNullDocument(onCancelNewDocument);
                        };
                    }

                    StateController.SetNewCurrentDocument(documentId,
                        checkForUnsavedChanges: true,
                        () => HideAllFormsAndOpenCurrentDocument(isQuickMenu, deleteAndReturn),
                        () => OpenNullDocument(null)
                    );
                });
        }

        /// <summary>
        /// Saves the open content as a new document with a fresh GUID, then switches to it and
        /// opens the full options menu. A locked document shows the DocumentLocked error instead,
        /// and a failed save shows the server error and stays on the current document.
        /// </summary>
        private void SaveCurrentDocumentAsNew()
        {
            if (Root.Root.Profile.UserDocuments.DocumentLock.Value)
            {
                ShowError(ServerError.DocumentLocked);
                return;
            }

            Guid documentId = Guid.NewGuid();

            Root.Root.Profile.UserDocuments
                .GetClientIdForNewDocuments()
                .Done((clientId) =>
                {
                    Root.Root.Data.Documents.Create(clientId, documentId);

                    onSaveDocument(documentId, (saveRevisionError, newRevisionId) =>
                    {
                        if (saveRevisionError == ServerError.Undefined)
                        {
                            // The revision ID returned by the save becomes the parent revision
                            // before the switch.
                            StateController.ParentRevisionId = newRevisionId;
                            StateController.SetNewCurrentDocument(documentId,
                                checkForUnsavedChanges: false,
                                onDone: () => HideAllFormsAndOpenCurrentDocument(isQuickMenu: false),
                                onError: () => OpenNullDocument(null)
                                );
                        }
                        else
                        {
                            ShowMessage(saveRevisionError);
                        }
                    });
                });
        }

        /// <summary>
        /// Closes every form, then clears the selection cache, closes the document in the
        /// StateNode, resets the autosave timer and notifies the owner. It then opens the main menu
        /// and the user's documents list, and calls onDone last.
        /// </summary>
        public void OpenNullDocument(System.Action onDone)
        {
            HideAllForms(() =>
            {
                productsSelectedCache = null;
                StateController.CloseDocument();

                lastDocumentSaveTimeUTC = DateTime.UtcNow;
                onNullDocumentOpened();
                uGUI_MainMenu();
                // The list replaces the main menu: ShowMenuMode hides MainMenu once DocumentsList
                // appears.
                ShowMenuMode(IxvoNo.uGUIForms.MainMenu.Mode.DocumentsMyList);

                onDone?.Invoke();
            });
        }

        /// <summary>
        /// Reloads the current document and then opens its workspace. Without a current document
        /// the call returns at once. The selection cache and the Document form's selection are
        /// cleared first, because the reloaded document starts with no selection.
        /// </summary>
        public void HideAllFormsAndOpenCurrentDocument(bool isQuickMenu = true, System.Action onCancelNewDocument = null)
        {
            if (StateController.CurrentDocument == null)
                return;

            productsSelectedCache = null;

            HideForm<Background>();
            ExecuteOnFormIfExists<Document>(docForm => docForm.SelectedProductsChanged(null));

            // Stored as the last opened document, which OpenRecentDocument reads after the next
            // login.
            Root.Root.Profile.UserDocuments
                .SetLastOpenedDocument(StateController.CurrentDocument.Value);

            LoadAndUpdateCurrentDocument(StateController.CurrentDocument.Value.id, () =>
            {
                onDocumentOpened(StateController.CurrentDocument.Value.id);
                ShowDocumentForm(isQuickMenu, onCancelNewDocument);
            });
        }

        /// <summary>
        /// Sets the document as current again without checking for unsaved changes, which loads its
        /// latest data. On success the autosave timer restarts before onSuccess runs; on error the
        /// user returns to the documents list.
        /// </summary>
        private void LoadAndUpdateCurrentDocument(Guid documentID, System.Action onSuccess)
        {
            StateController.SetNewCurrentDocument(documentID,
                checkForUnsavedChanges: false,
                onDone: () =>
                {
                    lastDocumentSaveTimeUTC = DateTime.UtcNow;
                    onSuccess();
                },
                onError: () => OpenNullDocument(null));
        }

        /// <summary>
        /// Saves the open document and returns a promise for the outcome. Viewer mode and "no
        /// document open" resolve without saving, and a locked document is rejected at once.
        /// </summary>
        private IPromise SaveCurrentDocument()
        {
            if (Core_old.GetConfiguration().DocViewerMode)
            {
                return Deferred.Resolved();
            }

            if (Root.Root.Profile.UserDocuments.DocumentLock.Value)
            {
                return Deferred.Rejected(new InvalidOperationException());
            }

            if (StateController.CurrentDocument == null)
                return Deferred.Resolved();

            // The deferred comes from a pool; it is settled exactly once in the switch below.
            Deferred saveDocumentDeferred = Deferred.GetFromPool();

            onSaveDocument(StateController.CurrentDocument.Value.id,
                (saveDocumentError, newRevisionId) =>
                {
                    switch (saveDocumentError)
                    {
                        // Undefined means success, so the returned revision becomes the parent of
                        // the next save.
                        case ServerError.Undefined:
                            StateController.ParentRevisionId = newRevisionId;
                            saveDocumentDeferred.Resolve();
                            break;
                        // These results leave nothing to report, so they resolve like a success
                        // but leave the parent revision as it is.
                        case ServerError.OpenedInView:
                        case ServerError.DocumentOpenedForEditing:
                        case ServerError.NeedsToSync:
                        case ServerError.NOTHING_TO_SAVE:
                            saveDocumentDeferred.Resolve();
                            break;
                        // Any other error is shown to the user and rejects the promise, which
                        // stops the caller's follow-up.
                        default:
                            ShowMessage(saveDocumentError);
                            saveDocumentDeferred.Reject();
                            break;
                    }
                });

            // The timer restarts when the save request is sent, not when it completes.
            lastDocumentSaveTimeUTC = DateTime.UtcNow;
            return saveDocumentDeferred;
        }

        /// <summary>
        /// Marks the Document form busy, saves, and on success reloads the current document, then
        /// clears the busy flag and refreshes the options menu. On failure it only clears the busy
        /// flag. It expects a current document, because both branches read CurrentDocument.Value.
        /// </summary>
        private void SaveCurrentDocumentAndLoadNewData(System.Action onDone = null)
        {
            ExecuteOnFormIfExists<Document>(f =>
            {
                f.IsSaveBusy = true;
                f.UpdateInfoText("Saving...");
            });

            SaveCurrentDocument()
                .Done(() =>
                {
                    LoadAndUpdateCurrentDocument(StateController.CurrentDocument.Value.id, () =>
                    {
                        ExecuteOnFormIfExists<Document>(f =>
                        {
                            f.IsSaveBusy = false;

                            // A save timestamp is shown only once the document has at least one
                            // revision; otherwise the info text keeps showing the "Saving..." text
                            // set above.
                            if (StateController.CurrentDocument.Value.HasRevisions)
                            {
                                f.UpdateInfoText(StateController.SaveTimeStampUTC);
                            }
                        });

                        ExecuteOnFormIfExists<OptionsMenu>(f => f.DocumentAndSelectedProductsChanged(productsSelectedCache, false));

                        // onDone runs on success and on failure, so a form that waits on it always
                        // gets control back.
                        onDone?.Invoke();
                    });
                })
                .Fail((ex) =>
                {
                    ExecuteOnFormIfExists<Document>(f =>
                    {
                        f.IsSaveBusy = false;

                        if (StateController.CurrentDocument.Value.HasRevisions)
                        {
                            f.UpdateInfoText(StateController.SaveTimeStampUTC);
                        }
                    });

                    onDone?.Invoke();
                });
        }

        /// <summary>
        /// Applies edits from the options menu. Null or empty name and description are ignored, so
        /// they cannot be set to empty here. Every call notifies the owner and refreshes the
        /// options menu with the after-options-change flag set.
        /// </summary>
        private void UpdateCurrentRevision(string documentName = null, string documentDescription = null, Vector3? dimensions = null,
            bool? FloorEnabled = null)
        {
            if (!string.IsNullOrEmpty(documentName))
            {
                // Renaming a document that already had a name also opens the rename-or-save-as-new
                // popup. The new name is assigned in either case, so a later save-as-new uses it.
                if (!string.IsNullOrEmpty(StateController.Name) && StateController.Name != documentName)
                {
                    uGUI_RenameOrSaveAsNew();
                }

                StateController.Name = documentName;
            }


            if (!string.IsNullOrEmpty(documentDescription))
                StateController.Description = documentDescription;

            if (dimensions.HasValue)
                FloorController.SetFloorSize(dimensions.Value);

            if (FloorEnabled.HasValue)
                FloorController.SetFloorEnabled(FloorEnabled.Value);

            onDocumentPropertiesChanged();

            ExecuteOnFormIfExists<OptionsMenu>(form =>
                form.DocumentAndSelectedProductsChanged(productsSelectedCache, true)
                );
        }

        /// <summary>
        /// Shows the About page; closing it hides the page and then calls onClose, which callers
        /// use to reopen the form they came from.
        /// </summary>
        private void uGUI_About(System.Action onClose)
        {
            ShowForm<About>(form =>
                form.Initialize(callbacks =>
                {
                    callbacks.ProcessedAndOpenAnotherForm();
                    HideForm<About>();
                    onClose?.Invoke();
                })
            );
        }

        /// <summary>
        /// Shows the main menu with the current section highlighted and connects each menu entry.
        /// Most entries switch sections through ShowMenuMode, while About, mail box and sign-up
        /// forms first hide the menu and reopen it afterwards.
        /// </summary>
        private void uGUI_MainMenu()
        {
            ShowForm<MainMenu>(form => form.Initialize(
                selectedButton: currentMenuMode,
                onVersionNumberClicked: () =>
                {
                    // With a Shift key held, a link built from the open document's short ID is
                    // copied to the clipboard and confirmed in a popup. Without a document nothing
                    // happens.
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    {
                        if (StateController.CurrentDocument != null)
                        {
                            string url = "https://docs.example/" + StateController.CurrentDocument.Value.shortId;
                            GUIUtility.systemCopyBuffer = url;
                            ShowMessagePopup(LocalizationKey.URLCopiedToClipboard, url);
                        }
                    }
                    else if (Core_old.GetConfiguration().GetShowAboutPageFlag())
                    {
                        HideForm<MainMenu>(
                            onDone: () => { uGUI_About(() => { uGUI_MainMenu(); }); });
                    }
                },
                onEditUser: () =>
                {
                    // Opens the sign-up form for the current user editing their own profile within
                    // the current team.
                    uGUI_SignUp(uGUIForms.SignUp.FormModes.UserEditsYourself,
                        Root.Root.Profile.CurrentUserInfo.Value.id,
                        Root.Root.Profile.CurrentTeamInfo.Value.id, () => { });
                },
                onManageAllDocuments: () => ShowMenuMode(IxvoNo.uGUIForms.MainMenu.Mode.DocumentsAllList),
                onManageMyDocuments: () => ShowMenuMode(IxvoNo.uGUIForms.MainMenu.Mode.DocumentsMyList),
                onEditCurrentDocument: () => ShowMenuMode(IxvoNo.uGUIForms.MainMenu.Mode.Document),
                onManageTeam: () => ShowMenuMode(IxvoNo.uGUIForms.MainMenu.Mode.TeammatesList),
                onManageTeams: () => ShowMenuMode(IxvoNo.uGUIForms.MainMenu.Mode.TeamsList),
                onManageAccounts: () => ShowMenuMode(IxvoNo.uGUIForms.MainMenu.Mode.AccountsList),
                onSelectLanguage: (callbacks) => uGUI_SelectLanguage(callbacks),
                onBackgroundClicked: () => ShowMenuMode(currentMenuMode),
                onExitClicked: callbacks => Logout(false, callbacks),
                onReportBugClicked: callbacks => { uGUI_ReportBug(callbacks); },
                onMailBoxClicked: () =>
                {
                    HideForm<MainMenu>(onDone: () => { uGUI_MailBox(() => uGUI_MainMenu()); });
                }, onCategoriesEditorClicked: () =>
                {
                }, onServerSettingsEditorClicked: () =>
                {
                }, onLocalizationsSettingsEditorClicked: () =>
                {
                }, onPDFSettingsDatabaseButton: () =>
                {
                    ShowMenuMode(IxvoNo.uGUIForms.MainMenu.Mode.PDFSettingsDatabase);
                }, onPDFSettingsTeamButton: () =>
                {
                    ShowMenuMode(IxvoNo.uGUIForms.MainMenu.Mode.PDFSettingsTeam);
                }));
        }

        public void GoToDocument()
        {
            ShowMenuMode(IxvoNo.uGUIForms.MainMenu.Mode.Document);
        }

        /// <summary>
        /// Hides any options menu, then shows the form for the chosen section. For the list and
        /// settings sections, the main menu is hidden once the new form appears, and the other
        /// section forms are closed after that.
        /// </summary>
        private void ShowMenuMode(IxvoNo.uGUIForms.MainMenu.Mode mode, Guid? customBaseId = null)
        {
            HideForm<OptionsMenu>();

            switch (mode)
            {
                case IxvoNo.uGUIForms.MainMenu.Mode.DocumentsAllList:
                case IxvoNo.uGUIForms.MainMenu.Mode.DocumentsMyList:
                    uGUI_DocumentsList(mode);
                    ExecuteOnFormWhenItAppears<DocumentsList>((form) => HideForm<MainMenu>(
                        onDone: () =>
                        {
                            HideForm<TeammatesList>();
                            HideForm<TeamsList>();
                            HideForm<AccountsList>();
                            HideForm<SummaryReportSettingsManager>();
                        }));
                    break;
                case IxvoNo.uGUIForms.MainMenu.Mode.Document:
                    HideAllFormsAndOpenCurrentDocument();
                    break;
                case IxvoNo.uGUIForms.MainMenu.Mode.TeammatesList:
                    // customBaseId picks which team's members are listed: TeamsList passes the
                    // edited team's ID; otherwise the current team is used.
                    uGUI_TeammatesList(customBaseId ?? Root.Root.Profile.CurrentTeamInfo.Value.id,
                        EditableListMode.Open);
                    ExecuteOnFormWhenItAppears<TeammatesList>((form) => HideForm<MainMenu>(
                        onDone: () =>
                        {
                            HideForm<DocumentsList>();
                            HideForm<TeamsList>();
                            HideForm<AccountsList>();
                            HideForm<SummaryReportSettingsManager>();
                        }));
                    break;

                case IxvoNo.uGUIForms.MainMenu.Mode.TeamsList:
                    uGUI_TeamsList(EditableListMode.Open);
                    ExecuteOnFormWhenItAppears<TeamsList>((form) => HideForm<MainMenu>(
                        onDone: () =>
                        {
                            HideForm<DocumentsList>();
                            HideForm<TeammatesList>();
                            HideForm<AccountsList>();
                            HideForm<SummaryReportSettingsManager>();
                        }));
                    break;

                case IxvoNo.uGUIForms.MainMenu.Mode.AccountsList:
                    uGUI_AccountsList(EditableListMode.Open);
                    ExecuteOnFormWhenItAppears<AccountsList>((form) => HideForm<MainMenu>(
                        onDone: () =>
                        {
                            HideForm<DocumentsList>();
                            HideForm<TeamsList>();
                            HideForm<TeammatesList>();
                            HideForm<SummaryReportSettingsManager>();
                        }));
                    break;
                case IxvoNo.uGUIForms.MainMenu.Mode.PDFSettingsTeam:
                    uGUI_PDFSettings(SummaryReportSettings.Coverage.Team);
                    ExecuteOnFormWhenItAppears<SummaryReportSettingsManager>((form) => HideForm<MainMenu>(
                        onDone: () =>
                        {
                            HideForm<DocumentsList>();
                            HideForm<TeamsList>();
                            HideForm<TeammatesList>();
                            HideForm<AccountsList>();
                        }));
                    break;
                case IxvoNo.uGUIForms.MainMenu.Mode.PDFSettingsDatabase:
                    uGUI_PDFSettings(SummaryReportSettings.Coverage.Database);
                    ExecuteOnFormWhenItAppears<SummaryReportSettingsManager>((form) => HideForm<MainMenu>(
                        onDone: () =>
                        {
                            HideForm<DocumentsList>();
                            HideForm<TeamsList>();
                            HideForm<TeammatesList>();
                            HideForm<AccountsList>();
                        }));
                    break;
            }
        }

        /// <summary>
        /// Records the menu section that matches the coverage, so the main menu highlights the
        /// right settings entry, then shows the settings manager for that coverage.
        /// </summary>
        private void uGUI_PDFSettings(SummaryReportSettings.Coverage settingsCoverage)
        {
            switch (settingsCoverage)
            {
                case SummaryReportSettings.Coverage.Database:
                    currentMenuMode = IxvoNo.uGUIForms.MainMenu.Mode.PDFSettingsDatabase;
                    break;
                case SummaryReportSettings.Coverage.Team:
                    currentMenuMode = IxvoNo.uGUIForms.MainMenu.Mode.PDFSettingsTeam;
                    break;
            }

            ShowForm<SummaryReportSettingsManager>(form => form.Initialize(settingsCoverage,
                onMenuButton: () => uGUI_MainMenu()));
        }

        /// <summary>
        /// Loads the active categories of the current team, then shows the products list with the
        /// remembered filters. If loading fails, an error popup appears and no list is shown.
        /// </summary>
        private void uGUI_ProductsList()
        {
            var categoriesListPromise = Root.Root.Data.Categories.GetActive(Root.Root.Profile.CurrentTeamInfo.Value.id);

            categoriesListPromise
                .Done((categoriesList) =>
                {
                    ShowForm<ProductsList>(form => form.Initialize(
                        categoriesList: categoriesList,
                        defaultCategoryFilter: productListCategoryFilter,
                        defaultNameFilter: productListNameFilter,
                        onBackButton: () => HideForm<ProductsList>(),
                        onOpenProductButton: (productID) =>
                        {
                            // A tap places the product with rotation 0 and closes the list. The
                            // drag variant below passes true and keeps the list open so the drag
                            // can continue.
                            onProductPlacedOnScene(productID, 0, false);
                            HideForm<ProductsList>();
                        },
                        onOpenProductWithDragButton: (productID) =>
                        {
                            onProductPlacedOnScene(productID, 0, true);
                        },
                        onDragProductButton: onInputEvent,
                        onCategoryFilterChanged: categoryFilter =>
                        {
                            productListCategoryFilter = categoryFilter;
                        },
                        onNameFilterChanged: nameFilter =>
                        {
                            productListNameFilter = nameFilter;
                        }
                    ));
                })
                .Fail((ex) =>
                {
                    ShowErrorPopup(ex);
                    HideForm<ProductsList>();
                });
        }

        /// <summary>
        /// Shows the options menu in quick or full mode at the remembered position. It routes
        /// document and selection edits to UpdateCurrentRevision and to the owner's delegates, and
        /// opens artboard, color and new-document flows.
        /// </summary>
        private void uGUI_OptionsMenu(bool isQuickMenu, System.Action onCancelNewDocument = null)
        {
            ShowForm<OptionsMenu>(form =>
            {
                var initialization = form.Initialize(
                    newModeIsQuickMenu: isQuickMenu,
                    quickMenuPosition: quickMenuPosition,
                    onQuickMenuPositionChanged: newPosition => { quickMenuPosition = newPosition; },
                    onDocumentNameChanged: value => UpdateCurrentRevision(documentName: value),
                    onFloorEnabledValueChanged: value => UpdateCurrentRevision(FloorEnabled: value),
                    onSceneDimensionsChanged: value => UpdateCurrentRevision(dimensions: value),
                    onRotationAngleChanged: value => { onSelectedProductRotationChanged(value, null); },
                    onDeleteButton: onDeleteSelectedProducts,
                    onCreateDocument: () =>
                    {
                        // The current document ID is captured before the save, so that cancelling
                        // the new document can switch back to it. If the save fails, no new
                        // document is created.
                        var currentDocumentID = StateController.CurrentDocument.Value.id;

                        SaveCurrentDocument().Done(() =>
                        {
                            CreateAndOpenDocument(
                                isQuickMenu: false,
                                onCancelNewDocument: () => StateController.SetNewCurrentDocument(currentDocumentID,
                                    checkForUnsavedChanges: false,
                                    onError: () => OpenNullDocument(null)));
                        });
                    },
                    onArtboardEditorProduct: (banner, header) =>
                    {
                        // When the artboard closes, the workspace reopens in the same menu mode
                        // and the document is saved.
                        uGUI_Artboard(banner, header, () =>
                        {
                            ShowDocumentForm(isQuickMenu);
                            SaveCurrentDocumentAndLoadNewData();
                        });
                    },
                    onArtboardEditorDocument: header =>
                    {
                        onSceneFloorArtboardNeeded(floorArtboard =>
                        {
                            // The owner passes null when there is no floor artboard, and then no
                            // editor opens.
                            if (floorArtboard != null)
                            {
                                uGUI_Artboard(floorArtboard, header, () =>
                                {
                                    // The edited artboard is applied to the floor before the save,
                                    // so the save includes it.
                                    FloorController.SetFloorArtboard(floorArtboard.Value);
                                    ShowDocumentForm(isQuickMenu);
                                    SaveCurrentDocumentAndLoadNewData();
                                });
                            }
                        });
                    },
                    onMenuModeChangeToQuick: () =>
                    {
                        ShowDocumentForm(isQuickMenu: true);
                        SaveCurrentDocumentAndLoadNewData();
                    },
                    onMenuModeChangeToFull: () => ShowDocumentForm(false),
                    onSelectColorFromListCommand: uGUI_ColorSelector,
                    onSelectColorFromColorPickerCommand: uGUI_ColorPicker,
                    toggleFocusOnSelectedProducts: toggleFocusOnSelectedProducts,
                    onHideButton: () => { },
                    onGroupUngroupCommand: onGroupUngroupCommand,
                    onSetSelectionWidgetsState: onSetSelectionWidgetsState,
                    onCancelNewDocument: onCancelNewDocument);

                // The cached selection is applied when initialization completes, and the returned
                // promise also marks the options menu as open.
                initialization.Done(() =>
                    form.DocumentAndSelectedProductsChanged(productsSelectedCache, false));
                return initialization.Done(() => OptionsMenuOpenedState = true);
            });
        }

        /// <summary>
        /// Shows the mail box. Sending a message shows a notification and leaves the mail box open;
        /// closing it hides the form and calls onClose once the form is gone.
        /// </summary>
        private void uGUI_MailBox(System.Action onClose)
        {
            ShowForm<MailBox>(form => form.Initialize(
                onMessageSend: callbacks =>
                    {
                        ExecuteOnFormIfExists<PopupMessage>(
                            f => { f.ShowNotification("your message has been sent"); });
                        callbacks.ProcessedAndReturnToThisForm();
                    },
                onClose: callbacks =>
                    {
                        HideForm<MailBox>(onClose);
                        callbacks.ProcessedAndOpenAnotherForm();
                    }));
        }

        /// <summary>
        /// Shows a palette of the given colors. Picking one hides the selector and passes the color
        /// on only after the selector has fully closed; cancelling just hides it.
        /// </summary>
        private void uGUI_ColorSelector(Color[] availableColors, Action<Color> onColorSelected)
        {
            ShowForm<ColorSelector>(form => form.Initialize(
                availableColors,
                onCancel: (callbacks) =>
                {
                    HideForm<ColorSelector>();
                    callbacks.ProcessedAndOpenAnotherForm();
                },
                onColorSelected: (color) => HideForm<ColorSelector>(() => onColorSelected(color))));
        }

        /// <summary>
        /// Shows a free color picker starting at the given color; the chosen color is passed on
        /// after the picker has closed.
        /// </summary>
        private void uGUI_ColorPicker(Color selectedColor, Action<Color> onColorSelected)
        {
            ShowForm<ColorPicker>(form => form.Initialize(selectedColor,
                onColorSelected: (color) =>
                    HideForm<ColorPicker>(() => onColorSelected(color))));
        }

        /// <summary>
        /// Confirms a user deletion. On success the dialog closes and the parent list becomes
        /// interactive again. On a server error the error is shown and the dialog stays open.
        /// </summary>
        private void uGUI_MessageConfirmUserDelete(Guid userId, LocalizationKey message, RectTransform image,
            ButtonProcessResultCallbacks parentCallbacks)
        {
            ShowForm<MessageConfirmUserDelete>(form => form.Initialize(userId,
                message,
                (serverError, callbacks) =>
                {
                    if (serverError == ServerError.Undefined)
                    {
                        HideForm<MessageConfirmUserDelete>(() =>
                        {
                            callbacks.ProcessedAndOpenAnotherForm();
                            parentCallbacks.ProcessedAndReturnToThisForm();
                        });
                    }
                    else
                    {
                        ShowError(serverError);
                        callbacks.ProcessedAndReturnToThisForm();
                    }
                },
                image));
        }

        /// <summary>
        /// Confirms a team deletion; success and error are handled the same way as in the user
        /// confirmation above.
        /// </summary>
        private void uGUI_MessageConfirmTeamDelete(Guid teamId, LocalizationKey message, RectTransform image,
            ButtonProcessResultCallbacks parentCallbacks)
        {
            ShowForm<MessageConfirmTeamDelete>(form => form.Initialize(teamId,
                message,
                (serverError, callbacks) =>
                {
                    if (serverError == ServerError.Undefined)
                    {
                        HideForm<MessageConfirmTeamDelete>(() =>
                        {
                            callbacks.ProcessedAndOpenAnotherForm();
                            parentCallbacks.ProcessedAndReturnToThisForm();
                        });
                    }
                    else
                    {
                        ShowError(serverError);
                        callbacks.ProcessedAndReturnToThisForm();
                    }
                },
                image));
        }

        /// <summary>
        /// Confirms a document deletion. The dialog reports no server error, so its callback always
        /// closes it and returns control to the documents list.
        /// </summary>
        private void uGUI_MessageConfirmDocumentDelete(Guid documentID, RectTransform image,
            ButtonProcessResultCallbacks parentCallbacks)
        {
            ShowForm<MessageConfirmDocumentDelete>(form => form.Initialize(documentID,
                (callbacks) =>
                {
                    HideForm<MessageConfirmDocumentDelete>(() =>
                    {
                        callbacks.ProcessedAndOpenAnotherForm();
                        parentCallbacks.ProcessedAndReturnToThisForm();
                    });
                },
                image));
        }

        /// <summary>
        /// Shows a modal OK message. Pressing OK hides it and then runs onOK, if one is given,
        /// after the message has been destroyed.
        /// </summary>
        private void uGUI_MessageOK(LocalizationKey messageText, Action onOK, params object[] args)
        {
            ShowForm<MessageOK>(form => form.Initialize(messageText, (callbacks) =>
            {
                HideForm<MessageOK>(onOK);
                callbacks.ProcessedAndOpenAnotherForm();
            }, args));
        }

        private void uGUI_PopupMessage()
        {
            ShowForm<PopupMessage>(form => form.Initialize());
        }

        private void uGUI_BusyIndicator()
        {
            ShowForm<BusyIndicator>(form => form.Initialize());
        }

        private void uGUI_Background()
        {
            ShowForm<Background>(form => form.Initialize());
        }

        /// <summary>
        /// The tutorial is loaded from a resource path taken from the configuration instead of the
        /// default one.
        /// </summary>
        private void uGUI_Tutorial(Action onDone)
        {
            var path = Core_old.GetConfiguration().GetTutorialCustomPath();

            ShowForm<Tutorial>(
                form =>
                    form.Initialize(onDone), path);
        }

        /// <summary>
        /// Opens the artboard editor with a localized header. All forms close first and selection
        /// widgets turn off. Header and content are set in order after initialization, and onClose
        /// is run by the artboard itself.
        /// </summary>
        private void uGUI_Artboard(ProductControllerOptionBannerMulti bannerMulti, LocalizationKey header,
            Action onClose)
        {
            HideAllForms(() =>
            {
                onSetSelectionWidgetsState(false);
                ShowForm<Artboard>(form => form.Initialize(
                        onClose,
                        toggleFocusOnSelectedProducts,
                        UploadImageRequest,
                        onCanvasNeedsCamera)
                    .Then(() => form.SetHeader(header))
                    .Then(() => form.SetContent(bannerMulti)));
            });
        }

        /// <summary>
        /// Same flow as the overload above, with a plain-text header.
        /// </summary>
        private void uGUI_Artboard(ProductControllerOptionBannerMulti bannerMulti, string header, Action onClose)
        {
            HideAllForms(() =>
            {
                onSetSelectionWidgetsState(false);
                ShowForm<Artboard>(form => form.Initialize(
                    onClose,
                    toggleFocusOnSelectedProducts,
                    UploadImageRequest,
                    onCanvasNeedsCamera)
                    .Then(() => form.SetHeader(header))
                    .Then(() => form.SetContent(bannerMulti)));
            });
        }

        /// <summary>
        /// Shows the language selector. Choosing a language applies it and, once that succeeds,
        /// hides OptionSelector forms and returns control to the parent form; cancelling does the
        /// same without changing the language.
        /// </summary>
        private void uGUI_SelectLanguage(ButtonProcessResultCallbacks parentCallbacks)
        {
            ShowForm<LanguageSelector>(form =>
            {
                return form.Initialize(newLanguage =>
                    {
                        Core_old.GetLocalization().TrySetLanguage(newLanguage, true)
                            .Done(
                                () =>
                                {
                                    HideForm<OptionSelector>(() =>
                                    {
                                        parentCallbacks.ProcessedAndReturnToThisForm();
                                    });
                                }
                            );
                    },
                    callbacks =>
                    {
                        HideForm<OptionSelector>(() =>
                        {
                            parentCallbacks.ProcessedAndReturnToThisForm();
                        });
                        callbacks.ProcessedAndOpenAnotherForm();
                    });
            });
        }

        /// <summary>
        /// Shows the bug-report form. Sending closes it and sends the report in the background
        /// while the main menu shows the sending state. A failed send reopens the form with the
        /// same text so the user can try again.
        /// </summary>
        private void uGUI_ReportBug(ButtonProcessResultCallbacks parentCallbacks, string initReportText = null)
        {
            System.Action onFinally = null;

            ShowForm<ReportBug>(form => form.Initialize(
                initReportText,
                reportText =>
                {
                    HideForm<ReportBug>(() =>
                    {
                        SetReportBugSendingState(true);
                        Core_old.GetLogKeeper().SendBugReport(reportText)
                            .Always(onFinally ?? (onFinally = () => SetReportBugSendingState(false)))
                            .Fail(() => ShowReportBugForm(reportText));
                        // The parent form is released as soon as sending starts, without waiting
                        // for the result.
                        parentCallbacks.ProcessedAndReturnToThisForm();
                    });
                },
                callbacks =>
                {
                    HideForm<ReportBug>(() => { parentCallbacks.ProcessedAndReturnToThisForm(); });
                    callbacks.ProcessedAndOpenAnotherForm();
                }
            ));
        }

        /// <summary>
        /// Shows the full login, optionally prefilled. Its callbacks lead to About, sign-up
        /// (offered only when the configuration allows it), password reset, language selection and,
        /// after a successful login, the tutorial or the recent document.
        /// </summary>
        private void uGUI_LoginFull(string preEnteredUserLoginName)
        {
            ShowForm<LoginFull>(form =>
                form.Initialize(
                    preEnteredUserLoginName,
                    onVersionNumberClicked: () =>
                    {
                        if (Core_old.GetConfiguration().GetShowAboutPageFlag())
                        {
                            HideForm<LoginFull>(() => { uGUI_About(() => { uGUI_LoginFull(preEnteredUserLoginName); }); });
                        }
                    },
                    Core_old.GetConfiguration().GetAllowSignUpFlag(),
                    callbacks =>
                    {
                        HideForm<LoginFull>(() => uGUI_SignUpSignIn());
                        callbacks.ProcessedAndOpenAnotherForm();
                    },
                    failedLoginName =>
                    {
                        // The login name that failed is passed on, so the reset form starts with
                        // it filled in.
                        HideForm<LoginFull>(() => uGUI_ResetPassword(null, failedLoginName));
                    }, callbacks => { uGUI_SelectLanguage(callbacks); },
                    ShowTutorialAndOpenRecentDocument,
                    ex =>
                    {
                        ExecuteOnFormWhenItAppears<PopupMessage>(msgForm =>
                        {
                            msgForm.ShowError(ExceptionsLocalizator.ExceptionToText(ex));
                        });
                    }));
        }

        /// <summary>
        /// Shows the short login for a remembered user, with the same About, reset, language and
        /// success paths as the full login.
        /// </summary>
        private void uGUI_LoginHalf(UserInfo lastKnownUser)
        {
            ShowForm<LoginHalf>(form => { return form.Initialize(
                lastKnownUser,
                    () =>
                    {
                        if (Core_old.GetConfiguration().GetShowAboutPageFlag())
                        {
                            HideForm<LoginHalf>(() =>
                                {
                                    uGUI_About(() =>
                                    {
                                        uGUI_LoginHalf(lastKnownUser);
                                    });
                                }
                            );
                        }
                    },
                    callbacks =>
                    {
                        // Choosing another account forgets the remembered user and opens the full
                        // login prefilled with that user's e-mail.
                        Root.Root.Profile.Authentication.ClearLastLoggedUser();

                        HideForm<LoginHalf>(onDone: () =>
                        {
                            uGUI_LoginFull(lastKnownUser.eMail);
                        });

                        callbacks.ProcessedAndOpenAnotherForm();
                    },
                    failedLoginName =>
                    {
                        HideForm<LoginHalf>(() =>
                        {
                            uGUI_ResetPassword(lastKnownUser,
                                failedLoginName);
                        });
                    }, callbacks => { uGUI_SelectLanguage(callbacks); },
                    ShowTutorialAndOpenRecentDocument,
                    ex =>
                    {
                        ExecuteOnFormWhenItAppears<PopupMessage>(msgForm =>
                        {
                            msgForm.ShowError(ExceptionsLocalizator.ExceptionToText(ex));
                        });
                    }
                );
            });
        }

        /// <summary>
        /// Shows password reset. Sending and cancelling both return to the short login when a
        /// remembered user exists, and otherwise to the full login. A send prefills the address it
        /// was sent to, while a cancel prefills the original name.
        /// </summary>
        private void uGUI_ResetPassword(UserInfo? lastKnownUser, string preEnteredUserLoginName)
        {
            void ReturnToPreviousForm(string email)
            {
                if (lastKnownUser != null)
                {
                    uGUI_LoginHalf(lastKnownUser.Value);
                }
                else
                {
                    uGUI_LoginFull(email);
                }
            }

            ShowForm<ResetPassword>(form => form.Initialize(preEnteredUserLoginName,
                (email, callbacks) =>
                {
                    HideForm<ResetPassword>(() => ReturnToPreviousForm(email));

                    ExecuteOnFormWhenItAppears<PopupMessage>(msgForm =>
                    {
                        msgForm.ShowNotification(LocalizationKey.RecoveryURLSent,
                            email);
                    });
                    callbacks.ProcessedAndOpenAnotherForm();
                },
                callbacks =>
                {
                    HideForm<ResetPassword>(onDone: () =>
                    {
                        ReturnToPreviousForm(preEnteredUserLoginName);
                    });
                    callbacks.ProcessedAndOpenAnotherForm();
                }
            ));
        }

        /// <summary>
        /// Shows the sign-up/sign-in chooser. Its last callback starts the self test through the
        /// owner's delegate after returning control to the form.
        /// </summary>
        private void uGUI_SignUpSignIn()
        {
            ShowForm<SignUpSignIn>(form => form.Initialize
            (
                () =>
                {
                    if (Core_old.GetConfiguration().GetShowAboutPageFlag())
                    {
                        HideForm<SignUpSignIn>(() => { uGUI_About(() => { uGUI_SignUpSignIn(); }); });
                    }
                },
                callbacks =>
                {
                    HideForm<SignUpSignIn>(() =>
                        uGUI_SignUp(uGUIForms.SignUp.FormModes.UserSignUp, null, null, () => uGUI_SignUpSignIn()));
                    callbacks.ProcessedAndOpenAnotherForm();
                },
                () => { HideForm<SignUpSignIn>(() => uGUI_LoginFull(string.Empty)); },
                callbacks => { uGUI_SelectLanguage(callbacks); },
                callbacks =>
                {
                    callbacks.ProcessedAndReturnToThisForm();
                    onStartSelfTest();
                })
            );
        }

        /// <summary>
        /// Shows the sign-up form in the given mode for the given user and team, either of which
        /// may be null. The callbacks cover About, image upload, completion, errors, cancel,
        /// language selection and, after signing up, the tutorial or the recent document.
        /// </summary>
        private void uGUI_SignUp(uGUIForms.SignUp.FormModes mode, Guid? editedUserId, Guid? editedTeamId, System.Action onDone)
        {
            ShowForm<uGUIForms.SignUp>(form => form.Initialize(editedTeamId, editedUserId, () =>
                {
                    if (Core_old.GetConfiguration().GetShowAboutPageFlag())
                    {
                        HideForm<uGUIForms.SignUp>(() => { uGUI_About(() => { uGUI_SignUp(mode, editedUserId, editedTeamId, onDone); }); });
                    }
                }, mode, UploadImageRequest,
                () =>
                {
                    // On completion the form starts closing and onDone runs at once, without
                    // waiting for the hide.
                    HideForm<uGUIForms.SignUp>();
                    onDone();
                }, ex =>
                {
                    // A disconnect shows the offline popup; any other exception is logged and
                    // shown in a modal message.
                    if (ex is DisconnectException)
                    {
                        ExecuteOnFormWhenItAppears<PopupMessage>(msgForm =>
                        {
                            msgForm.ShowError(ServerError.Offline);
                        });
                        return;
                    }

                    ShowMessage(ex);
                },
                callbacks =>
                {
                    HideForm<uGUIForms.SignUp>(onDone);
                    callbacks.ProcessedAndOpenAnotherForm();
                }, callbacks => { uGUI_SelectLanguage(callbacks); },
                ShowTutorialAndOpenRecentDocument,
                error =>
                {
                    ExecuteOnFormWhenItAppears<PopupMessage>(msgForm =>
                    {
                        msgForm.ShowError(error);
                    });
                }));
        }

        /// <summary>
        /// After login: if the tutorial has not been seen, all forms close and it plays, and it is
        /// marked as seen before the recent document opens. Otherwise the recent document opens at
        /// once.
        /// </summary>
        private void ShowTutorialAndOpenRecentDocument()
        {
            if (IxvoNo.uGUIForms.Tutorial.GetAlreadySeenFlag() == false)
            {
                HideAllForms(() =>
                {
                    uGUI_Tutorial(() =>
                    {
                        IxvoNo.uGUIForms.Tutorial.SetAlreadySeenFlag(true);
                        OpenRecentDocument();
                    });
                });
            }
            else
            {
                OpenRecentDocument();
            }
        }

        private void OpenRecentDocument()
        {
            if (Core_old.GetConfiguration().DocViewerMode)
                return; // the doc viewer opens its docid document once logged in
            // A TestTools setting can force a specific document. Guid.Parse throws on a malformed
            // ID, so that setting must hold a valid GUID.
            if (Root.Root.LocalCache.Typed.TryLoad<TestTools>(out var testTools)
                && testTools.openSpecificDocument)
            {
                Guid docId = Guid.Parse(testTools.documentIdToOpen);

                StateController.SetNewCurrentDocument(
                    docId,
                    checkForUnsavedChanges: true,
                    onError: () => OpenNullDocument(null));
            }
            else
            {
                // Otherwise the last opened document is loaded. If none can be found, the last
                // saved or a new document is opened instead.
                Root.Root.Profile.UserDocuments
                    .GetLastOpenedDocument()
                    .Done(
                        (documentInfo) =>
                        {
                            StateController
                                .SetNewCurrentDocument(documentInfo.id,
                                    true,
                                    onError: () => OpenNullDocument(null));
                        }
                    )
                    .Fail(
                        (ex) => OpenLastCreatedDocumentOrCreateNew()
                    );
            }
        }

        /// <summary>
        /// Loads all documents from the server and opens the newest one the user has a revision in.
        /// Without such a document, or if loading fails, a new document is created and opened in
        /// quick-menu mode.
        /// </summary>
        private void OpenLastCreatedDocumentOrCreateNew()
        {
            Root.Root.Profile.UserDocuments
                .GetAll(forceRequestToServer: true)
                .Done((docs) =>
                {
                    ClientInfo.Document? lastSavedDoc = null;

                    foreach (var doc in docs)
                    {
                        if (doc.hasMyRevisions == false)
                            continue;

                        // The strict comparison keeps the first of equal timestamps. Example:
                        // timestamps 5, 9, 9 select the first document with 9.
                        if (!lastSavedDoc.HasValue || lastSavedDoc.Value.timestamp < doc.timestamp)
                            lastSavedDoc = doc;
                    }

                    if (lastSavedDoc != null)
                    {
                        StateController
                            .SetNewCurrentDocument(
                                lastSavedDoc.Value.id,
                                checkForUnsavedChanges: true,
                                onError: () => OpenNullDocument(null)
                            );

                        return;
                    }

                    CreateAndOpenDocument(isQuickMenu: true);
                })
                .Fail(
                    () => CreateAndOpenDocument(isQuickMenu: true)

                );
        }

        /// <summary>
        /// Logs out only when a current user and team exist; otherwise the calling form gets
        /// control back. The save result does not block the logout, and the logout result does not
        /// block the clean-up that follows.
        /// </summary>
        public void Logout(bool forgetUser, ButtonProcessResultCallbacks? callbacks)
        {
            UserInfo user = default;
            TeamInfo team = default;
            if (Root.Root.Profile.TryGetCurrents(out user, out team))
            {
                SaveCurrentDocument().Always(() =>
                {
                    Root.Root.Profile.Authentication.Logout(forgetUser)
                        .Always(() =>
                        {
                            // The global document state is checked for unsaved changes and closed,
                            // and cached data is cleared, before the login form is shown.
                            Core_old.GetDocumentState().CheckUnsavedDocumentChanges();
                            Core_old.GetDocumentState().CloseDocument();

                            Root.Root.Data.ClearMemoryCache();


                            onCloseDocument();
                            HideAllForms(() =>
                            {
                                // Forgetting the user leads to an empty full login; otherwise the
                                // short login is shown for the user captured before logging out.
                                if (forgetUser)
                                {
                                    uGUI_LoginFull(string.Empty);
                                }
                                else
                                {
                                    uGUI_LoginHalf(user);
                                }
                            });

                            // The calling form is released right after the forms start closing,
                            // without waiting for them to close.
                            callbacks?.ProcessedAndOpenAnotherForm();
                        });
                });
            }
            else
            {
                callbacks?.ProcessedAndReturnToThisForm();
            }
        }

        /// <summary>
        /// Shows the teams list and records it as the current menu section. Editing a team opens
        /// that team's member list, and its settings open in the sign-up form. Deleting and merging
        /// open confirmation dialogs.
        /// </summary>
        private void uGUI_TeamsList(EditableListMode mode)
        {
            currentMenuMode = IxvoNo.uGUIForms.MainMenu.Mode.TeamsList;

            ShowForm<TeamsList>(form => form.Initialize(
                mode: mode,
                onMenuButton: () => uGUI_MainMenu(),
                onEditTeam: (editingTeamId, callbacks) =>
                {
                    ShowMenuMode(IxvoNo.uGUIForms.MainMenu.Mode.TeammatesList, editingTeamId);
                    callbacks.ProcessedAndOpenAnotherForm();
                },
                onEditTeamSettings: (editingTeamId, callbacks) =>
                {
                    uGUI_SignUp(uGUIForms.SignUp.FormModes.AdminEditsTeam, null, editingTeamId,
                        () => callbacks.ProcessedAndReturnToThisForm());
                },
                onDeleteTeam: (editingTeamId, teamLogo, callbacks) =>
                {
                    uGUI_MessageConfirmTeamDelete(editingTeamId, LocalizationKey.ConfirmTeamDeleting, teamLogo,
                        callbacks);
                },
                onMergeTeams: (team1Id, team2Id, callbacks) => { uGUI_MergeTeams(team1Id, team2Id, callbacks); },
                onNewTeam: (callbacks) =>
                {
                    // After a new team is created, the list is rebuilt with the same mode so that
                    // it includes the team.
                    uGUI_SignUp(uGUIForms.SignUp.FormModes.AdminCreatesTeam, null, null, () =>
                    {
                        uGUI_TeamsList(mode);
                        callbacks.ProcessedAndReturnToThisForm();
                    });
                }));
        }

        /// <summary>
        /// Shows the merge dialog for two teams. On success it closes, and both the teams list and
        /// the dialog are told how to continue; on a server error the error is shown and the dialog
        /// stays open.
        /// </summary>
        private void uGUI_MergeTeams(Guid team1Id, Guid team2Id, ButtonProcessResultCallbacks callbacks)
        {
            ShowForm<MergeTeams>(form => form.Initialize(team1Id, team2Id,
                (mergeResult, mergeFormCallbacks) =>
                {
                    if (mergeResult == ServerError.Undefined)
                    {
                        HideForm<MergeTeams>(() =>
                        {
                            callbacks.ProcessedAndReturnToThisForm();
                            mergeFormCallbacks.ProcessedAndOpenAnotherForm();
                        });
                    }
                    else
                    {
                        ShowError(mergeResult);
                        mergeFormCallbacks.ProcessedAndReturnToThisForm();
                    }
                }));
        }

        /// <summary>
        /// Shows the members of the given team and records the section. Editing, deleting and
        /// adding members go through the sign-up and confirmation forms, and after an addition the
        /// list is rebuilt for the same team and mode.
        /// </summary>
        private void uGUI_TeammatesList(Guid teamId, EditableListMode mode)
        {
            currentMenuMode = IxvoNo.uGUIForms.MainMenu.Mode.TeammatesList;

            ShowForm<TeammatesList>(form => form.Initialize(
                teamId: teamId,
                mode: mode,
                onMenuButton: () => uGUI_MainMenu(),
                onEditTeammate: (editingUser, callbacks) =>
                {
                    uGUI_SignUp(uGUIForms.SignUp.FormModes.AdminEditsUser, editingUser, null, callbacks.ProcessedAndReturnToThisForm);
                },
                onDeleteTeammate: (teammateId, avatar, callbacks) =>
                {
                    uGUI_MessageConfirmUserDelete(teammateId, LocalizationKey.ConfirmTeammateDeleting, avatar,
                        callbacks);
                },
                onNewTeammate: (callbacks) =>
                {
                    uGUI_SignUp(uGUIForms.SignUp.FormModes.AdminCreatesUserInTeam, null, teamId, () => { uGUI_TeammatesList(teamId, mode); 
                    callbacks.ProcessedAndReturnToThisForm();});
                }));
        }

        /// <summary>
        /// Shows all accounts and records the section. It handles editing, deletion and creation
        /// the same way as the members list, but new accounts are created outside any team.
        /// </summary>
        private void uGUI_AccountsList(EditableListMode mode)
        {
            currentMenuMode = IxvoNo.uGUIForms.MainMenu.Mode.AccountsList;
            ShowForm<AccountsList>(form => form.Initialize(
                mode: mode,
                onMenuButton: () => uGUI_MainMenu(),
                onEditAccount: (editingUser, callbacks) =>
                {
                    uGUI_SignUp(uGUIForms.SignUp.FormModes.AdminEditsUser, editingUser, null, callbacks.ProcessedAndReturnToThisForm);
                },
                onDeleteAccount: (accountId, avatar, callbacks) =>
                {
                    uGUI_MessageConfirmUserDelete(accountId, LocalizationKey.ConfirmUserDeleting, avatar,
                        callbacks);
                },
                onNewAccount: (callbacks) =>
                {
                    uGUI_SignUp(uGUIForms.SignUp.FormModes.AdminCreatesUserInGlobal, null, null, () =>
                    {
                        uGUI_AccountsList(mode);
                        callbacks.ProcessedAndReturnToThisForm();
                    });
                }));
        }

        #endregion
    }
}
