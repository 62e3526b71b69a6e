/*
 * A RoundButton type with no members of its own, used as a type argument.
 */
namespace IxvoNo.uGUIForms.Controls
{
	public class Cancel : RoundButton
	{
		
	}
}
