using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// shows a serialized field in the inspector without letting it be edited
	/// </summary>
	public class ReadonlyAttribute : PropertyAttribute
	{
	}
}
