/*
 * A spinner control with no label that turns the spinner clockwise at degreesPerSecond while
 * active; resetting it hides it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
	public class BusyAnimation : Base
	{
		public RectTransform spinner;
		public float degreesPerSecond = 360f;

		protected override Text MainTextLabel => null;

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}

		private void Update()
		{
			if (spinner != null)
				spinner.Rotate(0f, 0f, -degreesPerSecond * Time.deltaTime);
		}

		public override void ResetControl()
		{
			SetActive(false);
		}
	}
}
