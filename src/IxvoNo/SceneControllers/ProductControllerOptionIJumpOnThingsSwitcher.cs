using IxvoNo.DTS;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// whether this product stands on the products beneath it
	/// </summary>
	public class ProductControllerOptionIJumpOnThingsSwitcher : ProductControllerOptionBase
	{
		public bool DefaultValue = true;

		public bool ValueBool { get; set; }

		protected override string GetValue()
		{
			return Serializator.BoolToString(ValueBool);
		}

		protected override void SetValue(string newValue)
		{
			// Unparsable or empty values fall back to DefaultValue, which is true unless changed
			// in the inspector.
			ValueBool = Serializator.TryStringToBool(newValue, out var value) ? value : DefaultValue;
		}
	}
}
