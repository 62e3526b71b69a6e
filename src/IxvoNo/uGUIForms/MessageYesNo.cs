/*
 * Builds a yes/no message popup by running the base message setup, optionally moving a given image
 * into the panel, then adding a dotted yes button and a round cancel button for no.
 */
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
      // The base message setup runs before any child is parented to Layout.panel.
      this.Initialize(message, messageArguments, 400f);
      if (image != null)
      {
        var imageTransform = image.transform;
        imageTransform.SetParent(Layout.panel.transform);
        // SetParent keeps world placement by default, so the local scale is reset to one to stop
        // the image taking on a scale from the move.
        imageTransform.localScale = Vector3.one;
      }
      var yesButton = this.InstantiateControl<DottedButton>(Layout.panel.transform);
      yesButton.Initialize(onYes);
      yesButton.SetLabel(yes);
      this.noButton = this.AddRoundButton<Cancel>(Anchor.LowerCenter, 1f);
      this.noButton.Initialize(onNo);
    }
  }
}
