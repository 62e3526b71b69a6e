namespace IxvoNo.uGUIForms.Controls
{
	/// <summary>
	/// Adds no members and behaves exactly like RoundButton.
	/// </summary>
	public class SelectLanguageButton : RoundButton
	{
	}
}
