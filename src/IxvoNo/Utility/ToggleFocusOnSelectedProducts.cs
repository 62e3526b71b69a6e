/*
 * Callback shape to toggle focus, with a screen offset and an optional rotation center and
 * rotation.
 */
using UnityEngine;

namespace IxvoNo.Utility
{
    public delegate void ToggleFocusOnSelectedProducts(bool focusEnabled, Vector2 screenCenterOffset, Vector3? customRotationCenter, Quaternion? rotation);
}
