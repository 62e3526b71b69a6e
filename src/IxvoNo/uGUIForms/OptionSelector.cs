/*
 * Builds a popup with one toggle per option, switches on the toggle that matches the current
 * option, and reports each selection through a callback. A round cancel button sits at the lower
 * center. The toggles list holds the toggles in option order so the selection handler can switch
 * all the others off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms
{
  public class OptionSelector : BasePopup<SelectorPopup>
  {
    private List<ProductsListCategory> toggles = new List<ProductsListCategory>();
    private Cancel cancel;

    public IPromise Initialize(
      LocalizationKeyKeeper[] options,
      Sprite[] thumbnails,
      LocalizationKeyKeeper currentOption,
      System.Action<LocalizationKeyKeeper> onOptionSelected,
      System.Action<ButtonProcessResultCallbacks> onCancel)
    {
      this.CreateLayout();
      this.Layout.panel.gameObject.AddComponent<ToggleGroup>();
      for (int index = 0; index < options.Length; ++index)
      {
        // Copied into a loop-local so each handler captures its own option, not the shared loop
        // index.
        LocalizationKeyKeeper option = options[index];
        ProductsListCategory toggle = this.InstantiateControl<ProductsListCategory>(this.Layout.panel.transform);
        // Turning a toggle on sets it on and the others off, then calls onOptionSelected; the
        // early return on off stops those reassignments from selecting again.
        toggle.Initialize(option == currentOption, isOn =>
        {
          if (!isOn)
            return;
          foreach (ProductsListCategory listCategory in this.toggles)
            listCategory.isOn = listCategory == toggle;
          onOptionSelected(option);
        });
        toggle.SetLabel(option);
        // Thumbnails are read by option index, so when given they need at least options.Length
        // entries; without them the label is centered.
        if (thumbnails != null)
          toggle.SetThumbnailSprite(thumbnails[index]);
        else
          toggle.AlignTextToCenter();
        this.toggles.Add(toggle);
      }
      this.cancel = this.AddRoundButton<Cancel>(Anchor.LowerCenter, 1f);
      this.cancel.Initialize(onCancel);
      // All setup is done synchronously, so the promise is returned already resolved.
      return new Deferred().Resolve();
    }
  }
}
