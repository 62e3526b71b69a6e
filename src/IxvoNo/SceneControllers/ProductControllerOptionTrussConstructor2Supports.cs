namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// a truss on two supports, built to a size
	/// </summary>
	public class ProductControllerOptionTrussConstructor2Supports : ProductControllerOptionTrussConstructorBase
	{
	}
}
