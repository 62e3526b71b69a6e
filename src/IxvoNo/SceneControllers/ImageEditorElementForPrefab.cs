using System;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// an image that a product's banner shows from the start
	/// </summary>
	[Serializable]
	public class ImageEditorElementForPrefab
	{
		/// <summary>
		/// Serializable, so Unity saves these fields with the prefab and shows them in the
		/// inspector.
		/// </summary>
		public Texture2D Texture;
		public Vector2 AnchoredPosition;
		public float RotationAngle;
		public Vector2 SizeDelta;
	}
}
