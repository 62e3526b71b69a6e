using UnityEngine;

namespace UnityExtensions.Extensions
{
    public static class QuaternionExtensions
    {
        public static float ToYRotation(this Quaternion rotation)
        {
            return rotation.eulerAngles.y;
        }

        public static float ToXRotation(this Quaternion rotation)
        {
            float x = rotation.eulerAngles.x;
            return x > 180f ? x - 360f : x;
        }

        public static Quaternion FromYRotation(float rotationY)
        {
            return Quaternion.Euler(0f, rotationY, 0f);
        }
    }
}
