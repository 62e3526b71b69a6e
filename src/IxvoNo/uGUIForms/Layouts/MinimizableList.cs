/*
 * Layout that holds a menu button, a scroll view and a grid.
 */
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Layouts
{
    public class MinimizableList : Base
    {
        public Button menuButton;
        public ScrollRect contentScrollRect;
        public GridLayoutGroup fullLayoutGroup;
    }
}
