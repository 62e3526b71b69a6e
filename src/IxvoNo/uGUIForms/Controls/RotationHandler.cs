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

		public void Init(float currentRotation, Action<float> onNewRotaionEntered)
		{
			inputRotation.SetValue(currentRotation);
			unitSymbol.text = "°";
			inputRotation.onEndEditAsNumeric.AddListener(delegate(float newValue)
			{
				onNewRotaionEntered(newValue);
			});
		}

		public override void ResetControl()
		{
			inputRotation.onEndEditAsNumeric.RemoveAllListeners();
		}
	}
}
