/*
 * Widget states; Normal is zero and the others follow as 1 to 3.
 */
namespace IxvoNo.Data.Enums
{
    public enum WidgetState
    {
        Normal = 0, Pressed, Disabled, Deactivated
    }
}
