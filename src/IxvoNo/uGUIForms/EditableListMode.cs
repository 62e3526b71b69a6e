/*
 * List editing modes; None is zero, with Open and Delete as the alternatives.
 */
namespace IxvoNo.uGUIForms
{
    public enum EditableListMode
    {
        None,
        Open,
        Delete
    }
}
