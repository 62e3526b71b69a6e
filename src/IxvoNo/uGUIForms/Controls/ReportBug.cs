/*
 * A round button that adds nothing to RoundButton's click and busy handling.
 */
namespace IxvoNo.uGUIForms.Controls
{
	public class ReportBug : RoundButton
	{
	}
}
