/*
 * Keeps one boolean that has no other effect here, saved and restored as text through
 * Serializator. Text that does not parse gives DefaultValue, which is false unless set otherwise
 * in the inspector.
 */
using IxvoNo.DTS;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// whether other products may stand on this one
	/// </summary>
	public class ProductControllerOptionThingsJumpOnMeSwitcher : ProductControllerOptionBase
	{
		public bool DefaultValue = false;

		public bool ValueBool { get; set; }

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
