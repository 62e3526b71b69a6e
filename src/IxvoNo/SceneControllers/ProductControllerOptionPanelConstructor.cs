/*
 * Sizes a panel by a count of elements. Setting ValueVector3ElementsCount rounds and clamps each
 * axis that may resize, and uses the default size for an axis that may not. It then passes the
 * counts to ProductController.ApplyNewScale for TransformToScale. The value is saved as three
 * numbers, with both defaults when parsing fails.
 */
using System;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// a flat panel made of whole elements across (X) and of half elements up (Y)
	/// </summary>
	public class ProductControllerOptionPanelConstructor : ProductControllerOptionBase
	{
		[Serializable]
		public struct AxisSettings
		{
			public bool Resize;
			public float DefaultSize;
			public float MaxSize;
			public LocalizationKeyKeeper NameKey;
		}

		public AxisSettings AxisXSettings;
		public AxisSettings AxisYSettings;
		public Transform TransformToScale;

		private Vector3 elementsCount;

		public Vector3 ValueVector3ElementsCount
		{
			get { return elementsCount; }
			set
			{
				// X rounds to a whole count from 1 up to MaxSize, and the upper bound is never
				// below 1.
				float x = AxisXSettings.Resize ? Mathf.Clamp(Mathf.Round(value.x), 1, Mathf.Max(1, AxisXSettings.MaxSize)) : AxisXSettings.DefaultSize;
				// Y rounds to the nearest half: 2.3 doubles to 4.6, rounds to 5 and halves to 2.5.
				// Values below 0.5 become 0.5.
				float y = AxisYSettings.Resize ? Mathf.Clamp(Mathf.Round(value.y * 2f) / 2f, 0.5f, Mathf.Max(0.5f, AxisYSettings.MaxSize)) : AxisYSettings.DefaultSize;
				elementsCount = new Vector3(x, y, 1);
				ProductController.ApplyNewScale(TransformToScale, true, elementsCount, null);
			}
		}

		protected override string GetValue()
		{
			return Serializator.Vector3ToString(ValueVector3ElementsCount);
		}

		protected override void SetValue(string newValue)
		{
			ValueVector3ElementsCount = Serializator.TryStringToVector3(newValue, out var value)
				? value : new Vector3(AxisXSettings.DefaultSize, AxisYSettings.DefaultSize, 1);
		}
	}
}
