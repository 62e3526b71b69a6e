/*
 * Popup layout that holds its background and border images.
 */
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Layouts
{
    public class BasePopup : Base
    {
        public Image background;
        public Image border;
    }
}
