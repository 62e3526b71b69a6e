/*
 * Shows a rotation in degrees in a numeric field and reports each value the user finishes
 * entering. ResetControl removes that listener so a reused control does not report to an earlier
 * caller.
 */
using System;
using IxvoNo.ExtendedComponents;
using IxvoNo.DTS.Localization;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
	public class RotationHandler : Base
	{
		public NumericInputField inputRotation;

		public Text unitSymbol;

		private const string degreesSymbol = "°";

		protected override Text MainTextLabel => inputRotation.textComponent;

		public void Init(float currentRotation, Action<float> onNewRotationEntered)
		{
			inputRotation.SetValue(currentRotation);
			unitSymbol.text = degreesSymbol;
			inputRotation.onEndEditAsNumeric.AddListener(delegate(float newValue)
			{
				onNewRotationEntered(newValue);
			});
		}

		public override void ResetControl()
		{
			inputRotation.onEndEditAsNumeric.RemoveAllListeners();
		}
	}
}
