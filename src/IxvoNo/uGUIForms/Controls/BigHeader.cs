/*
 * A Header type with no members of its own.
 */
namespace IxvoNo.uGUIForms.Controls
{
	public class BigHeader : Header
	{
		
	}
}
