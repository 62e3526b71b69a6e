/*
 * Shows or hides a set of game objects through one boolean held in a stateful event. GetPartState
 * hands out that event so other code can follow the part's state. Setting ValueBool updates the
 * event first, then activates or deactivates each target that exists. The text form goes through
 * Serializator, with DefaultValue as the fallback.
 */
using IxvoNo.Common.StatefulEvent;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces.Products.Options;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// shows or hides a part of the product
	/// </summary>
	public class ProductControllerOptionGeometrySwitcher : ProductControllerOptionBase, ISwitchablePart
	{
		public LocalizationKeyKeeper NameKey;
		public bool DefaultValue;
		public GameObject[] TargetObjects;

		private readonly StatefulEventInt<bool> partState = StatefulEventInt.Create(false);

		public bool ValueBool
		{
			get { return partState.Value; }
			set
			{
				partState.Set(value);
				if (TargetObjects != null)
					foreach (var target in TargetObjects)
						if (target)
							target.SetActive(value);
			}
		}

		public IStatefulEvent<bool> GetPartState()
		{
			return partState;
		}

		protected override string GetValue()
		{
			return Serializator.BoolToString(ValueBool);
		}

		protected override void SetValue(string newValue)
		{
			ValueBool = Serializator.TryStringToBool(newValue, out var value) ? value : DefaultValue;
		}
	}
}
