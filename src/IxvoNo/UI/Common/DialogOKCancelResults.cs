/*
 * Two-way dialog result; OK is the default zero value.
 */
namespace IxvoNo.UI.Common
{
    public enum DialogOKCancelResults
    {
        OK,
        Cancel
    }
}
