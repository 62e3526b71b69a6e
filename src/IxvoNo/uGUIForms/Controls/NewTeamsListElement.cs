/*
 * "New team" tile type that adds nothing to NewEditableListElement.
 */
namespace IxvoNo.uGUIForms.Controls
{
	public class NewTeamsListElement : NewEditableListElement
	{
		
	}
}
