/*
 * Three window presentation kinds; FullScreen is the default value zero.
 */
namespace BelnoMex.UI.Data
{
	public enum WindowTypes
	{
		FullScreen,
		Popup,
		Modal
	}
}
