/*
 * Concrete restart button type whose prefab is loaded from its resources path.
 */
using IxvoNo.Attributes.LocalResources;
using UnityEngine;

namespace IxvoNo.UI.Controls {

    [IxvoNo.Attributes.LocalResources.ResourcesPath("UI/Controls/ButtonIxvoNoRestartFloat")]
    public class ButtonIxvoNoRestartFloat : ButtonIxvoNo {
    }
}
