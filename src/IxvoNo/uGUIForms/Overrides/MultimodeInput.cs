/*
 * An InputField that records its mode and tints its target graphic with warningColor in Warning
 * mode and normalColor otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Overrides
{
	public class MultimodeInput : InputField
	{
		public enum Mode
		{
			Normal,
			Warning
		}

		public Color normalColor = Color.white;
		public Color warningColor = new Color(1f, 0.8f, 0.8f, 1f);

		public Mode mode { get; private set; }

		public void SetMode(Mode newMode)
		{
			mode = newMode;
			if (targetGraphic != null)
				targetGraphic.color = newMode == Mode.Warning ? warningColor : normalColor;
		}
	}
}
