/*
 * Scene node that keeps the list of products placed on the 3D scene and the current selection, and
 * turns pointer input into camera moves or edits of that selection. Documents are loaded by
 * fetching each product's prefab from the products bank and waiting until every product reports it
 * is initialized. Each pointer event is hit-tested against products, rotation rings and scale
 * handlers. A Down event sets currentInputMode, Drag events use that mode to move, rotate or scale
 * the selected group, and Up finishes the action and resets the mode. Each selection change goes
 * out through OnSelectedProductsChanged, so that callback must be set before initialization.
 */
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.Timers;
using IxvoNo.Configuration;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.DTS.Products;
using IxvoNo.NodeSystem.Nodes.SC;
using IxvoNo.Root;
using IxvoNo.SceneControllers;
using static BelnoMex.Core;
using BelnoMex.Products;
using BelnoMex.Scene.Floor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityExtensions.NodeSystem;

namespace IxvoNo.NodeSystem.Nodes
{
	public class SceneController : NodeBase
	{
		/// <summary>
		/// Receives the selection pack, or null when nothing is selected, plus a flag telling
		/// whether the change came from the options menu. It is invoked without a null check, which
		/// is why readiness for init requires it to be set.
		/// </summary>
		public Action<ProductsSelectionPack, bool> OnSelectedProductsChanged { private get; set; }
		/// <summary>
		/// Prefab handed to the selected group when it builds its rotation ring.
		/// </summary>
		public RotationRing RotationRingPrefab;
		/// <summary>
		/// Prefab handed to the selected group when it builds its scale handlers.
		/// </summary>
		public ScaleHandler ScaleHandlerPrefab;
		/// <summary>
		/// Instantiated once by UpdateDocumentOptions when no environment instance exists yet.
		/// </summary>
		public GameObject SceneEnvironmentPrefab;

		//... Private:
		private readonly List<PointerEventData> pressedTaps = new List<PointerEventData>();

		/// <summary>
		/// None lets drags move the camera. The other modes are set on pointer down or by a group
		/// button, read by HandleDrag and HandlePointerUp, and reset to None on pointer up.
		/// DelayedDragStarted blocks new actions while a new product waits for its options before
		/// dragging starts.
		/// </summary>
		private enum InputModes { None = 0, DelayedDragStarted, DraggingSelectedGroup, DraggingGroupHandler, RotatingSelectedGroup, ScalingSelectedGroup }

		/// <summary>
		/// Result of one raycast: the product that was hit and, if the ray struck a widget, that
		/// widget. The product is the widget's owner in that case.
		/// </summary>
		private struct SceneHitInfo
		{
			public NodeSystem.Nodes.SC.Product product;
			public RotationRing rotationRing;
			public ScaleHandler scaleHandler;
		}

		/// <summary>
		/// Allowed area for the group centre on the floor plane. The rect's x is world x and the
		/// rect's y is world z.
		/// </summary>
		private Rect sceneBordersRect;
		/// <summary>
		/// Floor size, read in UpdateDocumentOptions and pushed to the camera controller every
		/// frame.
		/// </summary>
		private Vector3 documentDimensions;
		private SceneFloorController sceneFloorController;
		/// <summary>
		/// True while the camera follows a product. Double click, long tap, drag start and empty
		/// click are ignored while it is set.
		/// </summary>
		private bool cameraFocusIsFreezedToProduct;
		private InputModes currentInputMode;
		private GameObject environmentInstance;
		/// <summary>
		/// Group whose drag handle was touched. On pointer up, the products of the group under the
		/// pointer join this group.
		/// </summary>
		private int? sourceLinkGroupId;
		private List<Product> sceneProducts = new List<Product>();
		/// <summary>
		/// Group built from the selected products. It owns the selection box, the ring and the
		/// handlers, so replacing it always goes through Die first.
		/// </summary>
		private NodeSystem.Nodes.SC.ProductsGroup selectedGroup;
		/// <summary>
		/// Handler grabbed on pointer down. It is read on each scale drag and cleared whenever the
		/// handlers are destroyed.
		/// </summary>
		private ScaleHandler scaleHandlerCurrentlyGrabbed;
		private IInputSystem inputSystem;
		/// <summary>
		/// Grid visibility forced for screenshots; null means screenshots show the grid only in the
		/// top view.
		/// </summary>
		private bool? manualGridVisibleModeForScreenshot;

		//... Methods:
		protected override bool[] EverythingIsReadyForInit() => new bool[]
		{
			SceneEnvironmentPrefab,
			OnSelectedProductsChanged != null,
		};

		protected override void Initialize()
		{
			// Subscribing here rather than in Awake means input is only handled after the node is
			// ready.
			inputSystem = Core_old.InputSystem;
			inputSystem.OnPointerEvent += OnInputEvent;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// inputSystem is only set by Initialize, so the check skips unsubscribing from a node
			// that never initialized.
			if (inputSystem != null)
				inputSystem.OnPointerEvent -= OnInputEvent;
		}

		private void Update()
		{
			// Runs every frame, so the camera always uses the floor size from the latest
			// UpdateDocumentOptions.
			Root.Root.CameraController.SetDocumentDimensions(documentDimensions);
		}

		public void AttachCameraToCanvas(Canvas target) => Root.Root.CameraController.AttachCameraToCanvas(target);

		//... Public methods:
		/// <summary>
		/// Position check from world space to adaptive UI canvas space
		/// </summary>
		public Vector2 ResolveScreenByWorldCoordinates(Vector3 worldCoordinates, Vector2 worldOffsetInCameraSpace, Vector2 screenOffset)
		{
			// The camera controller projects the point with an offset in camera space, and the
			// screen offset is then added in canvas pixels.
			Vector2 screenPosition = Root.Root.CameraController.GetScreenPositionByWorld(worldCoordinates, worldOffsetInCameraSpace);
			return screenPosition + screenOffset;
		}

		/// <summary>
		/// Position check from screen space to world space
		/// </summary>
		public Vector3 ResolveWorldByScreenCoordinates(Vector2 screen)
		{
			// Uses the first collider the ray hits. If nothing is hit, the ray is cut at the
			// ground plane y = 0.
			Ray ray = Root.Root.CameraController.GetCurrentRay(screen);
			if (Physics.Raycast(ray, out RaycastHit hit))
			{
				return hit.point;
			}
			// Example: origin y = 10 and direction y = -0.5 give ratio -20, so the result is
			// origin + 20 * direction, whose y is 10 - 10 = 0.
			float ratio = ray.origin.y / ray.direction.y;
			return ray.origin - (ray.direction * ratio);
		}

		/// <summary>
		/// Main method to load products
		/// </summary>
		/// <param name="products">Products</param>
		/// <param name="onComplete">On complete callback</param>
		public void LoadDocument(ProductData[] products, Action onComplete)
		{
			// The whole reload runs only once the node is initialized, and onComplete fires after
			// every spawn has either finished or failed.
			ExecuteAfterInitialization
			(
				()=>
				{
					// Clears the old selection and product instances before the data cache is
					// emptied and new products are spawned.
					DestroyProductsOnScene();
					Root.Root.Data.ClearMemoryCache();

					if (products != null && products.Length > 0)
					{
						LogHelper.Collector.LogInfo(this, $"loading {products.Length} products");
						// Always means onComplete runs whether the combined promise resolves or
						// fails.
						SpawnProducts(products).Always(onComplete);
					}
					else onComplete();
				}
			);

			// Called right away. It defers its own work until initialization, so the floor and
			// borders are set up by then.
			UpdateDocumentOptions();
		}

		/// <summary>
		/// This method creates collection of products for scene
		/// </summary>
		private IPromise SpawnProducts(IEnumerable<ProductData> products, int? groupId = null)
		{
			List<IPromise> waitCollection = new List<IPromise>();

			foreach (ProductData product in products)
			{
				// A pooled deferred for each product, so Deferred.All waits on one promise per
				// entry in the input.
				Deferred productPromise = Deferred.GetFromPool();
				waitCollection.Add(productPromise);

				Core_old.GetProductsBank().GetProductPrefab(product.BaseProductId)
					.Done
						(
							prefab =>
							{
								var p = new Product(product, prefab);
								// Pasted products all go into the new group passed in, while
								// loaded products keep their saved group.
								p.groupId = groupId.HasValue ? groupId.Value : product.GroupId;
								AddProduct(p);

								// Resolves the slot only once the product's own setup is done, not
								// just when the prefab has arrived.
								p.CallMeWhenInitialized
								(
									()=>
									{
										productPromise.Resolve();
									}
								);
							}
						)
						.Fail
						(
							ex =>
							{
								LogMissingProduct(ex, product);

								productPromise.Resolve();
							}
						);
			}

			return Deferred.All(waitCollection);
		}

		/// <summary>
		/// Looks up a readable name for the missing base product in the local prefab list, falling
		/// back to the id text, then logs the error and shows a localized OK message with that
		/// name.
		/// </summary>
		private void LogMissingProduct(Exception ex, ProductData product)
		{
			PrefabsLister prefabsLister = Root.Root.LocalResources.GetScriptableObject<PrefabsLister>(null);
			string productName;
			string productId = product.BaseProductId.ToString();

			{
				productName = null;

				// Stops at the first entry whose id string equals the product's id.
				foreach (PrefabInfo x in prefabsLister.Products)
				{
					if (string.Equals(x.id, productId))
					{
						productName = x.name;
						break;
					}
				}

				if (string.IsNullOrEmpty(productName))
				{
					productName = productId;
				}
			}

			LogHelper.Collector.LogError(this, $"Unable to find product with BaseProductID: {product.BaseProductId}: {ex}");
			Core_old.GetUIRoot().ShowMessageOK(LocalizationKey._150, productName);
		}

		/// <summary>
		/// Maps keyboard commands to scene actions. False tells the caller the command is not a
		/// scene command.
		/// </summary>
		internal bool TryHandleCommand(InputConfig.Command command)
		{
			switch(command)
			{
				case InputConfig.Command.CopyToClipboard: CopyToClipboard(); return true;
				case InputConfig.Command.PasteFromClipboard: PasteFromClipboard(); return true;
				case InputConfig.Command.DeleteSelection: DeleteSelectedGroup(); return true;
				case InputConfig.Command.SelectAll: SelectAll(); return true;
				case InputConfig.Command.GroupUngroup: GroupUngroup(); return true;
				default: return false;
			}
		}

		/// <summary>
		/// Puts the data of the selected products on the clipboard. The clipboard is cleared when
		/// nothing is selected or the selection has no data, so a later paste never reuses stale
		/// content.
		/// </summary>
		private void CopyToClipboard()
		{
			if (selectedGroup != null)
			{
				var productsData = selectedGroup.GetProductsData();
				if (productsData.Count > 0)
				{
					ClipboardContent newClipboardContent = new ClipboardContent(productsData);
					Root.Root.Clipboard.Set(newClipboardContent);
					return;
				}
			}

			Root.Root.Clipboard.Clear();
		}

		private void PasteFromClipboard()
		{
			ClipboardContent clipboardContent = default;
			// Product content spawns a new group, artboard content is added to each selected
			// product, and banner content is uploaded as an image and then added as an artboard
			// element.
			if (Root.Root.Clipboard.TryGet(ref clipboardContent))
			{
				switch (clipboardContent.type)
				{
					case ClipboardContent.Type.Product:
					{
						if (clipboardContent.products.Count > 0)
						{
							// Saves the state before the paste so it can be undone, and saves
							// again once the new products are placed.
							UndoHistory.RememberState();

							// All pasted products share one new group so they behave as a unit.
							int groupId = GetNextFreeGroupID();
							// New ids stop the copies from clashing with the products they were
							// copied from.
							clipboardContent.products.ForEach(product => product.Id = Guid.NewGuid());

							SpawnProducts(clipboardContent.products, groupId).Done
							(
								() =>
								{
									CreateSelectionBoxForGroupId(groupId, false);
									// Moves the pasted group one unit along +z from its spawn
									// centre, so it does not sit exactly on the source.
									selectedGroup.SetPosition(selectedGroup.center + Vector3.forward);
									UndoHistory.RememberState();
								}
							);

							return;
						}

						break;
					}

					case ClipboardContent.Type.Artboard:
					{
						if (selectedGroup != null)
						{
							foreach (var product in selectedGroup.products)
							{
								product.AddArtboardElements(clipboardContent.artboardElements);
							}
						}

						break;
					}

					case ClipboardContent.Type.Banner:
					{
						if (selectedGroup != null)
						{
							// Upload banner to server and add artboard data to products
							var bannerPixels = clipboardContent.texture;
							Image serverImage = Image.Create(bannerPixels);
							// Posts the image first, because the artboard element refers to the
							// new image's id.
							Root.Root.Data.Images.Post(serverImage);

							var artboardElement = SceneControllers.Helpers.ToArtboardElement(serverImage.id, bannerPixels);
							foreach (var product in selectedGroup.products)
							{
								// Each product gets its own list that holds the one shared
								// element.
								List<ArtboardElement> elements = new List<ArtboardElement>();
								elements.Add(artboardElement);
								product.AddArtboardElements(elements);
							}
						}
						break;
					}
				}
			}
		}

		private void SelectAll()
		{
			// Makes a new selection from every scene product and then rebuilds the box, ring and
			// handlers for it.
			CreateSelectionBoxForProducts(sceneProducts, false);
			SetSelectionWidgetsState(true);
		}

		/// <summary>
		/// Deferred until initialization. It turns follow mode off, creates the environment if
		/// needed, recomputes the drag borders from the floor size, and creates or removes the
		/// floor edges to match the floor-enabled setting.
		/// </summary>
		public void UpdateDocumentOptions()
		{
			Controller floorController = BelnoMex.Core.FloorController;

			ExecuteAfterInitialization(
				() =>
				{
					CameraSetFollowProductMode(false);

					if (!environmentInstance)
						CreateEnvironment();

					documentDimensions = floorController.GetFloorSize();

					// Example: a floor 10 wide along x with extra distance d gives xMin = -(5 + d)
					// and xMax = 5 + d.
					float maxX = documentDimensions.x / 2 + Defaults.MaxDraggingDistanceOutFromScene;
					float maxZ = documentDimensions.z / 2 + Defaults.MaxDraggingDistanceOutFromScene;
					sceneBordersRect = Rect.MinMaxRect(-maxX, -maxZ, maxX, maxZ);

					// The two flags never both hold. When the floor state already matches, neither
					// branch runs and the existing edges are only refreshed below.
					bool needToEnable = !sceneFloorController && floorController.GetFloorEnabled();
					bool needToDisable = sceneFloorController && !floorController.GetFloorEnabled();

					if (needToEnable)
					{
						sceneFloorController = SceneFloorController.CreateSceneEdges();
						// A newly created floor needs its grid visibility applied at once.
						UpdateFloorGrid();
					}
					else if (needToDisable)
					{
						sceneFloorController.DestroySceneEdges();
						sceneFloorController = null;
					}

					if (sceneFloorController)
					{
						// The unit length is passed to the floor edges together with its size and
						// material.
						float metricLength = BelnoMex.Core.MetaController.GetMeasurementUnitLength();
						sceneFloorController.UpdateSceneEdges(floorController.GetFloorSize(), floorController.GetFloorMaterial(), metricLength);
					}
				}
			);
		}

		/// <summary>
		/// Tears down the environment, the floor edges and every product. The selection callback
		/// fires with null at the end.
		/// </summary>
		public void DestroyAll()
		{
			DestroyEnvironment();

			if (sceneFloorController)
			{
				sceneFloorController.DestroySceneEdges();
				sceneFloorController = null;
			}

			DestroyProductsOnScene();
		}

		public void ResetCamera()
		{
			Root.Root.CameraController.ResetCamera();
		}

		/// <summary>
		/// Spawns one product in a new group and picks where to put it. It tries 100 random points
		/// inside the borders and keeps the one with the best score. Optionally it then starts
		/// dragging, and it always saves an undo state once the product's options are applied.
		/// </summary>
		public void AddProductToScene(Guid productId, float startRotation, bool withInstantPositioning)
		{
			Core_old.GetProductsBank().GetProductPrefab(productId).Done
				(
					prefab =>
					{
						var p = new Product(productId, prefab, Vector3.zero, startRotation, null);
						p.groupId = GetNextFreeGroupID();
						AddProduct(p);

						var group = GetGroupById(p.groupId);

						float bestRatio = Mathf.NegativeInfinity;
						Vector3 bestPosition = Vector3.zero;
						// The group's bounds give the height used for the camera distance and the
						// width used to spread the sample points.
						float productHeight = group.bounds.size.y;
						float productWidth = (group.bounds.size.x + group.bounds.size.z) * 0.5f;
						float optimalDistance = Root.Root.CameraController.GetProductBestViewDistance(productHeight);

						Vector3 cameraPosition = Root.Root.CameraController.GetCurrentPosition();
						// Flat camera forward turned 90 degrees around up, giving the sideways
						// direction for the sample columns.
						Vector3 directionCameraPerpendicular = Quaternion.AngleAxis(90, Vector3.up) * Root.Root.CameraController.GetFlatForward();

						for (int i = 0; i < 100; i++)
						{
							Vector3 randomPosition = GetRandomPointInsideSceneBorders();
							group.SetPosition(randomPosition);

							float currentSuitability = 0;

							// Overlapping another product costs a whole point, so a free spot
							// usually wins over a better view.
							if (IntersectsWithOtherProducts(p))
							{
								currentSuitability += -1f;
							}

							// NOTE: This optimization makes new product very close to the line
							// between camera position and predefined optimal point.
							float distanceToCameraCenter = Vector3.Distance(cameraPosition, randomPosition) - optimalDistance;
							// Scores up to 0.5. Example: optimal 4 and actual distance 6 give a
							// difference of 2, so 1 - 0.5 = 0.5, times 0.5 = 0.25. Any distance
							// twice the optimal or more scores 0.
							currentSuitability += Mathf.Clamp01(1f - Mathf.Abs(distanceToCameraCenter / optimalDistance)) * 0.5f;

							// NOTE: This optimization makes the camera see as much of the new product as possible
							for (int columnIndex = -1; columnIndex <= 1; columnIndex++)
							{
								for (int rowIndex = 0; rowIndex <= 2; rowIndex++)
								{
									Vector3 point = randomPosition
										+ (directionCameraPerpendicular * productWidth * columnIndex)
										+ (new Vector3(0, productHeight * 0.5f, 0) * rowIndex);

									if (Root.Root.CameraController.WorldPointWithinCurrentCameraView(point))
									{
										bool reachable = true;

										// NOTE: The point inside camera view also has to be free of obstacles between cameraPosition and point.
										// -1 means any layer
										if (Physics.Linecast(cameraPosition, point, out RaycastHit hit, -1))
										{
											// NOTE: If "point" is inside view but there's an obstacle between "point" and "cameraPosition", we don't consider
											// this point as reachable, because camera view will be obstructed by some obstace.
											reachable = hit.collider.transform.IsChildOf(p.SceneInstance.transform);
										}

										if (reachable)
										{
											currentSuitability += 1f / 3f / 3f;
										}
									}
								}
							}

							// Strict greater-than keeps the first of equal scores. Since the best
							// score starts at negative infinity, the first sample is always taken.
							if(currentSuitability > bestRatio)
							{
								bestRatio = currentSuitability;
								bestPosition = randomPosition;
							}
						}

						group.SetPosition(bestPosition);

						if (withInstantPositioning)
						{
							// Stops other pointer actions from starting while the coroutine waits
							// for the product's options.
							currentInputMode = InputModes.DelayedDragStarted;

							StartCoroutine
							(
								WaitForProductDataApplyAndStart
								(
									group,
									() =>
									{
										// Start dragging
										StartDragging(group);
									}
								)
							);
						}

						// Stop there and save state
						StartCoroutine(WaitForProductDataApplyAndStart(group, () => UndoHistory.RememberState()));
					}
				);
		}

		/// <summary>
		/// Waits until all product options are set, then invokes the action
		/// </summary>
		private IEnumerator WaitForProductDataApplyAndStart(NodeSystem.Nodes.SC.ProductsGroup productsWeShouldWaitFor, Action whatToStartOnDone)
		{
			// Checks once per frame and runs the action in the first frame where every option of
			// every product in the group has a value set.
			while (true)
			{
				bool complete = productsWeShouldWaitFor.products.TrueForAll((p) => p.SceneInstance.AllOptions.TrueForAll((x) => x.HasUnsetValue == false));
				if (complete)
				{
					whatToStartOnDone();
					break;
				}

				yield return null;
			}
		}

		/// <summary>
		/// Builds the data of each scene product for saving. A test option stored in the local
		/// cache can add one extra product with a configured base id at the origin, in group -1.
		/// </summary>
		public ProductData[] GetDocumentProductsAsCacheInputs()
		{
			var allProducts = new List<ProductData>();
			sceneProducts.ForEach(p => allProducts.Add(p.GetProductData()));

			// If the 'Add extra product on document save' test option is enabled,
			// one extra product is added to the list of products whenever the document is saved.
			if (Root.Root.LocalCache.Typed.TryLoad(out TestTools tools))
			{
				if (tools.addExtraProductOnDocumentSave)
				{
					allProducts.Add(new ProductData()
					{
						BaseProductId = Guid.Parse(tools.productIdToAddOnDocumentSave),
						GroupId = -1,
						Id = Guid.NewGuid(),
						Position = Vector3.zero,
						ProductOptionValues = new Dictionary<string, string>(),
						Rotation = 0f,
					});
				}
			}

			return allProducts.ToArray();
		}

		/// <summary>
		/// Each product adds its own counts into the shared dictionary, keyed by product id.
		/// </summary>
		public Dictionary<Guid, ushort> GetDocumentProductsCount()
		{
			var allProducts = new Dictionary<Guid, ushort>();
			sceneProducts.ForEach(p => p.GetProductsCountAdditive(ref allProducts));
			return allProducts;
		}

		public void ChangeDocumentViewMode(DocumentViewMode newViewMode)
		{
			ExecuteAfterInitialization
				(
					() =>
					{
						Root.Root.CameraController.SwitchToNewView(newViewMode);

						// Switching view changes the grid rule, since screenshots show the grid
						// only in top view unless forced.
						UpdateFloorGrid();
					}
				);
		}

		public void SetManualGridVisibleModeForScreenshot(bool? gridVisible)
		{
			// null hands the choice back to the view-based rule in UpdateFloorGrid.
			manualGridVisibleModeForScreenshot = gridVisible;
			UpdateFloorGrid();
		}

		/// <summary>
		/// Does nothing without floor edges. The grid is off in doc viewer mode and always on
		/// outside screenshot mode. In screenshot mode it follows the manual override, or shows
		/// only in top view.
		/// </summary>
		private void UpdateFloorGrid()
		{
			if(sceneFloorController != null)
			{
				if (Core_old.GetConfiguration().DocViewerMode)
				{
					sceneFloorController.SetGridEnabled(false);
				}
				else if (Root.Root.CameraController.InScreenshotMode)
				{
					if(manualGridVisibleModeForScreenshot != null)
					{
						sceneFloorController.SetGridEnabled(manualGridVisibleModeForScreenshot.Value);
					}
					else
					{
						sceneFloorController.SetGridEnabled(Root.Root.CameraController.CurrentViewMode == DocumentViewMode.Top);
					}
				}
				else
				{
					sceneFloorController.SetGridEnabled(true);
				}
			}
		}

		/// <summary>
		/// newRotation sets an absolute angle and takes priority over deltaRotation. The selection
		/// is always sent out afterwards, even when nothing is selected.
		/// </summary>
		public void RotateSelectedGroup(float? newRotation, float? deltaRotation, bool isCommandFromOptionsMenu)
		{
			if (selectedGroup != null)
			{
				if (newRotation != null)
				{
					selectedGroup.SetRotation(newRotation.Value);
				}
				else if (deltaRotation != null)
				{
					selectedGroup.Rotate(deltaRotation.Value);
				}
			}

			SendSelectedProductsList(withHandlers: false, isCallbackAfterOptionsChanged: isCommandFromOptionsMenu);
		}

		/// <summary>
		/// Projects the screen drag onto the ground and takes its dot product with the grabbed
		/// handler's normalized direction, so only the movement along the handler scales the group.
		/// A vertical handler uses the camera's flat forward, with the sign taken from its
		/// direction's y.
		/// </summary>
		private void ScaleSelectedGroup(Vector2 screenDelta)
		{
			Vector3 worldDelta = Root.Root.CameraController.ScreenDeltaToWorldFlatDelta(screenDelta);
			Vector3 directionToDrag = scaleHandlerCurrentlyGrabbed.GetForwardDirection();
			if (scaleHandlerCurrentlyGrabbed.IsVerticalScaler)
			{
				directionToDrag = Root.Root.CameraController.GetFlatForward() * directionToDrag.y;
			}
			float cosAngleBetweenDeltaAndHandler = Vector3.Dot(directionToDrag.normalized, worldDelta);
			Vector3? pivot = null;
			// With the opposite-side mode on, the group scales around the opposite handler, so
			// that side stays in place.
			if (Root.Root.InputManager.GetMode(InputConfig.Mode.ScaleOppositeSide).Value)
			{
				pivot = scaleHandlerCurrentlyGrabbed.GetOppositeHandlerPosition();
			}
			// The signed amount is spread over the handler's axis, so only that axis changes.
			selectedGroup.Scale(cosAngleBetweenDeltaAndHandler * scaleHandlerCurrentlyGrabbed.Axis, pivot);
			SendSelectedProductsList(withHandlers: false, isCallbackAfterOptionsChanged: false);
		}

		/// <summary>
		/// Without a custom centre the camera orbits the centre of the selection bounds. The bounds
		/// diagonal length sets how much area to fit in view. Enabling focus does nothing when
		/// nothing is selected.
		/// </summary>
		public void ToggleFocusOnSelectedProducts(bool focusEnabled, Vector2 screenCenterOffset, Vector3? customRotationCenter, Quaternion? rotation)
		{
			if(focusEnabled)
			{
				if (selectedGroup != null)
				{
					Bounds groupFocusBounds = selectedGroup.bounds;
					if (customRotationCenter == null) customRotationCenter = groupFocusBounds.center;
					float sceneSpaceAreaToFocus = groupFocusBounds.size.magnitude;
					CameraSetFollowProductMode(true, customRotationCenter, sceneSpaceAreaToFocus, rotation, screenCenterOffset);
				}
			}
			else
			{
				CameraSetFollowProductMode(false);
			}
		}

		/// <summary>
		/// Handler for every pointer event from the input system. It removes products whose
		/// instances are gone, hit-tests the pointer, updates the pressed list and then dispatches
		/// by event type. Exceptions are logged so one bad event cannot break the input
		/// subscription.
		/// </summary>
		public void OnInputEvent(PointerEventTypes pointerEventType, PointerEventData pointerEventData)
		{
			try
			{
				ClearDeadProducts();

				Ray ray = Root.Root.CameraController.GetCurrentRay(pointerEventData.position);
				SceneHitInfo hitInfo = CheckHits(ray);

				// The pressed list is updated before dispatch, so Down handlers already count the
				// new pointer.
				RemoveThisPointerFromKnownPressed(pointerEventType, pointerEventData);
				HandlePointerEvent(pointerEventType, pointerEventData, hitInfo);
			}
			catch(Exception e)
			{
				LogHelper.Collector.LogException(e);
			}
		}

		/// <summary>
		/// Removes products whose Unity object was destroyed elsewhere, so later lookups never
		/// touch a dead instance.
		/// </summary>
		private void ClearDeadProducts()
		{
			for (int i = 0; i < sceneProducts.Count; i++)
			{
				if (sceneProducts[i].SceneInstance == null)
				{
					Debug.LogError("scene instance for " + sceneProducts[i].BasePrefab.name + " is destroyed, removing product from scene...");
					// The i-- stops the loop from skipping the element that moves into the removed
					// slot.
					sceneProducts.RemoveAt(i--);
				}
			}
		}

		/// <summary>
		/// Finds what the ray touched. A rotation ring wins over a scale handler, and either maps
		/// to its owner's product. Any other collider maps to the scene product whose instance
		/// contains it. Nothing is hit in doc viewer mode.
		/// </summary>
		private SceneHitInfo CheckHits(Ray ray)
		{
			NodeSystem.Nodes.SC.Product hitProduct = null;
			RotationRing selectedRotationRing = null;
			ScaleHandler selectedScaleHandler = null;

			//... Hit check is disabled / denied in doc viewer mode:
			if (!Core_old.GetConfiguration().DocViewerMode)
			{
				if (Physics.Raycast(ray, out RaycastHit hitInfo, float.MaxValue, -1))
				{
					selectedRotationRing = hitInfo.transform.GetComponentInParent<RotationRing>();
					selectedScaleHandler = hitInfo.transform.GetComponentInParent<ScaleHandler>();
					if (selectedRotationRing != null)
					{
						//... If ring touched, we must find related product
						var owner = selectedRotationRing.Owner;
						hitProduct = sceneProducts.Find(x => x.SceneInstance == owner);
					}
					else if (selectedScaleHandler != null)
					{
						//... If scale handler touched, we must find related product
						var owner = selectedScaleHandler.Owner;
						hitProduct = sceneProducts.Find(x => x.SceneInstance == owner);
					}
					else
					{
						//... Else, hit product is collider parent:
						hitProduct = sceneProducts.Find(x => hitInfo.collider.transform.IsChildOf(x.SceneInstance.transform));
					}
				}

				// A widget whose owner is no longer a scene product is removed, and the hit
				// reports no widget.
				if (selectedRotationRing && hitProduct == null)
				{
					Debug.LogError("rotation ring clicked but it's owner not found, destroying ring...");
					DestroyAllRotationRings();
					selectedRotationRing = null;
				}

				if (selectedScaleHandler && hitProduct == null)
				{
					Debug.LogError("scale handler clicked but it's owner not found, destroying handler...");
					DestroyAllScaleHandlers();
					selectedScaleHandler = null;
				}
			}
			return new SceneHitInfo { product = hitProduct, rotationRing = selectedRotationRing, scaleHandler = selectedScaleHandler };
		}

		/// <summary>
		/// Replaces any earlier entry for this pointer. Up and EndDrag leave it out, so the list
		/// holds only pointers that are still pressed.
		/// </summary>
		private void RemoveThisPointerFromKnownPressed(PointerEventTypes pointerEventType, PointerEventData pointerEventData)
		{
			pressedTaps.RemoveAll(x => x.pointerId == pointerEventData.pointerId);
			if (pointerEventType != PointerEventTypes.Up && pointerEventType != PointerEventTypes.EndDrag)
			{
				pressedTaps.Add(pointerEventData);
			}
		}

		private void HandlePointerEvent(PointerEventTypes pointerEventType, PointerEventData pointerEventData, SceneHitInfo hitInfo)
		{
			switch (pointerEventType)
			{
				case PointerEventTypes.Down: HandlePointerDown(pointerEventData, hitInfo); break;
				case PointerEventTypes.Up: HandlePointerUp(hitInfo); break;
				case PointerEventTypes.DoubleClick: HandleDoubleClick(hitInfo); break;
				case PointerEventTypes.Scroll: HandleScroll(pointerEventData); break;
				case PointerEventTypes.Drag: HandleDrag(pointerEventData); break;
				case PointerEventTypes.LongTap: HandleLongTap(hitInfo); break;
				case PointerEventTypes.Click:
				{
					HandleClick(hitInfo);
					break;
				}
			}
		}

		/// <summary>
		/// A second finger cancels any product action and hands control back to the camera. With a
		/// single pointer on a product, a ring starts rotating and a handler starts scaling.
		/// Otherwise the additive mode toggles whole groups in or out of the selection, and the
		/// normal mode starts dragging or duplicates the group and drags the copy.
		/// </summary>
		private void HandlePointerDown(PointerEventData pointerEventData, SceneHitInfo hitInfo)
		{
			//... If user tries to deal with multiple touches, we have to switch to default camera behaviour
			if (pressedTaps.Count > 1)
			{
				currentInputMode = InputModes.None;
				return;
			}

			//... If current touch is single, we can do something else
			if (currentInputMode == InputModes.None && hitInfo.product != null)
			{
				if(hitInfo.rotationRing)
				{
					//... Start rotating selected group action
					currentInputMode = InputModes.RotatingSelectedGroup;
					// Only the grabbed widget type stays visible during the action. The other type
					// is rebuilt on pointer up.
					DestroyAllScaleHandlers();
					return;
				}
				else if (hitInfo.scaleHandler)
				{
					//... Start scaling selected group action
					currentInputMode = InputModes.ScalingSelectedGroup;
					DestroyAllRotationRings();
					scaleHandlerCurrentlyGrabbed = hitInfo.scaleHandler;
					return;
				}

				if (Root.Root.InputManager.GetMode(InputConfig.Mode.SelectAdditive).Value)
				{
					if (selectedGroup != null && hitInfo.product != null)
					{
						List<NodeSystem.Nodes.SC.Product> newSelection = new List<NodeSystem.Nodes.SC.Product>(selectedGroup.products);

						//... If this is already selected previously, we must remove product from selection. If not - add:
						if (selectedGroup.products.Contains(hitInfo.product))
						{
							//... Check if some item already selected. If so, we have to remove this item from selection. Else - add item to selection
							newSelection.RemoveAll(x=>x.groupId == hitInfo.product.groupId);
						}
						else
						{
							//... Selection members must add all related products:
							newSelection.AddRange(sceneProducts.FindAll(x => x.groupId == hitInfo.product.groupId));
						}

						HideAllSelectionBoxes(false);
						if (newSelection.Count > 0)
						{
							CreateSelectionBoxForProducts(newSelection, false);
							SetSelectionWidgetsState(true);
						}
					}
				}
				else
				{
					if (!cameraFocusIsFreezedToProduct)
					{
						if (Root.Root.InputManager.GetMode(InputConfig.Mode.DuplicateOnDrag).Value)
						{
							CopyGroupAndDrag(hitInfo.product.groupId, default);
						}
						else
						{
							// Dragging a product that is already selected moves the whole
							// selection, which may span several groups. Otherwise only the
							// product's own group moves.
							if (selectedGroup != null && selectedGroup.products.Contains(hitInfo.product))
								StartDragging(selectedGroup);
							else
								StartDragging(GetGroupById(hitInfo.product.groupId));
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a new group object each call from the scene products with that id.
		/// </summary>
		private NodeSystem.Nodes.SC.ProductsGroup GetGroupById(int groupId)
		{
			return new NodeSystem.Nodes.SC.ProductsGroup(sceneProducts.FindAll(x => x.groupId == groupId));
		}

		/// <summary>
		/// Finishes the action that Down started. A group-handle drag released over another group
		/// merges that group into the source group. A product drag settles the group, snaps it and
		/// restores the widgets. Rotating and scaling rebuild the widgets they hid. The mode is
		/// reset and an undo state is saved on every pointer up.
		/// </summary>
		private void HandlePointerUp(SceneHitInfo hitInfo)
		{
			if (currentInputMode == InputModes.DraggingGroupHandler)
			{
				if (hitInfo.product != null && sourceLinkGroupId != null && hitInfo.product.groupId != sourceLinkGroupId)
				{
					int sourceGroupId = sourceLinkGroupId.Value;
					int impactedGroupId = hitInfo.product.groupId;

					// Example: source group 2 dropped on a product of group 5 moves each product
					// of group 5 into group 2.
					SetProductsGroup(sourceGroupId, sceneProducts.FindAll(x => x.groupId == impactedGroupId));

					HideAllSelectionBoxes(false);
					CreateSelectionBoxForGroupId(sourceGroupId, true);
					DestroyAllRotationRings();
					DestroyAllScaleHandlers();
				}
			}
			else if (currentInputMode == InputModes.DraggingSelectedGroup)
			{
				// Drops the group onto what lies below, then applies the final snap, which may
				// move and stack it again.
				StackNow();
				RefreshSnapIndicators(true);
				selectedGroup.DragFinished();
				SnappingController.ProductsMovingFinished();
				SetSelectionWidgetsState(true);
			}
			else if (currentInputMode == InputModes.RotatingSelectedGroup)
			{
				CreateScaleHandlers(selectedGroup);
			}
			else if (currentInputMode == InputModes.ScalingSelectedGroup)
			{
				CreateRotationRing(selectedGroup);
				CreateScaleHandlers(selectedGroup);
			}

			currentInputMode = InputModes.None;
			UndoHistory.RememberState();
		}

		private static void SetProductsGroup(int groupId, List<NodeSystem.Nodes.SC.Product> products)
		{
			products.ForEach(x => x.groupId = groupId);
		}

		/// <summary>
		/// Double-clicking empty space resets the camera focus. Double-clicking a product centres
		/// the camera on its group's bounds while leaving follow mode off.
		/// </summary>
		private void HandleDoubleClick(SceneHitInfo hitInfo)
		{
			if (!cameraFocusIsFreezedToProduct)
			{
				if (hitInfo.product == null)
				{
					CameraSetFollowProductMode(false);
				}
				else
				{
					Bounds groupFocusBounds = GetGroupById(hitInfo.product.groupId).bounds;
					float sceneSpaceAreaToFocus = groupFocusBounds.size.magnitude;
					CameraSetFollowProductMode(false, groupFocusBounds.center, sceneSpaceAreaToFocus);
				}
			}
		}

		/// <summary>
		/// Wheel zoom as a factor: with sensitivity s = 0.1, one step up gives 1/1.1 ≈ 0.91 and one
		/// step down gives 1.1.
		/// </summary>
		private void HandleScroll(PointerEventData pointerEventData)
		{
			Root.Root.CameraController.MakeDeltaDistance(Mathf.Pow(1f / (1f + Defaults.MouseScrollSensitivity), pointerEventData.scrollDelta.y), documentDimensions);
		}

		/// <summary>
		/// Routes each drag step according to the mode set on pointer down. Modes not listed, such
		/// as DelayedDragStarted, ignore the drag.
		/// </summary>
		private void HandleDrag(PointerEventData pointerEventData)
		{
			switch (currentInputMode)
			{
				case InputModes.None:
				{
					// The delta is divided by the number of pressed pointers, so two fingers
					// moving together do not double the speed. Multi-touch or left Shift pans
					// instead of rotating.
					Root.Root.CameraController.RotateOrPan(pointerEventData.delta * (1f / pressedTaps.Count), pressedTaps.Count > 1 || Input.GetKey(KeyCode.LeftShift));

					// Two-pointer pinch: the zoom factor is the old distance over the new one.
					// Fingers moving from 100 to 200 pixels apart give 0.5.
					if (pressedTaps.Count == 2)
					{
						if (pressedTaps[0].button == pressedTaps[1].button)
						{
							//... All mouse buttons supports double resize
							Vector2 oldPosition0 = pressedTaps[0].position;
							Vector2 oldPosition1 = pressedTaps[1].position;
							// Only the pointer that sent this event moved, so only its previous
							// position is rebuilt by subtracting its delta.
							if (pointerEventData == pressedTaps[0]) oldPosition0 -= pointerEventData.delta;
							if (pointerEventData == pressedTaps[1]) oldPosition1 -= pointerEventData.delta;
							float distInPixels = Vector2.Distance(oldPosition0, oldPosition1) / Vector2.Distance(pressedTaps[0].position, pressedTaps[1].position);

							Root.Root.CameraController.MakeDeltaDistance(distInPixels, documentDimensions);
						}
					}
					break;
				}

				case InputModes.DraggingSelectedGroup:
				{
					if (selectedGroup == null)
						break;

					MoveSelectedGroup(Root.Root.CameraController.ScreenDeltaToWorldFlatDelta(pointerEventData.delta));
					// Stacks and refreshes snap indicators on every step, but snapping only moves
					// the group on release.
					StackNow();
					RefreshSnapIndicators(false);
					break;
				}

				case InputModes.RotatingSelectedGroup:
				{
					// The delta is cut to an int first: 3.7 pixels becomes 3 and is then scaled
					// and negated.
					float deltaRotation = -((int)pointerEventData.delta.x) * Defaults.RotationRingSensivity;
					RotateSelectedGroup(null, deltaRotation, false);
					break;
				}

				case InputModes.ScalingSelectedGroup:
				{
					ScaleSelectedGroup(pointerEventData.delta);
					break;
				}
			}
		}

		/// <summary>
		/// Turns a long tap on a product into a selection of its group with drag handles for
		/// linking groups. It is skipped while the selection spans several groups.
		/// </summary>
		private void HandleLongTap(SceneHitInfo hitInfo)
		{
			if (hitInfo.product != null && !cameraFocusIsFreezedToProduct)
			{
				if (selectedGroup != null && !selectedGroup.ProductsBelongToSingleGroup())
					return;

				SnappingController.ProductsMovingFinished();
				HideAllSelectionBoxes(false);
				CreateSelectionBoxForGroupId(hitInfo.product.groupId, withProductDragHandlers: true);
				DestroyAllRotationRings();
				DestroyAllScaleHandlers();

				// A group-handle drag started by the long tap keeps its mode, and any other mode
				// is reset.
				if (currentInputMode != InputModes.DraggingGroupHandler)
				{
					//... If not group button dragging, we are just make a new selection:
					currentInputMode = InputModes.None;
				}
			}
		}

		/// <summary>
		/// Clicking empty space with no action in progress clears the selection and its widgets,
		/// and notifies listeners.
		/// </summary>
		private void HandleClick(SceneHitInfo hitInfo)
		{
			//... No products hit, camera freeze (zoomed mode)?
			if (currentInputMode == InputModes.None && hitInfo.product == null && !cameraFocusIsFreezedToProduct)
			{
				HideAllSelectionBoxes(alsoSendNotification: true);

				DestroyAllRotationRings();
				DestroyAllScaleHandlers();
			}
		}

		/// <summary>
		/// Always refreshes the indicators. Only with actual snapping does it move the group by the
		/// suggested delta and restack it.
		/// </summary>
		private void RefreshSnapIndicators(bool withActualSnapping)
		{
			SnappingController.RefreshSnapPointsIndicators(out bool needSnap, out Vector3 delta);
			if (withActualSnapping)
			{
				if (needSnap)
				{
					MoveSelectedGroup(delta);
					StackNow();
				}
			}
		}

		/// <summary>
		/// The offset is measured from the screen centre, so a pointer at the centre places the
		/// copy exactly over the original.
		/// </summary>
		public void CopySelectedGroupAndDrag(PointerEventData pointerEventData)
		{
			Vector2 screenDelta = pointerEventData.position - 0.5f * new Vector2(Screen.width, Screen.height);
			Vector3 worldOffset = Root.Root.CameraController.ScreenDeltaToWorldFlatDelta(screenDelta);
			CopyGroupAndDrag(selectedGroup, worldOffset);
		}

		private void CopyGroupAndDrag(int groupId, Vector3 offsetFromOrigin)
		{
			CopyGroupAndDrag(GetGroupById(groupId), offsetFromOrigin);
		}

		/// <summary>
		/// Saves undo, copies the group into a new group id, adds the copies to the scene and
		/// offsets them. The copy is dragged, with snapping forced, once its options are applied.
		/// </summary>
		private void CopyGroupAndDrag(NodeSystem.Nodes.SC.ProductsGroup origin, Vector3 offsetFromOrigin)
		{
			UndoHistory.RememberState();

			NodeSystem.Nodes.SC.ProductsGroup repeat = origin.Copy();

			int newGroupId = GetNextFreeGroupID();
			repeat.products.ForEach(p => p.groupId = newGroupId);

			foreach (var product in repeat.products)
				AddProduct(product);
			repeat.SetPosition(repeat.center + offsetFromOrigin);

			currentInputMode = InputModes.DelayedDragStarted;
			StartCoroutine(WaitForProductDataApplyAndStart(repeat, () => StartDragging(repeat, forceSnapping: true)));
		}

		public void GroupDraggableButtonTouched(int sourceGroupId)
		{
			// Sets the mode that HandlePointerUp uses to merge the group under the pointer into
			// this source group.
			currentInputMode = InputModes.DraggingGroupHandler;
			sourceLinkGroupId = sourceGroupId;
		}

		/// <summary>
		/// Needs at least two selected products. A selection from one group is split so each
		/// product gets its own group, and a selection spanning several groups is merged into one
		/// new group.
		/// </summary>
		public void GroupUngroup()
		{
			if (selectedGroup == null || selectedGroup.products.Count < 2)
				return;

			UndoHistory.RememberState();

			if (selectedGroup.ProductsBelongToSingleGroup())
			{
				// All products belongs to single group
				foreach (var product in selectedGroup.products)
				{
					// Each call sees the id given to the previous product, so the selected
					// products, which come from the scene list, each get a different group.
					product.groupId = GetNextFreeGroupID();
				}
			}
			else
			{
				// Some products currently are in other group, so we need to merge all to this new one.
				int createdId = GetNextFreeGroupID();
				foreach (var product in selectedGroup.products)
				{
					product.groupId = createdId;
				}
			}

			SetSelectionWidgetsState(true);
		}

		/// <summary>
		/// Rings and handlers are always rebuilt from scratch. False hides the box but keeps the
		/// selection itself.
		/// </summary>
		public void SetSelectionWidgetsState(bool state)
		{
			DestroyAllRotationRings();
			DestroyAllScaleHandlers();

			if (state)
			{
				if (selectedGroup != null)
				{
					CreateSelectionBoxForProducts(selectedGroup.products, false);
					CreateRotationRing(selectedGroup);
					CreateScaleHandlers(selectedGroup);
				}
			}
			else HideAllSelectionBoxes(false, false);
		}

		public void ScreenshotModeChanged(bool isScreenShotMode)
		{
			Root.Root.CameraController.SetScreenShotMode(isScreenShotMode);
			UpdateFloorGrid();
		}

		public void CameraShotStarted(CameraShotType projectionType)
		{
			foreach (Product product in sceneProducts)
				product.CameraShotStarted(projectionType);
		}

		public void CameraShotCompleted()
		{
			foreach (Product product in sceneProducts)
				product.CameraShotCompleted();
		}

		public void RemoveSelection()
		{
			HideAllSelectionBoxes(true);
		}

		/// <summary>
		/// Removes the selected products from the list before destroying their instances. It then
		/// clears the selection, notifies listeners and asks Unity to unload assets no longer used.
		/// </summary>
		public void DeleteSelectedGroup()
		{
			if (selectedGroup != null)
			{
				UndoHistory.RememberState();

				foreach (var p in selectedGroup.products)
				{
					sceneProducts.Remove(p);
					UnityEngine.Object.Destroy(p.SceneInstance.gameObject);
				}

				DestroyAllRotationRings();
				DestroyAllScaleHandlers();
				SnappingController.ProductsMovingFinished();
				HideAllSelectionBoxes(false);
			}

			selectedGroup = null;
			SendSelectedProductsList(withHandlers: false, isCallbackAfterOptionsChanged: false);

			Resources.UnloadUnusedAssets();
		}

		public void OnSceneFloorArtboardNeeded(Action<ProductControllerOptionBannerMulti> callback)
		{
			// Waits until the floor edges exist, since the artboard belongs to them.
			Timers.WaitForTrue(() => sceneFloorController != null).Done(() => callback(sceneFloorController.ArtboardController));
		}

		public void OnSceneFloorMaterialSelectorNeeded(Action<ProductControllerOptionMaterialSwitcher> callback)
		{
			Timers.WaitForTrue(() => sceneFloorController != null).Done(() => callback(sceneFloorController.MaterialSelector));
		}

		//... Private:
		private void StartDragging(NodeSystem.Nodes.SC.ProductsGroup group, bool forceSnapping = false)
		{
			currentInputMode = InputModes.DraggingSelectedGroup;
			group.DragStarted();
			HideAllSelectionBoxes(true);
			CreateSelectionBoxForGroup(group, false);
			DestroyAllRotationRings();
			DestroyAllScaleHandlers();
			bool shouldSnap = forceSnapping || group.products.Exists(x => x.SceneInstance.SnappingEnabled);
			if (shouldSnap) SnappingController.CreateSnapObjects(GetAllSelectedProducts());
		}

		/// <summary>
		/// Reads selectedGroup lazily, when the snapping controller enumerates it.
		/// </summary>
		private IEnumerable<ProductController> GetAllSelectedProducts()
		{
			foreach (var p in selectedGroup.products)
				yield return p.SceneInstance;
		}

		/// <summary>
		/// Moves the selection, then clamps its centre into the border rect on x and z, keeping y.
		/// </summary>
		private void MoveSelectedGroup(Vector3 offsetToMoveProducts)
		{
			if (selectedGroup != null)
			{
				selectedGroup.Translate(offsetToMoveProducts);

				if (!InsideSceneBorders(selectedGroup.center))
				{
					Vector3 newPosition = ClosestPointInsideSceneBorders(selectedGroup.center);

					selectedGroup.SetPosition(newPosition);
				}
			}
		}

		/// <summary>
		/// Lowers the group by the free space measured beneath it, so it rests on what is below.
		/// </summary>
		private void StackNow()
		{
			if (selectedGroup != null)
			{
				selectedGroup.TranslateVertical(-selectedGroup.CheckUnoccupiedSpaceBeneathMe());
			}
		}

		/// <summary>
		/// Packs the selected products' data, all their options, a live centre getter, the bounds
		/// size and the single-group flag. Listeners get null when nothing is selected.
		/// </summary>
		private void SendSelectedProductsList(bool withHandlers, bool isCallbackAfterOptionsChanged)
		{
			if (selectedGroup != null)
			{
				var allSelectedPrefabOptions = new List<ProductControllerOptionBase>();
				foreach (var p in selectedGroup.products) allSelectedPrefabOptions.AddRange(p.SceneInstance.AllOptions);

				var pack = new ProductsSelectionPack
				(
					selectedGroup.GetProductsData(),
					allSelectedPrefabOptions,
					() => selectedGroup.center,
					selectedGroup.bounds.size,
					withHandlers,
					selectedGroup.ProductsBelongToSingleGroup()
				);

				OnSelectedProductsChanged(pack, isCallbackAfterOptionsChanged);
			}
			else OnSelectedProductsChanged(null, false);
		}

		/// <summary>
		/// Kills the selection first so its widgets go before the products. Instances already
		/// destroyed are skipped.
		/// </summary>
		private void DestroyProductsOnScene()
		{
			if (selectedGroup != null)
			{
				selectedGroup.Die();
				selectedGroup = null;
			}

			for (int i = 0; i < sceneProducts.Count; i++)
			{
				if (sceneProducts[i].SceneInstance)
				{
					UnityEngine.Object.Destroy(sceneProducts[i].SceneInstance.gameObject);
				}
			}

			sceneProducts.Clear();
			SendSelectedProductsList(withHandlers: false, isCallbackAfterOptionsChanged: false);
		}

		private void DestroyEnvironment()
		{
			if (environmentInstance)
			{
				UnityEngine.Object.Destroy(environmentInstance.gameObject);
			}
		}

		private void CreateEnvironment()
		{
			environmentInstance = UnityEngine.Object.Instantiate(SceneEnvironmentPrefab);
		}

		/// <summary>
		/// Hides the selection box, then by default also drops the selection and optionally
		/// notifies listeners.
		/// </summary>
		private void HideAllSelectionBoxes(bool alsoSendNotification, bool removeSelection = true)
		{
			if (selectedGroup != null)
			{
				selectedGroup.HideSelectionBox();
			}

			if (removeSelection)
			{
				if (selectedGroup != null)
				{
					selectedGroup.Die();
					selectedGroup = null;
				}
			}
			if (alsoSendNotification)
			{
				SendSelectedProductsList(false, false);
			}
		}

		private void CreateSelectionBoxForGroupId(int groupId, bool withProductDragHandlers)
		{
			CreateSelectionBoxForProducts(sceneProducts.FindAll(x => x.groupId == groupId), withProductDragHandlers);
		}

		private void CreateSelectionBoxForProducts(List<NodeSystem.Nodes.SC.Product> products, bool withProductDragHandlers)
		{
			var group = new NodeSystem.Nodes.SC.ProductsGroup(products);
			CreateSelectionBoxForGroup(group, withProductDragHandlers);
		}

		/// <summary>
		/// Returns early when the group is already the selection, so it is not killed and rebuilt.
		/// The previous selection is killed before the new box, the raycast grid and the
		/// notification.
		/// </summary>
		private void CreateSelectionBoxForGroup(NodeSystem.Nodes.SC.ProductsGroup group, bool withProductDragHandlers)
		{
			if (selectedGroup == group)
				return;

			if (selectedGroup != null)
			{
				selectedGroup.Die();
				selectedGroup = null;
			}
			selectedGroup = group;

			group.CreateSelectionBox();
			group.PrepareRaycastGrid();
			SendSelectedProductsList(withProductDragHandlers, false);
		}

		private void CreateRotationRing(NodeSystem.Nodes.SC.ProductsGroup group)
		{
			group.CreateRotationRing(RotationRingPrefab);
		}

		private void DestroyAllRotationRings()
		{
			if (selectedGroup != null)
			{
				selectedGroup.DestroyRotationRing();
			}
		}

		private void CreateScaleHandlers(NodeSystem.Nodes.SC.ProductsGroup group)
		{
			group.CreateScaleHandlers(ScaleHandlerPrefab);
		}

		/// <summary>
		/// The grabbed handler reference is cleared too, so scaling cannot use a destroyed handler.
		/// </summary>
		private void DestroyAllScaleHandlers()
		{
			if (selectedGroup != null)
			{
				selectedGroup.DestroyScaleHandler();
			}
			scaleHandlerCurrentlyGrabbed = null;
		}

		/// <summary>
		/// Deferred until initialization. The freeze flag changes only when the camera change is
		/// applied.
		/// </summary>
		private void CameraSetFollowProductMode(bool followProductMode, Vector3? customRotationCenter = null, float? viewArea = null, Quaternion? rotation = null, Vector2? screenCenterOffset = null)
		{
			ExecuteAfterInitialization
			(
				() =>
				{
					Root.Root.CameraController.SetFollowProductMode(followProductMode, customRotationCenter, viewArea, rotation, screenCenterOffset);
					cameraFocusIsFreezedToProduct = followProductMode;
				}
			);
		}

		private bool InsideSceneBorders(Vector3 point)
		{
			return sceneBordersRect.Contains(new Vector2(point.x, point.z));
		}

		private Vector3 ClosestPointInsideSceneBorders(Vector3 point)
		{
			point.x = Mathf.Clamp(point.x, sceneBordersRect.xMin, sceneBordersRect.xMax);
			point.z = Mathf.Clamp(point.z, sceneBordersRect.yMin, sceneBordersRect.yMax);

			return point;
		}

		/// <summary>
		/// Random x and z within the borders, on the ground at y = 0.
		/// </summary>
		private Vector3 GetRandomPointInsideSceneBorders()
		{
			return new Vector3(UnityEngine.Random.Range(sceneBordersRect.xMin, sceneBordersRect.xMax), 0f, UnityEngine.Random.Range(sceneBordersRect.yMin, sceneBordersRect.yMax));
		}

		/// <summary>
		/// True if this product's instance overlaps any other scene product. The product itself is
		/// skipped.
		/// </summary>
		private bool IntersectsWithOtherProducts(NodeSystem.Nodes.SC.Product product)
		{
			for (int i = 0; i < sceneProducts.Count; i++)
			{
				Product productOnScene = sceneProducts[i];

				if (productOnScene != product)
				{
					if (product.SceneInstance.Intersects(productOnScene.SceneInstance))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A product without an instance is logged but still added, and ClearDeadProducts removes
		/// it on the next pointer event.
		/// </summary>
		private void AddProduct(NodeSystem.Nodes.SC.Product product)
		{
			if (!product.SceneInstance)
			{
				Debug.LogError("product add (ID: " + product.ID + ") operation happened (AddProduct) but no scene instance found for this product");
			}

			sceneProducts.Add(product);
		}

		/// <summary>
		/// Smallest positive id not used by any scene product. Groups 1, 2 and 4 give 3.
		/// </summary>
		private int GetNextFreeGroupID()
		{
			int candidate = 1;
			while (sceneProducts.Exists(x => x.groupId == candidate))
				candidate++;

			return candidate;
		}
	}
}
