namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// a truss on a horizontal span, built to a size
	/// </summary>
	public class ProductControllerOptionTrussConstructorHorizontal : ProductControllerOptionTrussConstructorBase
	{
	}
}
