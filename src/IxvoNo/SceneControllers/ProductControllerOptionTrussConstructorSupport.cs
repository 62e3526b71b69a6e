namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// a truss on a single support, built to a size
	/// </summary>
	public class ProductControllerOptionTrussConstructorSupport : ProductControllerOptionTrussConstructorBase
	{
	}
}
