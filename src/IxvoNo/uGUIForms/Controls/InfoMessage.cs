/*
 * Notification subclass that inherits all of its queueing and display unchanged.
 */
using IxvoNo.Data;
using IxvoNo.DTS.Localization;
using IxvoNo.Network;

namespace IxvoNo.uGUIForms.Controls
{
	public class InfoMessage : Notification
	{

	}
}
