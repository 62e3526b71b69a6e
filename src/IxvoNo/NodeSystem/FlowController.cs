/*
 * Builds the editor's startup: it links the UI node to the scene-controller node through
 * callbacks, then holds back the first form until a language is known, the server state allows
 * work and the app version check passes. Go runs CustomStart as a coroutine. Most UI events are
 * forwarded straight to the scene controller. Opening a document runs a promise chain: revision,
 * then products, then images, then scene load. Saving compares the scene with the stored revision
 * before SaveDocument captures a preview and writes a new revision. Self-tests, image uploads and
 * image-read failures are handled here too; the tests and read failures can send a system log
 * mail.
 */
using System;
using UnityEngine;
using UnityExtensions.MonoBehaviourExtended;
using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine.SceneManagement;
using IxvoNo.Common;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.SceneControllers;
using IxvoNo.Utility;
using UnityExtensions.NodeSystem;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.Helpers;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Common.Promises;
using UnityExtensions;
using System.Collections.Generic;
using IxvoNo.DTS.Products;
using IxvoNo.Root;
using IxvoNo.DTS.Localization;
using IxvoNo.API.Enums;
using UnityEngine.Networking;

namespace IxvoNo.NodeSystem {

	/// <summary>
	/// The three prefab fields are copied into the scene-controller node once during CustomStart,
	/// so reassigning them on this object later does not reach that node.
	/// </summary>
	public class FlowController : Singletone<FlowController> {

		public GameObject SceneEnvironmentPrefab;

		public RotationRing RotationRingPrefab;

		public ScaleHandler ScaleHandlerPrefab;

		/// <summary>
		/// Prepended to every Debug.LogFormat line written by _StartSelfTest.
		/// </summary>
		private const string selfTestLogPrefix = "[SELF-TEST BOT LOG]";

		/// <summary>
		/// Each call starts another CustomStart coroutine, which adds another OnFailToReadImage
		/// subscription and rebinds every UI callback.
		/// </summary>
		public void Go() {
			StartCoroutine(CustomStart());
		}

		private IEnumerator CustomStart() {
			// init
			Root.Root.FileSystemIO.OnFailToReadImage += FileSystemIO_OnFailToReadImage;
			// The same three node instances are captured by all the lambdas below.
			var nodeState = NodesController.GetExistingNodeOrCreateNew<StateNode>();
			var nodeUI = NodesController.GetExistingNodeOrCreateNew<IxvoNo.NodeSystem.Nodes.UI>();
			var nodeSceneController = NodesController.GetExistingNodeOrCreateNew<IxvoNo.NodeSystem.Nodes.SceneController>();

			nodeUI.ApplyDataBankAndLocalizator();
			nodeUI.ApplyStateController(nodeState);

			// Runs after the UI has its data bank, localizator and state node, and before any
			// callbacks are bound.
			NodesController.SetStateAndCloseAllOptionalNodes(NodesControllerStates.Default);

			nodeUI.onProductPlacedOnScene = (productID, startRotation, withInstantPositioning) => {
				nodeSceneController.AddProductToScene(productID, startRotation, withInstantPositioning);
			};
			nodeUI.onInputEvent = nodeSceneController.OnInputEvent;

			// Declared as null first so the lambda can call itself from the retry path; C# does
			// not let a lambda read a local inside that local's own initializer.
			Action<Guid> onDocumentOpened = null;
			nodeUI.onDocumentOpened = onDocumentOpened = (documentId) => {
				// The lock is released on success and on an offline failure. While the retry
				// button is shown it stays set, and the retry sets it again.
				Root.Root.Profile.UserDocuments.SetDocumentLock(true);

				// Filled by the first Done so that the later Then steps can read revision.Data;
				// each step starts only after the previous promise resolves.
				DocumentRevisionInfo revision = default;
				Core_old.GetRevisionByDocId(documentId)
					.Done(_revision => revision = _revision)
					.Then(() => Core_old.GetProductsBank().PrepareProducts(new List<Guid>(revision.Data.GetAllReferencedProducts())))
					.Then(() => Root.Root.Data.Images.PrepareImages(revision.Data.GetAllReferencedImages()))
					.Then(() => BelnoMex.Core.SceneController.LoadDocument(revision.Data))
					.Done(() => {
						Root.Root.Profile.UserDocuments.SetDocumentLock(false);
					})
					.Fail(ex => {
						LogHelper.Collector.LogException(ex);
						// Only an exact Connected state leads to the retry button. Every other
						// state, NoApiKey included, empties the product list and the scene and
						// falls back to a null document.
						if (Root.Root.ServerConnector.State.Value != ConnectionState.Connected) {
							Core_old.GetProductsBank().PrepareProducts(new List<Guid>());
							nodeSceneController.DestroyAll();
							Root.Root.Profile.UserDocuments.SetDocumentLock(false);
							nodeUI.OpenNullDocument(null);
							return;
						}
						Core_old.GetUIRoot().ShowRetryButton().Done(() => {
							onDocumentOpened(documentId);
						});
					});
			};
			nodeUI.onNullDocumentOpened = () => {
				nodeSceneController.DestroyAll();
			};
			nodeUI.onDocumentPropertiesChanged = () => {
				nodeSceneController.UpdateDocumentOptions();
			};
			nodeUI.onCloseDocument = () => {
				nodeSceneController.DestroyAll();
				nodeSceneController.ResetCamera();
			};
			// Set only by a successful version check further down; the loop after that check polls
			// it every frame.
			bool canContinueWorkingOnCurrentVersion = false;
			nodeUI.onSaveDocument = (documentId, onDone) => {
				// determine if we are saving new revision of existing document, or saving a copy of document as new one
				var newRevision = BelnoMex.Core.SceneController.GetCurrent();
				Root.Root.Data.Documents.GetRevisionByDocumentId(documentId)
					.Done(prevRevision => {
						// if product does exist, check if user is the owner of the specified document.
						// (this is normal situation assuming that user is working with growing revision of some document).
						newRevision.ParentRevisionId = prevRevision.id;
						// When ChangesToSave reports THERE_IS_NO_CHANGES, nothing is written and
						// onDone gets NOTHING_TO_SAVE with a null revision id.
						var delta = newRevision.ChangesToSave(prevRevision);
						if (delta != RevisionDelta.THERE_IS_NO_CHANGES) {
							LogHelper.Collector.LogInfo(this, $"save document revision because of revision delta: {delta}, doc id {documentId}");
							// Both revisions are logged in full serialized form before saving.
							LogHelper.Collector.LogInfo(this, "new revision: " + RevisionData.SerializeContent(newRevision));
							LogHelper.Collector.LogInfo(this, "old revision: " + RevisionData.SerializeContent(prevRevision.Data));
							SaveDocument(documentId, newRevision, onDone);
						} else
							onDone(ServerError.NOTHING_TO_SAVE, null);
					})
					.Fail(ex => {
						// if parent product doesn't exist, it means that user 
						// making copy of someone else's document, then we create a new document
						// set current user as owner, and new revision will be published as "root" revision of that new document
						if (ex is DisconnectException) {
							// When offline, the parent cannot be checked, so ParentRevisionId
							// keeps whatever GetCurrent returned and the save goes ahead.
							LogHelper.Collector.LogInfo(this, $"save document revision because of unknown parent (no internet), doc id {documentId}");
							SaveDocument(documentId, newRevision, onDone);
						} else if (ex is NotFoundException) {
							LogHelper.Collector.LogInfo(this, $"save document revision because it's a first revision, doc id {documentId}");
							// A NotFoundException means no stored revision exists, so the parent
							// is cleared and this save becomes the document's root revision; any
							// other error reports UNKNOWN without saving.
							newRevision.ParentRevisionId = null;
							SaveDocument(documentId, newRevision, onDone);
						} else
							onDone(ServerError.UNKNOWN, null);
					});
			};

			nodeUI.onSceneViewModeChanged = nodeSceneController.ChangeDocumentViewMode;
			nodeUI.onSelectedProductRotationChanged = (value, delta) => {
				nodeSceneController.RotateSelectedGroup(value, delta, true);
			};
			nodeUI.onDeleteSelectedProducts = nodeSceneController.DeleteSelectedGroup;
			nodeUI.onCopySelectedGroup = nodeSceneController.CopySelectedGroupAndDrag;
			nodeUI.onGroupDraggableButtonTouch = nodeSceneController.GroupDraggableButtonTouched;
			nodeUI.onGroupUngroupCommand = nodeSceneController.GroupUngroup;
			// These two translators let the UI convert between screen and world positions without
			// holding a reference to the scene node.
			nodeUI.worldToScreenTranslator = nodeSceneController.ResolveScreenByWorldCoordinates;
			nodeUI.screenToWorldTranslator = nodeSceneController.ResolveWorldByScreenCoordinates;
			nodeUI.toggleFocusOnSelectedProducts = nodeSceneController.ToggleFocusOnSelectedProducts;
			nodeUI.onSetSelectionWidgetsState = nodeSceneController.SetSelectionWidgetsState;
			nodeUI.onScreenshotModeChanged = nodeSceneController.ScreenshotModeChanged;
			nodeUI.onRemoveSelection = nodeSceneController.RemoveSelection;
			nodeUI.onCanvasNeedsCamera = nodeSceneController.AttachCameraToCanvas;
			nodeUI.onSceneFloorArtboardNeeded = nodeSceneController.OnSceneFloorArtboardNeeded;

			nodeUI.onImageUploadRequest = (onError, onDone) => {
				UploadImageRequest(onError, onDone);
			};

			nodeUI.onStartSelfTest = () => {
				StartSelfTest(false);
			};

			nodeSceneController.RotationRingPrefab = RotationRingPrefab;
			nodeSceneController.ScaleHandlerPrefab = ScaleHandlerPrefab;
			nodeSceneController.SceneEnvironmentPrefab = SceneEnvironmentPrefab;
			// Completes the two-way link: selection changes in the scene flow back into the UI.
			nodeSceneController.OnSelectedProductsChanged = nodeUI.SelectedProductsChanged;

			yield return new WaitForSeconds(1f);

			// An absolute deadline: if startup reaches this at Time.time 10, the no-connection
			// notice is shown only once Time.time passes 10 plus the default timeout while the
			// language is still Undefined.
			var noInternetTimeout = Time.time + Defaults.TimeoutBeforeShowingNoInternetConnectionMessage;
			while (Core_old.GetLocalization().GetCurrentLanguage() == Language.Undefined) {
				// Passes false until the deadline and true after it, once per frame.
				Core_old.GetUIRoot().SetWaitingForNICStatus(Time.time > noInternetTimeout);
				yield return null;
			}

			// hide if showing
			Core_old.GetUIRoot().SetWaitingForNICStatus(false);

			// waiting for internet if needed
			while (!IsInternetConnectionIsOKToContinueWorking()) {
				// Waits until the server state is Connected or NoApiKey.
				yield return null;
			}

			// check for product version is recent
			Core_old.GetApplicationUpdater().CheckThatMyAppVersionIsRecent()
				.Done(() => {
					canContinueWorkingOnCurrentVersion = true;
				})
				.Fail(() => {
					// On failure the flag stays false, so the loop below never ends and startup
					// stops before the first form.
					Core_old.GetUIRoot().ShowApplicationRestartDialog();
				});
			while (!canContinueWorkingOnCurrentVersion) {
				yield return null;
			}

			nodeUI.PrepareFirstForm();

			// start node flow
			if (Core_old.GetConfiguration().DocViewerMode)
				StartDocViewer(nodeState);
			// Runs in doc-viewer mode as well, since the mode check is not followed by an else.
			StartNormal(nodeUI);

			// Auto mode only launches the bot when both the device-id and command-line checks in
			// _StartSelfTest pass.
			StartSelfTest(true);
		}

		/// <summary>
		/// Shows the first form with the last logged-in user if that lookup succeeds, or with null
		/// if it fails.
		/// </summary>
		private static void StartNormal(Nodes.UI nodeUI) {
#pragma warning disable CS0618 // Type or member is obsolete
			Root.Root.Profile.Authentication.GetLastLoggedUserInfo()
				.Done(userInfo => {
					nodeUI.ShowFirstForm(userInfo);
					//should be set via application starter but usefull in tests
					Core_old.GetLocalization().TrySetLanguage(userInfo.language, false);
				})
				.Fail(ex => {
					nodeUI.ShowFirstForm(null);
				});
#pragma warning restore CS0618 // Type or member is obsolete
		}

		/// <summary>
		/// Does nothing when the "docid" web parameter is missing or is not a valid Guid; an open
		/// failure is only written to the Unity error log.
		/// </summary>
		private static void StartDocViewer(StateNode nodeState) {
			// for current goal - document id is enough for forming link
			if (GetWebParam.TryGetValue("docid", out string guidString)
				&& Guid.TryParse(guidString, out Guid docId)) {
				NodesController.GetExistingNodeOrCreateNew<StateNode>()
					.SetNewCurrentDocument(docId, false, () => {
						Debug.LogError($"can't open document {docId}");
					});
			}
		}

		/// <summary>
		/// Needs a logged-in user, otherwise it reports TOKEN_IS_NULL. A preview shot is posted as
		/// an image and its id stored on the revision. The revision then gets a new Guid and a UTC
		/// timestamp and is saved under the client id. onDone(OK) is called directly after
		/// SaveRevision in the same callback.
		/// </summary>
		private void SaveDocument(Guid documentId, RevisionData newRevision, Action<ServerError, Guid?> onDone) {
			if (!Root.Root.Profile.UserExists.Value) {
				Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.ER15, "user should be logged in to save document");
				onDone(ServerError.TOKEN_IS_NULL, null);
				return;
			}

			Root.Root.CameraController.GetShot(new CameraShotSettings {
				projectionType = CameraShotType.PreviewForAnyNeeds
			}).Done(texture => {
				var imageServersideData = Image.Create(texture);
				Root.Root.Data.Images.Post(imageServersideData);
				newRevision.PreviewImageId = imageServersideData.id;

				var newRevisionId = Guid.NewGuid();
				newRevision.SaveTimeStampUTC = DateTime.UtcNow;
				Root.Root.Profile.UserDocuments.GetClientIdForNewDocuments()
					.Done(clientId => {
						// The revision is attributed to the current user's id, which the
						// UserExists check above expects to be present.
						var revision = new DocumentRevisionInfo(newRevisionId, Root.Root.Profile.CurrentUserInfo.Value.id, newRevision);
						Root.Root.Data.Documents.SaveRevision(clientId, documentId, revision);
						onDone(ServerError.OK, newRevisionId);
					})
					.Fail(() => {
						onDone(ServerError.UNKNOWN, null);
					});
			}).Fail(() => {
				onDone(ServerError.UNKNOWN, null);
			});
		}

		/// <summary>
		/// While the products bank is busy, the start is deferred to a handler chosen by mode,
		/// because the event passes only the busy flag and not the mode.
		/// </summary>
		private void StartSelfTest(bool isAutoStart) {
			if (Core_old.GetProductsBank().IsBusyNow) {
				// must wait until all tasks are done to start self-test
				if (isAutoStart) {
					Core_old.GetProductsBank().OnBusyStateChanged += ProductsBank_OnBusyStateChanged_WaitingToStartAutoSelfTest;
				} else {
					Core_old.GetProductsBank().OnBusyStateChanged += ProductsBank_OnBusyStateChanged_WaitingToStartManualSelfTest;
				}
				return;
			}
			_StartSelfTest(isAutoStart);
		}

		private void ProductsBank_OnBusyStateChanged_WaitingToStartAutoSelfTest(bool isBusy) {
			if (!isBusy) {
				// Unsubscribes on the first not-busy notification, so the self-test starts at most
				// once per subscription.
				Core_old.GetProductsBank().OnBusyStateChanged -= ProductsBank_OnBusyStateChanged_WaitingToStartAutoSelfTest;
				_StartSelfTest(true);
			}
		}

		private void ProductsBank_OnBusyStateChanged_WaitingToStartManualSelfTest(bool isBusy) {
			if (!isBusy) {
				Core_old.GetProductsBank().OnBusyStateChanged -= ProductsBank_OnBusyStateChanged_WaitingToStartManualSelfTest;
				_StartSelfTest(false);
			}
		}

		private void _StartSelfTest(bool isAutoStart) {
			// The bot prefab supplies both the device-id list and the required command-line word.
			var prefab = Root.Root.LocalResources.GetPrefab<SelfTestBot>(true, null);
			Debug.LogFormat("{0}: check for start condition", selfTestLogPrefix);
			// Manual starts skip both checks; auto starts need a match in each.
			if (isAutoStart) {
				var needsToStart = false;
				var myDeviceId = SystemInfo.deviceUniqueIdentifier;

				Debug.LogFormat("{0}: my device id is: {1}", selfTestLogPrefix, myDeviceId);
				// Linear search for an exact string match of this device's unique identifier.
				for (int i = 0; i < prefab.DeviceIDsToAutostart.Length; i++) {
					if (prefab.DeviceIDsToAutostart[i] == myDeviceId) {
						needsToStart = true;
						break;
					}
				}
				Debug.LogFormat("{0}: my device id is {1} in white list", selfTestLogPrefix, needsToStart? "FOUND" : "NOT FOUND");
				if (!needsToStart)
					return;

				var commandArgStart = false;
				var args = Environment.GetCommandLineArgs();
				// Every argument is logged before the search, so the log shows what was checked.
				for (int i = 0; i < args.Length; i++) {
					Debug.LogFormat("{0}: command line arg found: {1}", selfTestLogPrefix, args[i]);
				}
				for (int i = 0; i < args.Length; i++) {
					if (args[i] == prefab.CommandLineSecretWordToStartTest) {
						commandArgStart = true;
						break;
					}
				}
				Debug.LogFormat("{0}: required command line arg is {1} in incoming args", selfTestLogPrefix, commandArgStart? "FOUND" : "NOT FOUND");
				if (!commandArgStart)
					return;
			}

			Debug.LogFormat("{0}: starting self-test", selfTestLogPrefix);
			Instantiate(prefab)
				.onReportNeededToSend = (isOK, report) => {
					Root.Root.Data.Settings.Get(SettingSharedKey.SelfTest_Mails)
						.Done(recipients => {
							var logMail = new SystemLogMail(
								SystemLogMail.LogTypes.ConsoleLog,
								null,
								null,
								isOK ? "Success" : "Fail",
								recipients, 
								report,
								(FileWrapper[])null);
							if (Root.Root.Profile.UserExists.Value) {
								var userInfo = Root.Root.Profile.CurrentUserInfo.Value;
								logMail.SetSender(userInfo.displayName, userInfo.eMail);
							}
							Root.Root.Data.MailSender.SendSystemLog(logMail)
								.Fail(ex => {
									LogHelper.Collector.LogException(new Exception("error sending self-test log:" + Environment.NewLine + report, ex));
								});
						});
				};
		}

		/// <summary>
		/// Rejects images with either side over the maximum, maps a null texture or any load error
		/// to AI04, and stays silent on OperationCanceledException. Otherwise it posts the image
		/// and returns its id and texture.
		/// </summary>
		private void UploadImageRequest(Action<LocalizationKey> onError, Action<Guid, Texture2D> onDone) {
			Root.Root.FileSystemIO.LoadUserImage()
				.Done(texture => {
					if (texture) {
						if ((texture.width > Defaults.MaxUserUploadedImageSize)
							|| (texture.height > Defaults.MaxUserUploadedImageSize)) {
							onError(LocalizationKey.DIALOG_TITLE_IMAGE_SIZE_FAIL_MESSAGE);
							return;
						}
						var imageServersideData = Image.Create(texture);
						Root.Root.Data.Images.Post(imageServersideData);
						onDone(imageServersideData.id, texture);
					} else {
						onError(LocalizationKey.AI04);
					}
				})
				.Fail(ex => {
					if (!(ex is OperationCanceledException))
						onError(LocalizationKey.AI04);
				});
		}

		private void FileSystemIO_OnFailToReadImage(FailToReadImageException ex) {
			// The unreadable file's path and body are attached so the mail carries the file
			// itself.
			var attach = FileWrapper.FromFullPath(ex.imagePath, ex.imageBody);	
			Root.Root.Data.Settings.Get(SettingSharedKey.ImageReadFail_Mails)
				.Done(recipients => {
					var logMail = new SystemLogMail(
						SystemLogMail.LogTypes.ImageReadFail,
						null,
						null,
						"Image failed to decompress",
						recipients,
						"File path: " + ex.imagePath,
						new FileWrapper[] { attach });
					if (Root.Root.Profile.UserExists.Value) {
						var userInfo = Root.Root.Profile.CurrentUserInfo.Value;
						logMail.SetSender(userInfo.displayName, userInfo.eMail);
					}
					Root.Root.Data.MailSender.SendSystemLog(logMail)
						.Fail(ex2 => {
							LogHelper.Collector.LogException(ex2);
						});
				});
		}

		/// <summary>
		/// Counts NoApiKey as workable, unlike the document-open failure path, which treats
		/// everything but Connected as offline.
		/// </summary>
		internal static bool IsInternetConnectionIsOKToContinueWorking() {
			return Root.Root.ServerConnector.State.Value == ConnectionState.NoApiKey
					|| Root.Root.ServerConnector.State.Value == ConnectionState.Connected;
		}
	}
}
