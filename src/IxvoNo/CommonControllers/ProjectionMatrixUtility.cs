/*
 * Builds OpenGL-style projection matrices whose view rectangle is slid sideways. Each edge moves
 * by offcenter times the full width or height. The orthographic version takes size as the
 * half-height. The perspective version derives the half-height at the near plane from the vertical
 * field of view. Both then map the shifted rectangle and the near..far depth range into the -1..1
 * clip cube.
 */
using UnityEngine;

namespace IxvoNo.CommonControllers
{
	/// <summary>
	/// camera projection matrices whose view is shifted off centre (offcenter in halves of the view: 1 = a whole half-height)
	/// </summary>
	public static class ProjectionMatrixUtility
	{
		public static Matrix4x4 GetMatrixOrthographic(float near, float far, float aspect, float size, Vector2 offcenter)
		{
			float halfHeight = size;
			float halfWidth = size * aspect;
			// Example: aspect 2 and size 5 give halfWidth 10. An offcenter.x of 0.5 then gives
			// left 0 and right 20, so the old centre becomes the left edge.
			float left = -halfWidth + offcenter.x * halfWidth * 2f, right = halfWidth + offcenter.x * halfWidth * 2f;
			float bottom = -halfHeight + offcenter.y * halfHeight * 2f, top = halfHeight + offcenter.y * halfHeight * 2f;
			var m = Matrix4x4.zero;
			// The m03 and m13 translations re-centre the shifted rectangle so that its edges land
			// on -1 and +1.
			m.m00 = 2f / (right - left);
			m.m03 = -(right + left) / (right - left);
			m.m11 = 2f / (top - bottom);
			m.m13 = -(top + bottom) / (top - bottom);
			// The camera looks down -z: z = -near maps to -1 and z = -far maps to +1.
			m.m22 = -2f / (far - near);
			m.m23 = -(far + near) / (far - near);
			m.m33 = 1f;
			return m;
		}

		public static Matrix4x4 GetMatrixPerspective(float near, float far, float aspect, float fieldOfView, Vector2 offcenter)
		{
			// fieldOfView is vertical and in degrees. For example, 90 degrees with near 1 gives
			// halfHeight 1.
			float halfHeight = near * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfWidth = halfHeight * aspect;
			float left = -halfWidth + offcenter.x * halfWidth * 2f, right = halfWidth + offcenter.x * halfWidth * 2f;
			float bottom = -halfHeight + offcenter.y * halfHeight * 2f, top = halfHeight + offcenter.y * halfHeight * 2f;
			return Frustum(left, right, bottom, top, near, far);
		}

		private static Matrix4x4 Frustum(float left, float right, float bottom, float top, float near, float far)
		{
			var m = Matrix4x4.zero;
			// m02 and m12 skew the frustum by the rectangle's offset. They are zero when offcenter
			// is zero.
			m.m00 = 2f * near / (right - left);
			m.m02 = (right + left) / (right - left);
			m.m11 = 2f * near / (top - bottom);
			m.m12 = (top + bottom) / (top - bottom);
			m.m22 = -(far + near) / (far - near);
			m.m23 = -2f * far * near / (far - near);
			// Copying -z into w produces the perspective divide.
			m.m32 = -1f;
			return m;
		}
	}
}
