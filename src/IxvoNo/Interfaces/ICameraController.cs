/*
 * Contract for the scene camera. It covers conversions between screen and world positions,
 * navigation by distance, rotation and panning, view-mode switching, and a follow-product mode.
 * Screenshots arrive as promised textures, and the screenshot resolution is reported.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using UnityEngine;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// the scene camera: navigation, screen and world conversions, view modes and shots
    /// </summary>
    public interface ICameraController : Destroyable
    {
        void SetDocumentDimensions(Vector3 documentDimensions);
        void AttachCameraToCanvas(Canvas target);
        Vector2 GetScreenPositionByWorld(Vector3 worldPosition, Vector2 worldOffsetInCameraSpace);
        Ray GetCurrentRay(Vector2 screenPosition);
        float GetProductBestViewDistance(float productSize);
        Vector3 GetCurrentPosition();
        Vector3 GetFlatForward();
        bool WorldPointWithinCurrentCameraView(Vector3 worldPosition);
        Vector3 ScreenDeltaToWorldFlatDelta(Vector2 screenDelta);
        /// <summary>
        /// Besides the distance delta, it also takes the scene size.
        /// </summary>
        void MakeDeltaDistance(float delta, Vector3 sceneSize);
        /// <summary>
        /// forcePan chooses panning over rotating.
        /// </summary>
        void RotateOrPan(Vector2 deltaPixels, bool forcePan);
        void SwitchToNewView(DocumentViewMode newDocumentViewMode);
        DocumentViewMode CurrentViewMode { get; }
        bool InScreenshotMode { get; }
        void SetScreenShotMode(bool isScreenshotMode);
        void ResetCamera();
        /// <summary>
        /// Every argument after the flag is nullable, so a caller passes only the values it has.
        /// </summary>
        void SetFollowProductMode(bool followProductMode, Vector3? customRotationCenter, float? viewArea, Quaternion? rotation, Vector2? screenCenterOffset);
        /// <summary>
        /// The texture comes through the promise, so the caller must wait for it to resolve.
        /// </summary>
        IPromise<Texture2D> GetShot(CameraShotSettings settings);
        UnityEngine.Camera GetCamera();
        Vector2Int GetScreenshotResolution();
    }
}
