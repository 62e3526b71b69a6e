/*
 * Button type that adds nothing to the inherited SimpleButton behavior.
 */
namespace IxvoNo.uGUIForms.Controls
{
	public class DottedButton : SimpleButton
	{
		
	}
}
