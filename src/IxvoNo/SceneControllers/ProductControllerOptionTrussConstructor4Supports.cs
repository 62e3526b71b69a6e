namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// a truss on four supports, built to a size
	/// </summary>
	public class ProductControllerOptionTrussConstructor4Supports : ProductControllerOptionTrussConstructorBase
	{
	}
}
