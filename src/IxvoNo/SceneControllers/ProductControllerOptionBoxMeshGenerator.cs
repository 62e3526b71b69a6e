namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// a box mesh made to the product's size; it has no value of its own
	/// </summary>
	public class ProductControllerOptionBoxMeshGenerator : ProductControllerOptionBase
	{
		protected override string GetValue()
		{
			// Always empty, so SetValue has nothing to restore and ignores its input.
			return string.Empty;
		}

		protected override void SetValue(string newValue)
		{
		}
	}
}
