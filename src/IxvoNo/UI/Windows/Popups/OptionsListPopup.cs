/*
 * Builds a popup with one toggle per option entry plus a Cancel button. Turning a toggle on or
 * pressing Cancel makes the popup non-interactable, starts hiding it (it is destroyed once hidden)
 * and raises OnOptionSelected with that entry or OnOptionSelectCancelled. SetCurrentOption pairs
 * entries and toggles by index, so it needs Init to have filled both lists in the same order.
 */
using System;
using System.Collections.Generic;
using BelnoMex.UI.Data;
using IxvoNo.uGUIForms;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;

namespace IxvoNo.UI.Windows.Popups
{
    /// <summary>
    /// a list of a product option's values; picking one or Cancel closes it
    /// </summary>
    public class OptionsListPopup : BasePopup<SelectorPopup>
    {
        public event Action<OptionSelectorEntry> OnOptionSelected = delegate { };
        public event Action OnOptionSelectCancelled = delegate { };

        private readonly List<OptionSelectorEntry> entries = new List<OptionSelectorEntry>();
        private readonly List<ProductsListCategory> toggles = new List<ProductsListCategory>();

        public void Init(IEnumerable<OptionSelectorEntry> items)
        {
            CreateLayout();

            foreach (OptionSelectorEntry item in items)
            {
                // Each toggle's callback captures its own entry, so a toggle reports the option it
                // was built for.
                OptionSelectorEntry entry = item;
                ProductsListCategory toggle = InstantiateControl<ProductsListCategory>(Layout.panel.transform);
                toggle.Initialize(false, isOn =>
                {
                    if (isOn)
                        Close(() => OnOptionSelected(entry));
                });
                toggle.SetLabel(entry.nameKey);
                toggle.AlignTextToCenter();
                entries.Add(entry);
                toggles.Add(toggle);
            }

            AddRoundButton<Cancel>(Anchor.LowerCenter).Initialize(callbacks =>
            {
                callbacks.ProcessedAndOpenAnotherForm();
                Close(() => OnOptionSelectCancelled());
            });
        }

        public void SetCurrentOption(string optionKey)
        {
            // Example: with options A, B and C, and optionKey equal to B's localization key, only
            // the second toggle is set on.
            for (int i = 0; i < toggles.Count; i++)
                toggles[i].isOn = entries[i].nameKey.GetLocalizationKey() == optionKey;
        }

        private void Close(Action then)
        {
            SetInteractable(false);
            Hide(() => Destroy(gameObject));
            // then is called right after Hide is started, not from Hide's completion callback.
            then();
        }
    }
}
