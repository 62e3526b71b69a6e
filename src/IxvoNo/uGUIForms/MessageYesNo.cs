using UnityEngine;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms
{
  public class MessageYesNo : MessageBase
  {
    private Cancel noButton;

    public void Initialize(
      LocalizationKey message,
      LocalizationKey yes,
      System.Action<ButtonProcessResultCallbacks> onYes,
      System.Action<ButtonProcessResultCallbacks> onNo,
      RectTransform image = null,
      string messageArguments = null)
    {
      this.Initialize(message, messageArguments, 400f);
      if (image != null)
      {
        var tr = image.transform;
        tr.SetParent(Layout.panel.transform);
        tr.localScale = Vector3.one;
      }
      var yb = this.InstantiateControl<DottedButton>(Layout.panel.transform);
      yb.Initialize(onYes);
      yb.SetLabel(yes);
      this.noButton = this.AddRoundButton<Cancel>(Anchor.LowerCenter, 1f);
      this.noButton.Initialize(onNo);
    }
  }
}
