using UnityEngine;

namespace IxvoNo.uGUIForms.Controls
{
	/// <summary>
	/// Adds nothing to RoundButton and exists only as a distinct type.
	/// </summary>
	public class PDF : RoundButton
	{
		
	}
}
