/*
 * Fixed tuning values grouped by area. They cover UI layout spacing and widths, UI timings,
 * welcome-logo and image-editor sizes, list drag behaviour, text markers and file limits, document
 * and product bounds in meters, stacking grid settings, and camera parameters.
 */
using UnityEngine;

namespace IxvoNo.Data
{
    public static class Defaults
    {
        // UI layout
        public const float RoundButtonOffset = 30f;
        public const float LayoutGroupSpacing = 10f;
        public const float HorizontalInterGroupSpacing = 20f;
        public const float VerticalInterGroupSpacing = 20f;
        public const float LeftLayoutGroupWidth = 270f;
        public const float RightLayoutGroupWidth = 270f;
        public const float OptionsMenuOffset = 20f;
        /// <summary>
        /// Sets the reference canvas size, 1920 by 1080.
        /// </summary>
        public static readonly Vector2 CanvasReferenceResolution = new Vector2(1920f, 1080f);

        // UI timing
        public const float ShowHideAnimationTime = 0.25f;
        public const float NotificationShowTime = 3f;
        public const float TimeoutBeforeShowingNoInternetConnectionMessage = 5f;
        /// <summary>
        /// An autosave period of 60 seconds means a save once a minute.
        /// </summary>
        public const int DocumentAutosavePeriodInSeconds = 60;

        // UI sizes
        public const float WelcomeLogoSizeLogin = 400f;
        public const float WelcomeLogoSizeSignUpSignIn = 350f;
        public const float WelcomeLogoSizeSignUp = 300f;
        public const float ScreenshotTeamLogoOffsetFromCorner = 20f;
        /// <summary>
        /// The smallest image-editor sprite allowed is 16 by 16.
        /// </summary>
        public static readonly Vector2 ImageEditorSpriteSizeMin = new Vector2(16f, 16f);
        /// <summary>
        /// The largest image-editor sprite allowed is 4096 by 4096.
        /// </summary>
        public static readonly Vector2 ImageEditorSpriteSizeMax = new Vector2(4096f, 4096f);

        // lists
        public const float GridElementScaleOnDrag = 1.1f;
        public const float GridElementScaleOnDraggedOverDeleteButton = 0.6f;
        /// <summary>
        /// Twelve list elements appear at once when the list opens.
        /// </summary>
        public const int EditableListElementsToShowInstantlyOnOpen = 12;

        // texts and files
        public const string UnchangedPasswordMask = "********";
        /// <summary>
        /// A literal marker that stands for empty text.
        /// </summary>
        public const string EmptyTextMarker = "<empty>";
        public const string FolderName_Logs = "Logs";
        /// <summary>
        /// At most ten log files are kept.
        /// </summary>
        public const int LogFilesCountToKeep = 10;
        /// <summary>
        /// Uploaded user images are capped at 2048.
        /// </summary>
        public const int MaxUserUploadedImageSize = 2048;

        // document and products (meters)
        public static readonly Vector3 DocumentMinSize = new Vector3(1f, 1f, 1f);
        /// <summary>
        /// Bounds are x, y, z, and y is Unity's up axis, so a document is at most 100 wide, 20 high
        /// and 100 deep, and at least 1 in each.
        /// </summary>
        public static readonly Vector3 DocumentMaxSize = new Vector3(100f, 20f, 100f);
        /// <summary>
        /// A resizeable product can be 0.05 (5 cm) per axis at the smallest.
        /// </summary>
        public static readonly Vector3 ResizeableProductMinSize = new Vector3(0.05f, 0.05f, 0.05f);
        /// <summary>
        /// A resizeable product can be 20 per axis at the largest.
        /// </summary>
        public static readonly Vector3 ResizeableProductMaxSize = new Vector3(20f, 20f, 20f);
        public const float MinProductScaleValue = 0.01f;
        /// <summary>
        /// The floor artboard resolution is capped at 2048.
        /// </summary>
        public const int MaxFloorArtboardResolution = 2048;
        public const float MaxDraggingDistanceOutFromScene = 2f;

        // stacking
        public const float StackDetectGridCellSize = 0.1f;
        public const int MaxStackDetectGridSize = 32;
        public const float StackingMaxHeight = 10f;
        /// <summary>
        /// Stacking applies only above a flat offset of 0.05.
        /// </summary>
        public const float MinFlatOffsetStackingLogicStartsFrom = 0.05f;

        // camera
        public const float DefaultCameraDistance = 10f;
        public const float CameraDistanceMin = 1f;
        /// <summary>
        /// The camera tilt has a lower bound of 5.
        /// </summary>
        public const float CameraAngleXMin = 5f;
        /// <summary>
        /// The upper tilt bound is 89, just short of 90.
        /// </summary>
        public const float CameraAngleXMax = 89f;
        public const float CameraAutoRotationSpeed = 180f;
        public const float CameraChangePositionSpeed = 5f;
        public const float CameraDeltaHeightDownMaxFromFocusCenter = 1f;
        public const float CameraPanWithPointerSensitivity = 1f;
        public const float CameraScreenFocusCenterChangeSpeed = 1f;
        public const float CameraZoomWithKeyboardAcceleration = 1f;
        public const float HeightOfCameraRotationCenter = 1f;
        public const float MouseRotateSensitivity = 1f;
        /// <summary>
        /// The mouse scroll sensitivity is 0.1, a tenth of the other sensitivities set to 1.
        /// </summary>
        public const float MouseScrollSensitivity = 0.1f;
        public const float RotationRingSensivity = 0.5f;
    }
}
