/*
 * Popup layout with one vertical group; OptionsListPopup puts its option toggles there.
 */
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Layouts
{
    public class SelectorPopup : BasePopup
    {
        public VerticalLayoutGroup panel;
    }
}
