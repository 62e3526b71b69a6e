/*
 * "New document" tile type that adds nothing to NewEditableListElement.
 */
namespace IxvoNo.uGUIForms.Controls
{
	public class NewDocumentsListElement : NewEditableListElement
	{
		
	}
}
