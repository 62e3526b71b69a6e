/*
 * Menu button variant whose prefab Create uses for indent level 1.
 */
using IxvoNo.Attributes.LocalResources;

namespace IxvoNo.UI.Controls {

    [IxvoNo.Attributes.LocalResources.ResourcesPath("UI/Controls/MainMenuButtonIndent1")]
    public class MainMenuButtonIndent1 : MainMenuButton {
    }
}
