using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// a grip on one side of a selected product that resizes it along one of its axes when dragged
	/// </summary>
	public class ScaleHandler : MonoBehaviour
	{
		private const float Size = 0.2f;

		[SerializeField] private BoxCollider hitArea;

		public ProductController Owner { get; private set; }

		/// <summary>
		/// the product's local axis this handler resizes
		/// </summary>
		public Vector3 Axis { get; private set; }

		public bool IsVerticalScaler { get; private set; }

		public void Place(ProductController owner, Vector3 position, Vector3 outwards, Vector3 axis, bool vertical)
		{
			Owner = owner;
			Axis = axis;
			IsVerticalScaler = vertical;
			transform.position = position;
			// Faces outwards. A vertical handler points up or down, where Vector3.up would be
			// parallel to the look direction, so the product's forward is used as the up hint
			// instead.
			transform.rotation = Quaternion.LookRotation(outwards, vertical ? owner.transform.forward : Vector3.up);
			if (hitArea == null)
				hitArea = gameObject.AddComponent<BoxCollider>();
			// A fixed 0.2 cube, whatever the product's size.
			hitArea.size = new Vector3(Size, Size, Size);
			hitArea.center = Vector3.zero;
		}

		public Vector3 GetForwardDirection()
		{
			// Same as the outwards direction given to Place.
			return transform.forward;
		}

		public Vector3 GetOppositeHandlerPosition()
		{
			return Owner.GetOppositeScaleHandlerPosition(this);
		}
	}
}
