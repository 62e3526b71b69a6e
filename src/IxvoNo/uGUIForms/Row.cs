using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms
{
    /// <summary>
    /// Groups a horizontal layout with left and right vertical layout panels.
    /// </summary>
    public struct Row
    {
        public HorizontalLayoutGroup horizontalPanel;
        public VerticalLayoutGroup leftPanel;
        public VerticalLayoutGroup rightPanel;
    }
}
