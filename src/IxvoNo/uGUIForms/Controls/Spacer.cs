/*
 * Adds vertical space in a layout by setting a LayoutElement's minimum height; it registers no
 * listeners, so ResetControl has nothing to undo.
 */
using IxvoNo.DTS.Localization;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
	public class Spacer : Base
	{
		public LayoutElement layoutElementComponent;

		protected override Text MainTextLabel => null;

		public void Initialize(int height)
		{
			layoutElementComponent.minHeight = height;
		}

		public override void ResetControl()
		{
		}
	}
}
