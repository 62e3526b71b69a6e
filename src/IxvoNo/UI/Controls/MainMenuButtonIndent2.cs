/*
 * Menu button variant whose prefab Create uses for indent level 2.
 */
using IxvoNo.Attributes.LocalResources;

namespace IxvoNo.UI.Controls {

    [IxvoNo.Attributes.LocalResources.ResourcesPath("UI/Controls/MainMenuButtonIndent2")]
    public class MainMenuButtonIndent2 : MainMenuButton {
    }
}
