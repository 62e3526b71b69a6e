/*
 * A Button that records its mode and tints its target graphic with selectedColor in Selected mode
 * and normalColor otherwise; Regular is another name for Normal.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Overrides
{
	public class MultimodeButton : Button
	{
		public enum Mode
		{
			Normal,
			Regular = Normal,
			Selected
		}

		public Color normalColor = Color.white;
		public Color selectedColor = new Color(0.62f, 0.8f, 1f, 1f);

		public Mode mode { get; private set; }

		public void SetMode(Mode newMode)
		{
			mode = newMode;
			if (targetGraphic != null)
				targetGraphic.color = newMode == Mode.Selected ? selectedColor : normalColor;
		}
	}
}
