using UnityEngine;
using UnityEngine.UI;
using IxvoNo.Utility;
using IxvoNo.DTS.Localization;
using IxvoNo.Attributes.LocalResources;

namespace IxvoNo.UI.Controls {

    public class ToggleIxvoNoVerticalLayoutNoBackground : ToggleIxvoNo {
    }
}
