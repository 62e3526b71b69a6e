/*
 * Creates the TLayout, stores it in Layout, and reruns the canvas-scaler setup so a canvas inside
 * the new layout gets one.
 */
using IxvoNo.uGUIForms.Layouts;

namespace IxvoNo.uGUIForms
{
    public abstract class BaseLayouted<TLayout> : Base where TLayout : Layouts.Base
    {
        protected TLayout Layout { get; private set; }

        protected TLayout CreateLayout()
        {
            Layout = CreateLayout<TLayout>();
            AttachCanvasScaler();
            return Layout;
        }
    }
}
