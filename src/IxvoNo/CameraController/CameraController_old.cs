/*
 * Orbits a Unity camera around a navigation center. Each frame, Update eases the distance, angles,
 * center and screen offset toward optional goal values, then SetCam rebuilds the transform from
 * them. The input handlers change current values directly. SetFollowProductMode sets goals and
 * caches the pre-follow view, so leaving follow mode eases back to it. While switchingToViewMode
 * is set, Update only drives angles and field of view toward the 2D or 3D targets, and the input
 * handlers return early. Awake must run before any member that touches myCamera.
 */
using UnityEngine;
using IxvoNo.DTS.Enums;
using IxvoNo.Data;
using UnityExtensions.Extensions;

namespace IxvoNo.CameraController
{
    /// <summary>
    /// Guarantees the Camera that Awake fetches with GetComponent, which every projection call
    /// depends on.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class CameraController_old : MonoBehaviour
    {
        #region Constants
        /// <summary>
        /// Floor for divisors such as the tangent of a near-zero field of view, so a division by
        /// zero cannot produce infinity or NaN.
        /// </summary>
        protected const float epsilon = 1e-6f;
        /// <summary>
        /// Distance from the navigation center along the camera's back axis; SetCam places the
        /// camera this far away.
        /// </summary>
        protected float cameraDistance = Defaults.DefaultCameraDistance;
        protected float cameraAngleX = cameraAngleXFor3D;
        protected float cameraAngleY = cameraAngleYFor3D;
        /// <summary>
        /// A null goal means no easing is running; Update moves the current value toward a set goal
        /// and clears it once reached.
        /// </summary>
        protected float? goalDistance;
        protected float? goalCameraAngleX;
        protected float? goalCameraAngleY;
        // Navigate around this point in 3D, i.e. if current mode is 2D mode, then navigation center will be (0)
        protected Vector3? goalCameraNavigateCenter = Vector3.up;
        /// <summary>
        /// SetCam(init: true) in Start resets this and clears goalCameraNavigateCenter before the
        /// first Update, so the initial Vector3.up goal is never eased toward.
        /// </summary>
        protected Vector3 currentCameraNavigateCenter = Vector3.zero;

        // Screen focus center offsets navigation center in world space. I.e. if we have navigation center
        // being (0;Defaults.HeightOfCameraRotationCenter;0) and offsetCenter being (50;25) then current
        // document rotation center will be at x - 50; y = Defaults.HeightOfCameraRotationCenter + 25 in terms of
        // on-screen coordinates. This is typically used with some unclickable UI elements that actually
        // "cuts" whole display by half horizontally, so the 3D objects looks like it actually placed in the
        // center of the display. Also there is option, that changes between relative screen offset
        // and absolute screen offset - in most cases it is not relevant - screen offset is relative and
        // it works best
        protected Vector2? goalScreenOffsetCenter = Vector2.zero;
        /// <summary>
        /// Measured in screen pixels; SetCam converts it to world units with
        /// GetScreenPixelSizeInWorldUnits.
        /// </summary>
        protected Vector2 currentScreenOffsetCenter = new Vector2(0, 0);
        #endregion
        #region Cached Variables
        // Following product mode - used when customer sees the preview of viewing product, platform enters
        // product following mode, when lets say theoretical value don't work anymore and we need camera to 
        // change it's system to focus on product. After we enter following product mode and exit it
        // back, the camera system uses cached values to give consistency in camera movement
        protected bool followProductMode = false;
        /// <summary>
        /// Written when follow mode is entered and handed back as goals when it is left.
        /// </summary>
        protected Vector3 cachedGoalCameraNavigateCenter;
        protected float cachedCameraDistance;
        protected float cachedCameraAngleX;
        protected float cachedCameraAngleY;

        // If switchingToViewMode.HasValue then specific behavoir of view mode change should be obeyed
        protected DocumentViewMode? switchingToViewMode;
        // 2D/3D mode
        protected bool currentlyIn2DMode = false;
        // In screenshot mode related changes of controllable clickable object shouldn't be affected
        // in this camera system, usally this system should be just disabled (the game object which has
        // CameraController script attached should be disable), but in platform we need some visual functionality
        // such as attach camera to UI canvas such that UI would overay 3D window in camera display, so we calculate
        // UI coordinates of 3D interactive element
        protected bool currentlyInScreenshotMode = false;
        /// <summary>
        /// Grows by deltaTime on each call while a zoom key is held and resets to 0 on release, so
        /// keyboard zoom accelerates the longer it is held.
        /// </summary>
        protected float keyboardZoomSpeed = 0;
        #endregion


        #region Static constants
        /// <summary>
        /// Switch duration in seconds; both smooth-change helpers divide their rates by half of it.
        /// </summary>
        protected const float timeFor2D3DSwitch = 0.33f;
        /// <summary>
        /// The 2D view looks straight down (pitch 90, yaw 180); the value is also used as the angle
        /// switch rate numerator and as the rotate drag scale.
        /// </summary>
        protected const float cameraAngleXFor2D = 90;
        protected const float cameraAngleYFor2D = 180;
        protected const float cameraAngleXFor3D = 20;
        protected const float cameraAngleYFor3D = 160;
        #endregion
        protected Camera myCamera;
        protected Vector3 documentDimensions;
        protected System.DateTime lastTimeCameraChangedUTC;

        #region Monobehaviour

        protected virtual void Awake()
        {
            myCamera = GetComponent<Camera>();
        }
        protected virtual void Start() => SetCam(init: true);
        protected virtual void Update()
        {
            // The && short-circuits, so the angles start moving only after the field-of-view
            // change reports done: the camera leaves orthographic and widens first, then tilts.
            if (switchingToViewMode.HasValue && switchingToViewMode.Value == DocumentViewMode.ViewMode3D)
            {
                if (this.ApplyCameraFOVSmoothChange(defaultCameraFOV) && this.ApplyCameraAnglesSmoothChange(cameraAngleXFor3D, cameraAngleYFor3D))
                {
                    currentlyIn2DMode = false;
                    this.switchingToViewMode = null;
                }
            }
            else if (switchingToViewMode.HasValue && switchingToViewMode.Value == DocumentViewMode.ViewMode2D)
            {
                // The reverse order applies here: tilt to top-down first, then narrow the field of
                // view to 0, which flips the camera to orthographic.
                if (this.ApplyCameraAnglesSmoothChange(cameraAngleXFor2D, cameraAngleYFor2D) && this.ApplyCameraFOVSmoothChange(0))
                {
                    currentlyIn2DMode = true;
                    this.switchingToViewMode = null;
                }
            }
            else
            {
                // With no switch pending, each goal eases independently and is cleared on arrival,
                // so later user input is not pulled back toward it.
                if (goalDistance.HasValue)
                {
                    cameraDistance = Mathf.MoveTowards(cameraDistance, goalDistance.Value, Time.deltaTime * Defaults.CameraChangePositionSpeed);
                    if (Mathf.Approximately(cameraDistance, goalDistance.Value))
                        goalDistance = null;
                }

                // In 2D mode the angle goals are left set but not applied, so they resume once the
                // view returns to 3D.
                if (goalCameraAngleX.HasValue && !currentlyIn2DMode)
                {
                    cameraAngleX = Mathf.MoveTowards(cameraAngleX, goalCameraAngleX.Value, Time.deltaTime * Defaults.CameraAutoRotationSpeed);
                    if (Mathf.Approximately(cameraAngleX, goalCameraAngleX.Value))
                        goalCameraAngleX = null;
                }

                if (goalCameraAngleY.HasValue && !currentlyIn2DMode)
                {
                    // Shifts the goal yaw by 360 toward the current yaw to take the short way
                    // round. For example, current 10 and goal 350 differ by 340, sign(10 - 350) is
                    // -1, and the goal becomes -10, a 20 degree turn.
                    while (Mathf.Abs(goalCameraAngleY.Value - cameraAngleY) > 185)
                        this.goalCameraAngleY += 360 * Mathf.Sign(cameraAngleY - goalCameraAngleY.Value);
                    cameraAngleY = Mathf.MoveTowards(cameraAngleY, goalCameraAngleY.Value, Time.deltaTime * Defaults.CameraAutoRotationSpeed);
                    if (Mathf.Approximately(cameraAngleY, goalCameraAngleY.Value))
                        goalCameraAngleY = null;
                }

                if (goalCameraNavigateCenter.HasValue)
                {
                    // A Lerp with a clamped per-frame factor gives an exponential approach; the
                    // goal is dropped once the squared gap is under 1e-3, roughly 0.03 units.
                    currentCameraNavigateCenter = Vector3.Lerp(currentCameraNavigateCenter, goalCameraNavigateCenter.Value,
                        Mathf.Clamp01(Time.deltaTime * Defaults.CameraChangePositionSpeed));
                    if ((goalCameraNavigateCenter.Value - currentCameraNavigateCenter).sqrMagnitude < 1e-3f)
                        goalCameraNavigateCenter = null;
                }

                if(goalScreenOffsetCenter.HasValue)
                {
                    // The step scales with Screen.width, so the offset's speed is relative to the
                    // screen size.
                    currentScreenOffsetCenter = Vector2.MoveTowards(currentScreenOffsetCenter, goalScreenOffsetCenter.Value,
                        Defaults.CameraScreenFocusCenterChangeSpeed * Screen.width * Time.deltaTime);
                    if ((goalScreenOffsetCenter.Value - currentScreenOffsetCenter).sqrMagnitude < 1e-3f)
                        goalScreenOffsetCenter = null;
                }
            }

            // Runs every frame, including during view switches, so the transform follows the
            // values updated above.
            SetCam(init:false);
        }
        public void SetDocumentDimensions(Vector3 documentDimensions)
        {
            this.documentDimensions = documentDimensions;
        }
        /// <summary>
        /// Moves both angles at 90 / 0.165, about 545 degrees per second, so going from 3D to 2D
        /// (pitch 20 to 90) takes about 0.13 s. Once both angles are approximately at target, it
        /// snaps them there and returns true.
        /// </summary>
        protected bool ApplyCameraAnglesSmoothChange(float angleXMoveTo, float angleYMoveTo)
        {
            const float period2D3DSwitch = timeFor2D3DSwitch * 0.5f;
            float overAllMoveSpeed = Mathf.Max(epsilon, period2D3DSwitch);
            cameraAngleX = Mathf.MoveTowards(cameraAngleX, angleXMoveTo, Time.deltaTime * cameraAngleXFor2D / overAllMoveSpeed);
            cameraAngleY = Mathf.MoveTowards(cameraAngleY, angleYMoveTo, Time.deltaTime * cameraAngleXFor2D / overAllMoveSpeed);
            if (Mathf.Approximately(cameraAngleX, angleXMoveTo) && Mathf.Approximately(cameraAngleY, angleYMoveTo))
            {
                cameraAngleX = angleXMoveTo;
                cameraAngleY = angleYMoveTo;
                return true;
            }
            return false;
        }

        protected bool ApplyCameraFOVSmoothChange(float fovMoveTo)
        {
            const float period2D3DSwitch = timeFor2D3DSwitch * 0.5f;
            const float fovMax = 0f;

            bool isSwitchFinished = false;

            // Starts from 0 when the camera is orthographic and steps at defaultCameraFOV / 0.165
            // degrees per second.
            float currentFov = Mathf.MoveTowards(this.myCamera.orthographic ? fovMax : this.myCamera.fieldOfView, fovMoveTo, Time.deltaTime * defaultCameraFOV / Mathf.Max(epsilon, period2D3DSwitch));
            // Half-height of the view at the navigation center; the code below keeps it fixed
            // while the field of view changes, so the framing holds like a dolly zoom.
            float sizeValue = this.myCamera.orthographic ? this.myCamera.orthographicSize : Mathf.Tan(this.myCamera.fieldOfView * 0.5f * Mathf.Deg2Rad) * cameraDistance;
            // Within 0.1 degrees the change snaps to target and counts as finished.
            if (Mathf.Abs(fovMoveTo - currentFov) < 0.1f)
            {
                currentFov = fovMoveTo;
                isSwitchFinished = true;
            }

            // Only switch to the parallel camera once the field of view change has actually finished
            if (isSwitchFinished && fovMoveTo == 0)
            {
                this.myCamera.orthographic = true;
                this.cameraDistance = Defaults.DefaultCameraDistance;
                this.myCamera.orthographicSize = sizeValue;
            }
            else
            {
                this.myCamera.orthographic = false;
                // Recomputes the distance that keeps the half-height fixed. For example,
                // half-height 5 at 30 degrees gives 5 / tan 15, about 18.7; as the field of view
                // nears 0 the distance grows, and epsilon caps the divisor.
                this.cameraDistance = sizeValue / Mathf.Max(epsilon, Mathf.Tan(currentFov * 0.5f * Mathf.Deg2Rad));
                this.myCamera.fieldOfView = currentFov;
            }

            return isSwitchFinished;
        }

        /// <summary>
        /// Places the camera at the center plus the rotated back vector times cameraDistance, minus
        /// the screen offset converted to world space.
        /// </summary>
        protected void SetCam(bool init)
        {
            if (init)
            {
                this.currentCameraNavigateCenter = new Vector3(0, Defaults.HeightOfCameraRotationCenter, 0);
                this.goalCameraNavigateCenter = null;
            }

            var myRotation = Quaternion.Euler(cameraAngleX, cameraAngleY, 0);
            // Outside init, the rotation is Lerped toward the target with factor deltaTime * 6,
            // which smooths input jumps; init snaps it.
            var mySmoothRotation = init ? myRotation : Quaternion.Lerp(transform.rotation, myRotation, Time.deltaTime * 6);

            Vector2 offsetInPixelsSize = currentScreenOffsetCenter * GetScreenPixelSizeInWorldUnits();
            // Reads transform.right and up before the new rotation is assigned below, so the
            // offset uses the previous frame's axes.
            Vector3 offsetInCameraSpace = this.transform.right * offsetInPixelsSize.x + this.transform.up * offsetInPixelsSize.y;
            var camPosition = mySmoothRotation * Vector3.back * this.cameraDistance + currentCameraNavigateCenter - offsetInCameraSpace;
            transform.position = camPosition;
            transform.rotation = mySmoothRotation;

            // Records the starting field of view that defaultCameraFOV scales from.
            if(init)
                this.initCameraFOV = myCamera.fieldOfView;

            // Outside switches the field of view is re-applied every frame, so aspect changes take
            // effect at once; during a switch the FOV helper owns it.
            if (!switchingToViewMode.HasValue)
                this.myCamera.fieldOfView = defaultCameraFOV;
        }

        /// <summary>
        /// Above the width-to-height constant, the initial vertical FOV is kept. Narrower screens
        /// widen the vertical FOV so the horizontal extent stays as it would be at that ratio. For
        /// example, init 60 at aspect 1.0 gives 2 * atan(tan 30 * 1.636), about 86.7 degrees.
        /// </summary>
        protected float defaultCameraFOV
        {
            get
            {
                float aspectRatio = Screen.width / (float)(Mathf.Max(1, Screen.height));
                const float widthToHeight = 1.6363636f;
                return aspectRatio > widthToHeight ? 
                    initCameraFOV :
                    Mathf.Atan(Mathf.Tan(initCameraFOV * Mathf.Deg2Rad * 0.5f) * widthToHeight / Mathf.Max(epsilon, aspectRatio)) * 2 * Mathf.Rad2Deg;
            }
        }
        /// <summary>
        /// Default used until Start records the camera's actual field of view.
        /// </summary>
        protected float initCameraFOV = 60;
        /// <summary>
        /// Visible world height at the center divided by pixel rows. For example, distance 10 at
        /// FOV 60 gives 11.55 units over 1080 px, about 0.0107 units per pixel.
        /// </summary>
        protected float GetScreenPixelSizeInWorldUnits()
        {
            return (currentlyIn2DMode ? myCamera.orthographicSize * 2 : cameraDistance * Mathf.Tan(myCamera.fieldOfView * 0.5f * Mathf.Deg2Rad) * 2) / Mathf.Max(1, Screen.height);
        }
        #endregion

        #region Public API
        public Vector3 GetCurrentPosition()
        {
            return this.transform.position;
        }

        public Ray GetCurrentRay(Vector2 screenPosition)
        {
            return myCamera.ScreenPointToRay(screenPosition);
        }
        public Ray GetCurrentRay()
        {
            return myCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f));
        }

        /// <summary>
        /// The offset is in world units along the camera's current right and up axes, applied
        /// before projecting.
        /// </summary>
        public Vector2 GetScreenPositionByWorld(Vector3 worldPosition, Vector2 worldOffsetInCameraSpace)
        {
            return myCamera.WorldToScreenPoint(worldPosition + this.transform.right * worldOffsetInCameraSpace.x + this.transform.up * worldOffsetInCameraSpace.y);
        }

        public bool WorldPointWithinCurrentCameraView(Vector3 worldPosition)
        {
            Vector3 whatCoordInPixelsItIs = myCamera.WorldToScreenPoint(worldPosition);
            // A z of 0 or more means the point is not behind the camera; the screen edges count as
            // inside.
            return whatCoordInPixelsItIs.z >= 0 && whatCoordInPixelsItIs.x >= 0 && whatCoordInPixelsItIs.y >= 0 && whatCoordInPixelsItIs.x <= Screen.width && whatCoordInPixelsItIs.y <= Screen.height;
        }
        #endregion

        #region Camera handler
        /// <summary>
        /// delta is a multiplicative factor (0.9 turns distance 10 into 9), clamped between
        /// CameraDistanceMin and the scene's x + z extent. In 2D it scales orthographicSize
        /// instead, and it is ignored during a switch.
        /// </summary>
        public void MakeDeltaDistance(float delta, Vector3 sceneSize)
        {
            float size = sceneSize.x + sceneSize.z;
            if (switchingToViewMode.HasValue)
                return;
            if (currentlyIn2DMode)
                myCamera.orthographicSize = Mathf.Clamp(myCamera.orthographicSize * delta, Defaults.CameraDistanceMin, size);
            else
            {
                cameraDistance = Mathf.Clamp(cameraDistance * delta, Defaults.CameraDistanceMin, size);
                // The lowest allowed pitch depends on the distance, so it is re-applied after
                // every zoom.
                DontAllowCameraLookUnderneathScene();
            }
        }
        public void RotateOrPan(Vector2 deltaPixels, bool forcePan)
        {
            if (switchingToViewMode.HasValue)
                return;
            if (currentlyIn2DMode || forcePan)
            {
                // Follow mode blocks only panning; rotation below is still allowed.
                if (!followProductMode)
                {
                    // In 2D, 2 / height * orthographicSize is the world size of one pixel, so the
                    // scene follows the pointer exactly; 3D pan uses a fixed sensitivity. Clearing
                    // the goal stops a running ease from fighting the drag.
                    currentCameraNavigateCenter -= (myCamera.transform.right * deltaPixels.x + myCamera.transform.up * deltaPixels.y) *
                        (2.0f / Mathf.Max(1, Screen.height)) * (currentlyIn2DMode ? myCamera.orthographicSize : Defaults.CameraPanWithPointerSensitivity);
                    goalCameraNavigateCenter = null;
                }
            }
            else
            {
                // A drag across the full screen width turns yaw 180 degrees and one across the
                // full height turns pitch 90, both times MouseRotateSensitivity; yaw wraps into
                // [0, 360) and pitch is clamped.
                deltaPixels = new Vector2(cameraAngleYFor2D * deltaPixels.x / Mathf.Max(1, Screen.width),
                             cameraAngleXFor2D * deltaPixels.y / Mathf.Max(1, Screen.height)) * Defaults.MouseRotateSensitivity;
                cameraAngleY = Mathf.Repeat(cameraAngleY + deltaPixels.x, 360);
                cameraAngleX = Mathf.Clamp(cameraAngleX - deltaPixels.y, Defaults.CameraAngleXMin, Defaults.CameraAngleXMax);

                DontAllowCameraLookUnderneathScene();
            }
        }
        public void SetKeyboardZoomDeltaValue(float zoomValue, Vector3 sceneSize)
        {
            if (Mathf.Approximately(zoomValue, 0))
                keyboardZoomSpeed = 0;
            else
            {
                keyboardZoomSpeed += Time.deltaTime;
                // The factor is 2^(-speed * zoom * acceleration), so positive zoomValue shrinks
                // the distance. When that product reaches 1, one call halves it.
                MakeDeltaDistance(Mathf.Pow(2f, -keyboardZoomSpeed * zoomValue * Defaults.CameraZoomWithKeyboardAcceleration), sceneSize);
            }
        }

        protected void DontAllowCameraLookUnderneathScene()
        {
            // Pitch may go negative only down to -atan(maxDrop / distance). For example, a drop of
            // 1 at distance 10 allows -5.7 degrees, keeping the camera at most that drop below the
            // center.
            float minXRotationToLookFromTop = Mathf.Atan(Defaults.CameraDeltaHeightDownMaxFromFocusCenter / cameraDistance) * Mathf.Rad2Deg;
            cameraAngleX = Mathf.Max(cameraAngleX, -minXRotationToLookFromTop);
        }
        #endregion

        #region View Mode
        /// <summary>
        /// Reports the old mode until Update finishes a switch.
        /// </summary>
        public DocumentViewMode CurrentViewMode => currentlyIn2DMode ? DocumentViewMode.ViewMode2D : DocumentViewMode.ViewMode3D;
        public void SwitchToNewView(DocumentViewMode newDocumentViewMode)
        {
            // Update performs the transition; a later call replaces a pending target.
            switchingToViewMode = newDocumentViewMode;
        }
        #endregion

        #region UI related
        public void AttachCameraToCanvas(Canvas target)
        {
            target.worldCamera = myCamera;
        }
        #endregion

        #region Product Monitor - zoom
        public void SetFollowProductMode(bool _followProductMode, Vector3? customRotationCenter, float? viewArea, Quaternion? rotation, Vector2? screenCenterOffset)
        {
            // True only on a true-to-false change; the next line is true only on false-to-true, so
            // repeated calls with the same mode neither re-cache nor restore.
            bool wasInFollowProductMode = followProductMode && !_followProductMode;
            bool wantsViewProductMode = !followProductMode && _followProductMode;

            followProductMode = _followProductMode;

            if (wantsViewProductMode)
            {
                cachedCameraDistance = cameraDistance;
                cachedGoalCameraNavigateCenter = currentCameraNavigateCenter;
                cachedCameraAngleX = cameraAngleX;
                cachedCameraAngleY = cameraAngleY;
            }

            // All goals are cleared, so a restore or the explicit arguments below fully decide
            // where the camera eases next.
            goalDistance = null;
            goalCameraNavigateCenter = null;
            goalCameraAngleX = null;
            goalCameraAngleY = null;

            if (wasInFollowProductMode)
            {
                goalDistance = cachedCameraDistance;
                goalCameraNavigateCenter = cachedGoalCameraNavigateCenter;
                goalCameraAngleX = Mathf.Clamp(cachedCameraAngleX, Defaults.CameraAngleXMin, Defaults.CameraAngleXMax);
                goalCameraAngleY = cachedCameraAngleY;
            }

            // Explicit arguments override the restored cache values.
            if (viewArea.HasValue)
            {
                goalDistance = Mathf.Max(SizeToDistanceNeeded(viewArea.Value), Defaults.CameraDistanceMin);
            }
            if (customRotationCenter.HasValue)
                goalCameraNavigateCenter = customRotationCenter;
            if (rotation.HasValue)
            {
                goalCameraAngleX = Mathf.Clamp(rotation.Value.ToXRotation(), Defaults.CameraAngleXMin, Defaults.CameraAngleXMax);
                goalCameraAngleY = rotation.Value.ToYRotation();
            }

            // Always set, so omitting the argument eases the offset back to zero.
            goalScreenOffsetCenter = screenCenterOffset.GetValueOrDefault(Vector2.zero);
        }

        public float GetProductBestViewDistance(float productSize)
        {
            return SizeToDistanceNeeded(productSize);
        }
        public Vector3 GetFlatForward()
        {
            // Yaw-only forward direction, parallel to the ground plane.
            return Quaternion.Euler(0, cameraAngleY, 0) * Vector3.forward;
        }

        public Vector3 ScreenDeltaToWorldFlatDelta(Vector2 screenDelta)
        {
            var flatForward = GetFlatForward();
            // Rotates flat forward 90 degrees about the up axis, so forward (0,0,1) gives right
            // (1,0,0).
            var rightVector = new Vector3(flatForward.z, 0, -flatForward.x);
            // Now calculate the scale factor
            // Calculate screen pixel size in world units
            float screenPixelSizeInWorldUnits = GetScreenPixelSizeInWorldUnits();
            // Form delta world position
            return (flatForward * screenDelta.y + rightVector * screenDelta.x) * screenPixelSizeInWorldUnits;
        }
        protected float SizeToDistanceNeeded(float viewArea)
        {
            // The distance at which viewArea fills the vertical field of view. For example, 2
            // units at FOV 60 needs 1 / tan 30, about 1.73.
            return 0.5f * viewArea / Mathf.Tan(myCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        }
        #endregion

        #region ScreenShot
        public bool InScreenshotMode => currentlyInScreenshotMode;
        public void SetScreenShotMode(bool isScreenshotMode)
        {
            // Only stored here and exposed through InScreenshotMode.
            currentlyInScreenshotMode = isScreenshotMode;
        }
        #endregion

        #region Misc
        /// <summary>
        /// Restores the recorded field of view and re-runs init positioning. Distance, angles and
        /// goals other than the center are not reset.
        /// </summary>
        public void ResetCamera()
        {
            this.myCamera.fieldOfView = this.initCameraFOV;
            this.SetCam(true);
        }
        #endregion

    }
}
