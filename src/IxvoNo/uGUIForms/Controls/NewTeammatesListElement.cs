/*
 * "New teammate" tile type that adds nothing to NewEditableListElement.
 */
namespace IxvoNo.uGUIForms.Controls
{
	public class NewTeammatesListElement : NewEditableListElement
	{
		
	}
}
