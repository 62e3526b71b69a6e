/*
 * Fills a one-column popup with two centred buttons, Rename first and Save as new below it, and
 * each hands its callbacks object to the caller's matching action. The layout must exist before
 * the buttons go into its panel, and the returned promise is already resolved.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms
{
    public class RenameOrSaveAsNew : BasePopup<OneColumnPopup>
    {
        public IPromise Initialize(Action<ButtonProcessResultCallbacks> onRename, Action<ButtonProcessResultCallbacks> onSaveAsNew)
        {
            CreateLayout();

            {
                CenteredButton renameButton = InstantiateControl<CenteredButton>(Layout.panel.transform);
                renameButton.Initialize(onRename);
                renameButton.SetLabel(LocalizationKey.Rename);
            }
            
            {
                CenteredButton saveAsNewButton = InstantiateControl<CenteredButton>(Layout.panel.transform);
                saveAsNewButton.Initialize(onSaveAsNew);
                saveAsNewButton.SetLabel(LocalizationKey.SaveAsNew);
            }

            return new Deferred().Resolve();
        }
    }
}
