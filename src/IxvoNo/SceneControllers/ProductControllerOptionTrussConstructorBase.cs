/*
 * Resizes a truss to an absolute size. Each axis allowed by AxisAllowedToScale takes the given
 * value, never below Defaults.MinProductScaleValue, and every other axis keeps InitialSize. The
 * size divided by InitialSize, axis by axis, is the scale passed to
 * ProductController.ApplyNewScale. Text that does not parse restores InitialSize.
 */
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// a truss built to a size: the part to build is scaled from its initial size along the axes it may change
	/// </summary>
	public abstract class ProductControllerOptionTrussConstructorBase : ProductControllerOptionBase
	{
		public LocalizationKeyKeeper NameKey;
		public Vector3 InitialSize = Vector3.one;
		public AxisUsed AxisAllowedToScale = AxisUsed.X | AxisUsed.Y | AxisUsed.Z;
		public Transform TransformToScale;

		private Vector3 size;

		public Vector3 ValueVector3Size
		{
			get { return size; }
			set
			{
				size = new Vector3(Pick(AxisUsed.X, value.x, InitialSize.x), Pick(AxisUsed.Y, value.y, InitialSize.y), Pick(AxisUsed.Z, value.z, InitialSize.z));
				// With InitialSize (2,1,1) and a size of (3,1,1), the scale passed on is
				// (1.5,1,1).
				ProductController.ApplyNewScale(TransformToScale, true,
					new Vector3(size.x / InitialSize.x, size.y / InitialSize.y, size.z / InitialSize.z), null);
			}
		}

		private float Pick(AxisUsed axis, float value, float initial)
		{
			return (AxisAllowedToScale & axis) != AxisUsed.None ? Mathf.Max(Defaults.MinProductScaleValue, value) : initial;
		}

		protected override string GetValue()
		{
			return Serializator.Vector3ToString(ValueVector3Size);
		}

		protected override void SetValue(string newValue)
		{
			ValueVector3Size = Serializator.TryStringToVector3(newValue, out var value) ? value : InitialSize;
		}
	}
}
