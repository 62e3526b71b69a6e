/*
 * Shows a texture in a RawImage and reports that image's current size in screen space. It has no
 * text label, and ResetControl has nothing to clear.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms.Controls
{
	public class FloatingLogo : Base
	{
		public RawImage image;
		
		protected override Text MainTextLabel => null;

		public void Initialize(Texture texture)
		{
			SetTexture(texture);
		}

		public void SetTexture(Texture texture)
		{
			image.SetTexture(texture);
		}

		public Vector2 GetCurrentLogoScreenSize()
		{
			return image.rectTransform.GetScreenRect().size;
		}
		
		public override void ResetControl()
		{
			
		}
	}
}
