/*
 * Menu button variant that Create uses for indent levels other than 1 and 2.
 */
using IxvoNo.Attributes.LocalResources;

namespace IxvoNo.UI.Controls {

    [IxvoNo.Attributes.LocalResources.ResourcesPath("UI/Controls/MainMenuButtonIndent0")]
    public class MainMenuButtonIndent0 : MainMenuButton {
    }
}
