/*
 * An Image whose color follows its mode: the selected or delete color for those modes, and
 * regularColor, fully transparent by default, otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Overrides
{
	public class MultimodeImage : Image
	{
		public enum Mode
		{
			Regular,
			Selected,
			Delete
		}

		public Color regularColor = new Color(1f, 1f, 1f, 0f);
		public Color selectedColor = new Color(0.2f, 0.6f, 1f, 1f);
		public Color deleteColor = new Color(1f, 0.25f, 0.25f, 1f);

		public Mode mode { get; private set; }

		public void SetMode(Mode newMode)
		{
			mode = newMode;
			switch (newMode)
			{
				case Mode.Selected:
					color = selectedColor;
					break;
				case Mode.Delete:
					color = deleteColor;
					break;
				// A value outside the three named modes also gets regularColor.
				default:
					color = regularColor;
					break;
			}
		}
	}
}
