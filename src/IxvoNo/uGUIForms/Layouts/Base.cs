/*
 * Empty MonoBehaviour base shared by the layout component types.
 */
namespace IxvoNo.uGUIForms.Layouts
{
    public abstract class Base : UnityEngine.MonoBehaviour
    {
    }
}
