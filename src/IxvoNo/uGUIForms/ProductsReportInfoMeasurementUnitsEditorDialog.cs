/*
 * Builds a one-column dialog titled with the uploading file's name, with OK and Cancel buttons.
 * The choice comes back through the onOK promise, resolved with the result and the button's
 * callbacks, which the caller uses to report when it is done. The returned promise is already
 * resolved when Initialize returns.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.UI.Common;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms
{
    /// <summary>
    /// asks whether the products report info of the uploaded CSV file is taken (OK) or not (Cancel)
    /// </summary>
    public class ProductsReportInfoMeasurementUnitsEditorDialog : BasePopup<OneColumnPopup>
    {
        public IPromise Initialize(SummaryReportSettings.Coverage settingsCoverage, string uploadingFileName,
            out IPromise<DialogOKCancelResults, ButtonProcessResultCallbacks> onOK)
        {
            var result = new Deferred<DialogOKCancelResults, ButtonProcessResultCallbacks>();
            onOK = result;

            CreateLayout();

            Title header = InstantiateControl<Title>(Layout.panel.transform);
            header.Initialize();
            header.SetLabel(uploadingFileName);

            AddRoundButton<Accept>(Anchor.UpperLeft).Initialize(callbacks => result.Resolve(DialogOKCancelResults.OK, callbacks));
            AddRoundButton<Cancel>(Anchor.LowerLeft).Initialize(callbacks => result.Resolve(DialogOKCancelResults.Cancel, callbacks));

            return new Deferred().Resolve();
        }
    }
}
