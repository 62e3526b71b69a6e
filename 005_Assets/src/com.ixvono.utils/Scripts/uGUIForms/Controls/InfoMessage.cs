using IxvoNo.Data;
using IxvoNo.DTS.Localization;
using IxvoNo.Network;
using IxvoNo.SoundManager;

namespace IxvoNo.uGUIForms.Controls
{
	public class InfoMessage : Notification
	{

	}
}
