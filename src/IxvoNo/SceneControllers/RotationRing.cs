using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// the ring around a selected product that turns it when dragged; a flat area on the floor just wider than the product
	/// </summary>
	public class RotationRing : MonoBehaviour
	{
		private const float Margin = 0.5f;
		private const float Thickness = 0.02f;

		[SerializeField] private BoxCollider hitArea;

		public ProductController Owner { get; private set; }

		public void Place(ProductController owner, Vector3 center, Vector3 productSize)
		{
			Owner = owner;
			// Sits at the lowest point of the product's collider bounds, raised by half the
			// thickness so the slab's underside rests on that level.
			transform.position = new Vector3(center.x, owner.ColliderBounds.min.y + Thickness * 0.5f, center.z);
			// Kept unrotated, so the square does not turn with the product.
			transform.rotation = Quaternion.identity;
			if (hitArea == null)
				hitArea = gameObject.AddComponent<BoxCollider>();
			// Square side is the larger horizontal extent plus a margin on each side: a 2 by 3
			// product gives 3 + 2 × 0.5 = 4.
			float size = Mathf.Max(productSize.x, productSize.z) + 2f * Margin;
			hitArea.size = new Vector3(size, Thickness, size);
			hitArea.center = Vector3.zero;
		}
	}
}
