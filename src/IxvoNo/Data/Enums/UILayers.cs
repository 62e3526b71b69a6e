/*
 * UI layer ids: main content layers use 1 to 7, and overlay layers start at 200.
 */
namespace IxvoNo.Data.Enums
{
    public enum UILayers
    {
        None = 0,
        Document = 1, ArtboardActivators=2, OptionsMenu = 3, UIBackground = 4, Windows = 5, MainMenu = 6, LoginForms = 7,
        RootForForms = 200, SplashScreen = 201, BusyIndicator = 202, PopupWindows=203, PopupMessages = 204, PopupNotifications = 205,
    }
}
