/*
 * Round button type that adds nothing to RoundButton.
 */
using UnityEngine;

namespace IxvoNo.uGUIForms.Controls
{
	public class Exit : RoundButton
	{
		
	}
}
