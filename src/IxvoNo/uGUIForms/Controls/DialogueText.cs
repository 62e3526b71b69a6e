/*
 * Text-only control that exposes its label as the main text; setup and reset do nothing.
 */
using IxvoNo.DTS.Localization;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
    public class DialogueText : Base
    {
        public Text label;

        protected override Text MainTextLabel { get { return label; } }

        public void Initialize()
        {
        }

        public override void ResetControl()
        {

        }
    }
}
