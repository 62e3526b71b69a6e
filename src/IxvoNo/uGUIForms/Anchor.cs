/*
 * Nine grid anchor positions plus one placement next to the main menu button.
 */
namespace IxvoNo.uGUIForms
{
    public enum Anchor
    {
        UpperLeft, UpperCenter, UpperRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        LowerLeft, LowerCenter, LowerRight,
        UpperLeftNextToMainMenuButton
    }
}
