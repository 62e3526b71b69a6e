/*
 * Paints every material of the listed renderers with one colour and keeps it as text. ValueColor
 * writes the colour to each renderer that exists and has a material. GetValue and SetValue turn
 * the colour to and from three numbers through Serializator, using DefaultColor when parsing
 * fails.
 */
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// the colour of some renderers' materials; the value is the colour as "r;g;b"
	/// </summary>
	public class ProductControllerOptionColor : ProductControllerOptionBase
	{
		public LocalizationKeyKeeper NameKey;
		public Color DefaultColor = Color.white;
		public Color[] PredefinedColors = new Color[0];
		public Renderer[] TargetRenderers;

		private Color valueColor;

		public Color ValueColor
		{
			get { return valueColor; }
			set
			{
				valueColor = value;
				if (TargetRenderers != null)
					foreach (var renderer in TargetRenderers)
						if (renderer && renderer.material)
							renderer.material.color = value;
			}
		}

		protected override string GetValue()
		{
			return Serializator.Vector3ToString(new Vector3(ValueColor.r, ValueColor.g, ValueColor.b));
		}

		protected override void SetValue(string newValue)
		{
			// Alpha is never saved, so a restored colour always gets the alpha of 1 that the
			// three-argument Color constructor sets.
			ValueColor = Serializator.TryStringToVector3(newValue, out var rgb) ? new Color(rgb.x, rgb.y, rgb.z) : DefaultColor;
		}
	}
}
