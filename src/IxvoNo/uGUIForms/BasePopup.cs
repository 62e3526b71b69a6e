/*
 * Base for popup forms on the PopupWindows layer. AddFloatingLogo places a FloatingLogo on the
 * form's canvas at an anchor, upper centre by default, using the standard corner offset.
 */
using IxvoNo.Data;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using UnityEngine;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms
{
    public abstract class BasePopup<TLayout> : BaseLayouted<TLayout> where TLayout : Layouts.BasePopup
    {
        public override Data.Enums.UILayers myUILayer => Data.Enums.UILayers.PopupWindows;

        protected FloatingLogo AddFloatingLogo(Anchor anchor = Anchor.UpperCenter)
        {
            var logo = InstantiateControl<FloatingLogo>(Canvas.transform);
            logo.GetComponent<RectTransform>().SetAnchor(anchor, Defaults.RoundButtonOffset);
            return logo;
        }
    }
}
