/*
 * Popup layout with one vertical group that holds its controls.
 */
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Layouts
{
    public class OneColumnPopup : BasePopup
    {
        public VerticalLayoutGroup panel;
    }
}
