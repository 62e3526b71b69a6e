/*
 * Toggle variant built by CreateVerticalLayoutGreenBackground; its prefab is loaded from the
 * resources path given here.
 */
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.Utility;
using IxvoNo.DTS.Localization;
using IxvoNo.Attributes.LocalResources;

namespace IxvoNo.UI.Controls {
    [IxvoNo.Attributes.LocalResources.ResourcesPath("UI/Controls/ToggleIxvoNoVerticalLayoutGreenBackground")]
    public class ToggleIxvoNoVerticalLayoutGreenBackground : ToggleIxvoNo {
    }
}
