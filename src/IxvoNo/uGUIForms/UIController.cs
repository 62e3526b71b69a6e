using System;
using System.Collections.Generic;
using IxvoNo.Root;
using UnityEngine;
using Object = UnityEngine.Object;

namespace IxvoNo.uGUIForms
{
    /// <summary>
    /// shows small popups (OptionsListPopup) over the forms that the UI node opens; the UI node hides them all when it opens a form
    /// </summary>
    public static class UIController
    {
        private static readonly List<Base> shownForms = new List<Base>();

        public static void Show<T>(Action<T> onInit) where T : Base
        {
            T form = Root.Root.LocalResources.GetInstance<T>(null, true);
            form.gameObject.layer = LayerMask.NameToLayer("UI");
            shownForms.Add(form);

            onInit(form);

            form.Canvas.sortingOrder = (int)form.myUILayer;
            form.Hide(instant: true);
            form.Show();
        }

        public static void HideAll()
        {
            foreach (Base form in shownForms)
            {
                if (form)
                    form.Hide(() => Object.Destroy(form.gameObject));
            }

            shownForms.Clear();
        }
    }
}
