/*
 * "New account" tile type that adds nothing to NewEditableListElement.
 */
namespace IxvoNo.uGUIForms.Controls
{
	public class NewAccountsListElement : NewEditableListElement
	{
		
	}
}
