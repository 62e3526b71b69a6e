/*
 * Lists selectable entries as buttons. SetItems supplies a ListOfItemsOnDemand, and each Show
 * clears the old buttons and builds one per item, with its localized name and thumbnail. Clicking
 * a button shows that entry's name as the value and raises OnValueChange with true; destroying the
 * selector raises OnManipulatorRelease.
 */
using System;
using System.Collections.Generic;
using BelnoMex.UI.Data;
using BelnoMex.UI.Interfaces;
using IxvoNo.DTS.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelnoMex.UI.WindowParts.Width270
{
    public class MaterialSelector : IxvoNo.UI.Common.Base, IUXManipulatorListOfItems<OptionSelectorEntry>
    {
        public Text title;
        public Text valueText;
        public RectTransform itemsContainer;
        public Button itemButtonTemplate;

        public event Action<IUXManipulator<OptionSelectorEntry>> OnManipulatorRelease;
        public event ValueChanged<OptionSelectorEntry> OnValueChange;

        private ListOfItemsOnDemand<OptionSelectorEntry> listOfItems;
        private readonly List<Button> itemButtons = new List<Button>();

        public void Show()
        {
            gameObject.SetActive(true);
            itemButtonTemplate.gameObject.SetActive(false);
            foreach (var button in itemButtons)
                Destroy(button.gameObject);
            itemButtons.Clear();
            // If SetItems has not been called, Show leaves the list empty.
            if (listOfItems == null)
                return;

            foreach (var item in listOfItems.GetItems())
            {
                // Copied on each pass so that each click handler keeps its own entry.
                var entry = item;
                var button = Instantiate(itemButtonTemplate);
                button.transform.SetParent(itemsContainer, false);
                button.gameObject.name = entry.optionId;
                button.gameObject.SetActive(true);
                var label = button.GetComponentInChildren<Text>();
                // A template without a Text child gets one created, so the name always has a place
                // to go.
                if (label == null)
                {
                    var labelObject = new GameObject("Text", typeof(RectTransform));
                    labelObject.transform.SetParent(button.transform, false);
                    label = labelObject.AddComponent<Text>();
                }
                Localize(label, entry.nameKey);
                // Only a button with an Image on its own object shows a thumbnail.
                var image = button.GetComponent<Image>();
                if (image != null)
                    image.sprite = listOfItems.GetThumbnail(entry);
                button.onClick.AddListener(() =>
                {
                    // The click updates the value text first, then tells listeners; SetValue on
                    // its own raises nothing.
                    SetValue(entry);
                    OnValueChange?.Invoke(entry, true);
                });
                itemButtons.Add(button);
            }
        }

        public void SetManipulatorName(LocalizationKey textKey)
        {
            Localize(title, textKey);
        }

        public void SetValueName(string valueName)
        {
        }

        public void SetValue(OptionSelectorEntry value)
        {
            // An entry with no name key leaves the previous value text in place.
            if (value.nameKey != null)
                Localize(valueText, value.nameKey);
        }

        public void SetItems(ListOfItemsOnDemand<OptionSelectorEntry> listOfItems)
        {
            this.listOfItems = listOfItems;
        }

        private void OnDestroy()
        {
            OnManipulatorRelease?.Invoke(this);
        }
    }
}
