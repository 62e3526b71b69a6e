/*
 * Drives a camera from keyboard navigation axes and captures the scene into textures. Update reads
 * three signed axes from the input manager and turns them into zoom and rotate-or-pan calls;
 * LateUpdate copies the camera onto a selection camera that draws only the selected-product layer
 * on top with a replacement shader. GetShot picks a screenshot, thumbnail or orthographic
 * projection, returned as a promise and optionally wrapped in UI screenshot mode and an overlay
 * blend. Each capture waits in a coroutine for reflection probes and end of frame, brackets the
 * render with scene controller notifications, swaps and restores camera settings, and reads the
 * pixels back.
 */
using System.Collections;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.CommonControllers;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.Helpers.RealtimeReflectionProbes;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.Root;
using UnityEngine;
using UnityEngine.Rendering;
using UnityExtensions.NodeSystem;

namespace IxvoNo.CameraController
{
    [RequireComponent(typeof(Camera))]
    public class Controller_old : CameraController_old
    {
        /// <summary>
        /// Scales the signed X and Y axes into a pan or rotate delta, together with Time.deltaTime,
        /// in Update.
        /// </summary>
        [SerializeField] private float keyboardMaxPanSpeed = 300;
        [SerializeField] private float keyboardMaxZoomSpeed = 1;
        /// <summary>
        /// Vertical extent of the projection box: it becomes the view height or depth and sets the
        /// camera's y position to half of it.
        /// </summary>
        [SerializeField] private float maxProductHeight = 3f;
        /// <summary>
        /// World-space border added on each side of the projection box and to both the near and far
        /// clip distances.
        /// </summary>
        [SerializeField] private float sceneMargin = 1f;

        /// <summary>
        /// When set, captures clear only depth, so no skybox is drawn behind the scene.
        /// </summary>
        [SerializeField] private bool transparentBackgroundOnScreenshots;
		
        /// <summary>
        /// Secondary camera synced in LateUpdate to draw selected products over the main view.
        /// </summary>
        [SerializeField] private Camera selectionCamera;

        private Camera camera;

        /// <summary>
        /// Signed axis states from the input manager, assigned in Start; Update reads them, so they
        /// must be set before the first Update.
        /// </summary>
        private IStatefulEvent<sbyte> navigationCommandX;
        private IStatefulEvent<sbyte> navigationCommandY;
        private IStatefulEvent<sbyte> navigationCommandZ;
        
        /// <summary>
        /// Zero means the mask has not been looked up yet; LateUpdate fills it from the configured
        /// layer name and repeats the lookup each frame while it stays zero.
        /// </summary>
        private int selectionCullingMask;

        /// <summary>
        /// Uses Unity's overloaded bool conversion, so this turns false once the component is
        /// destroyed even though the reference itself is not null.
        /// </summary>
        public bool IsAlive => this ? true : false;

        protected override void Awake()
        {
            base.Awake();
            camera = GetComponent<Camera>();
        }

        protected override void Start()
        {
            base.Start();
            navigationCommandX = Root.Root.InputManager.GetAxis(InputConfig.Axis.NavigateX);
            navigationCommandY = Root.Root.InputManager.GetAxis(InputConfig.Axis.NavigateY);
            navigationCommandZ = Root.Root.InputManager.GetAxis(InputConfig.Axis.NavigateZ);
        }

        protected override void Update()
        {
            base.Update();
            
            // The zoom delta is set every frame, including zero while the axis is idle, and is not
            // multiplied by deltaTime, unlike panning.
            SetKeyboardZoomDeltaValue(navigationCommandZ.Value * keyboardMaxZoomSpeed, documentDimensions);
            // Pans only while an axis is active; the vector is scaled by frame time and speed,
            // then negated. Example: X = 1, deltaTime 0.02, speed 300 gives (-6, 0).
            if (navigationCommandX.Value != 0 || navigationCommandY.Value != 0)
                RotateOrPan(new Vector2(navigationCommandX.Value, navigationCommandY.Value) * Time.deltaTime * keyboardMaxPanSpeed * -1f, true);
        }

        public Camera GetCamera()
        {
            return camera;
        }

        /// <summary>
        /// Reads the setting as a string and resolves in both branches: an unparsable value or a
        /// failed read gives 0 degrees, and a failed read is also logged.
        /// </summary>
        private IPromise<float> GetRotateTopdownViewAroundYInDegrees()
        {
            var rejectableResult = new Deferred<float>();
            Root.Root.Data.Settings.Get(SettingPrivateKey.RotateTopdownViewAroundYInDegrees).Done(valueStr =>
            {
                if (!Serializator.TryStringToFloat(valueStr, out var valueAsFloat))
                    valueAsFloat = 0f;

                rejectableResult.Resolve(valueAsFloat);
            }).Fail(ex =>
            {
                Debug.LogError($"can't receive RotateTopdownViewAroundYInDegrees: {ex.Message}");
                rejectableResult.Resolve(0f);
            });

            return rejectableResult;
        }
		/// <summary>
		/// Reports the size of the render texture a screenshot would use, chosen the same way
		/// GetScreenshot chooses it.
		/// </summary>
		public Vector2Int GetScreenshotResolution()
        {
            var renderTexture = new RenderTextureHelper().GetRenderTextureForScreenshot();
            return new Vector2Int(renderTexture.width, renderTexture.height);
        }

        /// <summary>
        /// Padding values shrink the normal view to leave bands at the top and bottom; the texture
        /// is chosen and rendered only when the coroutine reaches its callback.
        /// </summary>
        public IPromise<Texture2D> GetScreenshot(float paddingTopNormalized, float paddingBottomNormalized)
        {
            var rejectableResult = new Deferred<Texture2D>();

            // Texture lookup, notifications and render all run inside the callback, after probes
            // are ready and the frame has finished drawing.
            StartCoroutine(WaitForSceneAndEndOfFrame(() =>
            {
                var renderTexture = new RenderTextureHelper().GetRenderTextureForScreenshot();
                CameraShotStarted(CameraShotType.Screenshot);
                RenderScreenshotToTexture(paddingTopNormalized, paddingBottomNormalized, renderTexture);
                CameraShotCompleted();

                rejectableResult.Resolve(ConvertToTexture2D(renderTexture));
            }));

            return rejectableResult;
        }

        /// <summary>
        /// Same flow as GetScreenshot, but with the thumbnail buffer and no padding.
        /// </summary>
        public IPromise<Texture2D> GetThumbnail()
        {
            var rejectableResult = new Deferred<Texture2D>();

            StartCoroutine(WaitForSceneAndEndOfFrame(() =>
            {
                var renderTexture = new RenderTextureHelper().GetRenderTextureForThumbnail();
                CameraShotStarted(CameraShotType.Thumbnail);
                RenderScreenshotToTexture(0f, 0f, renderTexture);
                CameraShotCompleted();

                rejectableResult.Resolve(ConvertToTexture2D(renderTexture));
            }));

            return rejectableResult;
        }

        /// <summary>
        /// Fetches the top-down rotation first and only then waits for the scene; the rotation
        /// affects only Top and Bottom shots.
        /// </summary>
        public IPromise<Texture2D> GetProjection(CameraShotType projectionType)
        {
            var rejectableResult = new Deferred<Texture2D>();
            GetRotateTopdownViewAroundYInDegrees().Done(topDownViewYRotation =>
            {
                StartCoroutine(WaitForSceneAndEndOfFrame(() =>
                {
                    var renderTexture = new RenderTextureHelper().GetRenderTextureForScreenshot();
                    CameraShotStarted(projectionType);
                    RenderProjectionToTexture(renderTexture, projectionType, topDownViewYRotation);
                    CameraShotCompleted();

                    rejectableResult.Resolve(ConvertToTexture2D(renderTexture));
                }));
            });

            return rejectableResult;
        }

        /// <summary>
        /// Notifies the scene controller right before each capture render; CameraShotCompleted
        /// follows in the same callback.
        /// </summary>
        private static void CameraShotStarted(CameraShotType projectionType)
        {
            NodesController.GetExistingNode<SceneController>().CameraShotStarted(projectionType);
        }

        private static void CameraShotCompleted()
        {
            NodesController.GetExistingNode<SceneController>().CameraShotCompleted();
        }

        /// <summary>
        /// Copies GPU pixels into a new ARGB32 texture without mipmaps: the render texture is made
        /// active for ReadPixels, the previous active one is restored, and the source's color and
        /// depth contents are discarded once copied. Apply uploads the read pixels to the new
        /// texture.
        /// </summary>
        private static Texture2D ConvertToTexture2D(RenderTexture renderTexture)
        {
            var newTexture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);

            var oldActiveState = RenderTexture.active;
            RenderTexture.active = renderTexture;
            newTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            RenderTexture.active = oldActiveState;
            renderTexture.DiscardContents(true, true);

            newTexture.Apply();
            return newTexture;
        }

        /// <summary>
        /// Adds a ReflectionProbeManager if the object has none, polls once per frame until its
        /// WaitForProbes promise resolves, then waits for end of frame before invoking onDone.
        /// </summary>
        private IEnumerator WaitForSceneAndEndOfFrame(System.Action onDone)
        {
            var reflectionProbeManager = GetComponent<ReflectionProbeManager>();
            if (reflectionProbeManager == null)
                reflectionProbeManager = gameObject.AddComponent<ReflectionProbeManager>();

            var reflectionProbesReady = false;
            reflectionProbeManager.WaitForProbes().Done(() => reflectionProbesReady = true);

            while (!reflectionProbesReady)
            {
                yield return null;
            }

            // Waiting for end of frame lets this frame's normal rendering finish before the extra
            // capture render.
            yield return new WaitForEndOfFrame();
            onDone();
        }

        /// <summary>
        /// Temporarily points the camera at renderTarget with the capture clear flags, optionally
        /// replaces the projection to add padding, renders once, then resets the projection and
        /// restores the flags and target.
        /// </summary>
        private void RenderScreenshotToTexture(float paddingTopNormalized, float paddingBottomNormalized, RenderTexture renderTarget)
        {
            var clearFlags = camera.clearFlags;
            var targetTexture = camera.targetTexture;

            camera.clearFlags = this.transparentBackgroundOnScreenshots ? CameraClearFlags.Depth : CameraClearFlags.Skybox;
            camera.targetTexture = renderTarget;

            // The padded projection is built only when either side is non-zero; otherwise the
            // camera's normal projection is used.
            if (!Mathf.Approximately(paddingTopNormalized, 0f) || !Mathf.Approximately(paddingBottomNormalized, 0f))
            {
                // extend the viewport upwards/downwards beyond standard projection matrix
                var paddingTotalNormalized = paddingBottomNormalized + paddingTopNormalized;
                // Shrinks the view to 1 minus the total padding and shifts it by half the
                // top-bottom difference divided by that scale, so the total must stay below 1.
                // Example: top 0.2, bottom 0 gives scale 0.8 and offcenter y = 0.1 / 0.8 = 0.125.
                var aspectRatioScale = 1f - paddingTotalNormalized;
                var offcenter = new Vector2(0f, (paddingTopNormalized - paddingBottomNormalized) * 0.5f) * (1f / aspectRatioScale);

                if (camera.orthographic)
                {
                    // Orthographic: the half-height shrinks by the same scale, and the aspect
                    // comes from the target texture, not the screen.
                    var orthographicSize = camera.orthographicSize * aspectRatioScale;
                    var aspect = (float)renderTarget.width / renderTarget.height;
                    camera.projectionMatrix = ProjectionMatrixUtility.GetMatrixOrthographic(camera.nearClipPlane, camera.farClipPlane, aspect, orthographicSize, offcenter);
                }
                else
                {
                    // Perspective: scales the tangent of half the field of view, not the angle.
                    // Example: 60° with scale 0.8 gives tan 30° = 0.577, times 0.8 = 0.462, atan
                    // 24.8°, doubled to 49.6°.
                    var fieldOfView = Mathf.Atan(Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * aspectRatioScale) * 2f * Mathf.Rad2Deg;
                    var aspect = (float)renderTarget.width / renderTarget.height;
                    camera.projectionMatrix = ProjectionMatrixUtility.GetMatrixPerspective(camera.nearClipPlane, camera.farClipPlane, aspect, fieldOfView, offcenter);
                }
            }

            camera.Render();
            // Puts the camera back on its automatic projection, undoing any padded matrix set
            // above.
            camera.ResetProjectionMatrix();

            camera.clearFlags = clearFlags;
            camera.targetTexture = targetTexture;
        }

        /// <summary>
        /// Renders an orthographic view of the document box from above the origin; the shot type
        /// picks the view direction and which of the document size and maxProductHeight give width,
        /// height and depth.
        /// </summary>
        private void RenderProjectionToTexture(RenderTexture renderTarget, CameraShotType projectionType, float topDownViewYRotation)
        {
            float width;
            float height;
            float depth;
            Vector3 cameraLocalDirection;
            var upwards = Vector3.up;

            // The default branch covers Back and any other value not listed, looking along -Z.
            switch (projectionType)
            {
                case CameraShotType.Top:
                    width = documentDimensions.x;
                    height = documentDimensions.z;
                    depth = maxProductHeight;
                    cameraLocalDirection = Vector3.down;
                    // For top and bottom views, the image's up direction is world forward turned
                    // about Y by the stored setting.
                    upwards = Quaternion.AngleAxis(topDownViewYRotation, Vector3.up) * Vector3.forward;
                    break;

                case CameraShotType.Bottom:
                    width = documentDimensions.x;
                    height = documentDimensions.z;
                    depth = maxProductHeight;
                    cameraLocalDirection = Vector3.up;
                    upwards = Quaternion.AngleAxis(topDownViewYRotation, Vector3.up) * Vector3.forward;
                    break;

                case CameraShotType.Right:
                    width = documentDimensions.z;
                    height = maxProductHeight;
                    depth = documentDimensions.x;
                    cameraLocalDirection = Vector3.right;
                    break;

                case CameraShotType.Left:
                    width = documentDimensions.z;
                    height = maxProductHeight;
                    depth = documentDimensions.x;
                    cameraLocalDirection = Vector3.left;
                    break;

                case CameraShotType.Front:
                    width = documentDimensions.x;
                    height = maxProductHeight;
                    depth = documentDimensions.z;
                    cameraLocalDirection = Vector3.forward;
                    break;

                default:
                    width = documentDimensions.x;
                    height = maxProductHeight;
                    depth = documentDimensions.z;
                    cameraLocalDirection = Vector3.back;
                    break;
            }

            // Fits the box plus margin on both axes: the larger of the half-height and the
            // half-width converted by the target's aspect. Example: width 4, height 3, margin 1,
            // 2048x1024 target: half-height 2.5, half-width 3 × 0.5 = 1.5, so size 2.5.
            var orthographicHalfHeight = height * 0.5f + sceneMargin;
            var orthographicHalfWidth = width * 0.5f + sceneMargin;
            var orthographicSize = Mathf.Max(orthographicHalfHeight, orthographicHalfWidth * renderTarget.height / renderTarget.width);

            // Every camera property changed below is saved here and restored right after the
            // render, leaving the interactive view as it was.
            var priorPosition = camera.transform.position;
            var priorRotation = camera.transform.rotation;
            var priorOrthographic = camera.orthographic;
            var priorOrthographicSize = camera.orthographicSize;
            var priorClearFlags = camera.clearFlags;
            var priorTargetTexture = camera.targetTexture;
            var priorNearClip = camera.nearClipPlane;
            var priorFarClip = camera.farClipPlane;

            camera.transform.position = new Vector3(0, maxProductHeight * 0.5f, 0);
            camera.transform.rotation = Quaternion.LookRotation(cameraLocalDirection, upwards);
            camera.orthographic = true;
            camera.orthographicSize = orthographicSize;
            camera.clearFlags = this.transparentBackgroundOnScreenshots ? CameraClearFlags.Depth : CameraClearFlags.Skybox;
            camera.targetTexture = renderTarget;
            // The near plane is set behind the camera, so the view volume reaches the margin past
            // both faces of the box around the camera's position.
            camera.nearClipPlane = -depth * 0.5f - this.sceneMargin;
            camera.farClipPlane = depth * 0.5f + this.sceneMargin;
            camera.Render();

            camera.transform.position = priorPosition;
            camera.transform.rotation = priorRotation;
            camera.orthographic = priorOrthographic;
            camera.orthographicSize = priorOrthographicSize;
            camera.clearFlags = priorClearFlags;
            camera.targetTexture = priorTargetTexture;
            camera.nearClipPlane = priorNearClip;
            camera.farClipPlane = priorFarClip;
        }

        /// <summary>
        /// Routes by projectionType, turns UI screenshot mode on and off around the capture when
        /// requested, and chains an overlay blend when an overlay is given.
        /// </summary>
        public IPromise<Texture2D> GetShot(CameraShotSettings settings)
        {
            // Screenshot mode is switched on synchronously, before the capture coroutine starts.
            if (settings.setUIScreenshotMode)
            {
                NodesController.GetExistingNode<NodeSystem.Nodes.UI>().onScreenshotModeChanged.Invoke(true);
            }

            IPromise<Texture2D> promise;
            if (settings.projectionType == CameraShotType.Screenshot)
            {
                promise = this.GetScreenshot(settings.paddingTopNormalized, settings.paddingBottomNormalized);
            }
            else if (settings.projectionType == CameraShotType.Thumbnail)
            {
                promise = this.GetThumbnail();
            }
            else
            {
                promise = this.GetProjection(settings.projectionType);
            }

            // Screenshot mode is switched off whether the capture succeeds or fails; the UI node
            // is fetched now, not when the promise settles.
            if (settings.setUIScreenshotMode)
            {
                var uiNode = NodesController.GetExistingNode<NodeSystem.Nodes.UI>();
                promise.Always(() => uiNode.onScreenshotModeChanged.Invoke(false));
            }

            // With an overlay, the returned promise settles with the blended texture, and a
            // failure of either the capture or the blend rejects it.
            if (!(settings.overlay is null))
            {
                var promiseComposite = new Deferred<Texture2D>();
                
                promise.Done(tex =>
                {
                    BelnoMex.ImageTools.Blender.Blend(tex, settings.overlay)
                        .Done(blendedTexture => promiseComposite.Resolve(blendedTexture))
                        .Fail(ex => promiseComposite.Reject(ex));
                }).Fail(ex => promiseComposite.Reject(ex));

                return promiseComposite;
            }
            else
            {
                return promise;
            }
        }
		
		/// <summary>
		/// LateUpdate runs after every Update, so the selection camera copies the main camera's
		/// final state for this frame and draws after it at depth plus one without clearing,
		/// showing only the selected layer.
		/// </summary>
		private void LateUpdate()
        {
            if (selectionCullingMask == 0)
            {
                selectionCullingMask = LayerMask.GetMask(Root.Root.GlobalConfig.scene.productLayerSelected);
            }

            // CopyFrom overwrites every setting, so the clear flags, mask, depth and replacement
            // shader must be applied again each frame.
            this.selectionCamera.CopyFrom(this.camera);
            this.selectionCamera.clearFlags = CameraClearFlags.Nothing;
            this.selectionCamera.cullingMask = this.selectionCullingMask;
            this.selectionCamera.depth = this.camera.depth + 1;
                        
            // Objects are drawn with the subshader of the selection shader whose RenderType tag
            // matches their own.
            this.selectionCamera.SetReplacementShader(Root.Root.GlobalConfig.scene.selectionShader, "RenderType");
        }
    }
}
