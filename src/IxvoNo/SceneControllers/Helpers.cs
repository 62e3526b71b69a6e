using IxvoNo.Common.Serialization;
using IxvoNo.DTS.Products;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// artboard helpers for products
	/// </summary>
	public static class Helpers
	{
		/// <summary>
		/// a new artboard element showing the whole texture at the artboard's centre
		/// </summary>
		public static ArtboardElement ToArtboardElement(GuidSerializable textureId, Texture2D texture)
		{
			// A missing texture gives size 1 × 1 instead of the texture's pixel size.
			return new ArtboardElement
			{
				textureId = textureId,
				position = Vector2.zero,
				rotation = 0,
				size = texture ? new Vector2(texture.width, texture.height) : Vector2.one,
				layer = ArtboardElement.Layer.image
			};
		}

		/// <summary>
		/// the banner of the product that faces the camera most (the first one when none does)
		/// </summary>
		public static int GetBestBannerIndex(this ProductControllerOptionBannerMulti banner)
		{
			// Starting at negative infinity lets any value win. Banners with no dot are skipped,
			// and zero banners or all-null dots give 0.
			int best = 0;
			float bestDot = float.NegativeInfinity;
			Vector3 cameraPosition = Root.Root.CameraController.GetCurrentPosition();
			for (int i = 0; i < banner.BannersCount; i++)
			{
				float? dot = banner.DotProductFromBannerNormalToPosition(i, cameraPosition);
				if (dot.HasValue && dot.Value > bestDot)
				{
					bestDot = dot.Value;
					best = i;
				}
			}
			return best;
		}
	}
}
