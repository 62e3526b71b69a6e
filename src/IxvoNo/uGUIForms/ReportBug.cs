/*
 * Shows a one-column bug-report popup with a header, an explanatory comment, a multiline text
 * field, a send button and a round cancel button. The send button is enabled only while the text
 * is non-empty. The text field reports each edit to CheckMessageIsEmpty, and one explicit call at
 * the end sets the state for the initial text.
 */
using System;
using IxvoNo.Common.Extensions;
using IxvoNo.Common.Promises;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using UnityEngine.UI;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms
{
    public class ReportBug : BasePopup<OneColumnPopup>
    {
        private CenteredButton sendButton;

        public override UILayers myUILayer
        {
            get { return UILayers.PopupWindows; }
        }

        public IPromise Initialize(string initReportText, Action<string> onBugReported, Action<ButtonProcessResultCallbacks> onCancel)
        {
            CreateLayout();

            {
                Title head = InstantiateControl<Title>(Layout.panel.transform);
                head.Initialize();
                head.SetLabel(LocalizationKey.ErrorReportingHeader);
            }

            {
                Title comment = InstantiateControl<Title>(Layout.panel.transform);
                comment.Initialize();
                comment.SetLabel(LocalizationKey.ErrorReportingComment);
            }

            TitledInputMultiline reportText = InstantiateControl<TitledInputMultiline>(Layout.panel.transform);
            reportText.Initialize(null, CheckMessageIsEmpty);
            reportText.SetLabelEmpty();
            
            // A null or empty initial text leaves the field as it was created.
            if (String.IsNullOrEmpty(initReportText) == false)
            {
                reportText.input.text = initReportText;
            }

            sendButton = InstantiateControl<CenteredButton>(Layout.panel.transform);
            sendButton.Initialize(LocalizationKey.SendBugReport, callbacks =>
            {
                // Sends the field's text as it is at click time, then returns to this form.
                onBugReported(reportText.input.text);
                callbacks.ProcessedAndReturnToThisForm();
            });

            {
                Cancel cancelButton = AddRoundButton<Cancel>(Anchor.LowerCenter);
                cancelButton.Initialize(callbacks => onCancel(callbacks));
            }

            CheckMessageIsEmpty(initReportText);
            
            return new Deferred().Resolve();
        }

        private void CheckMessageIsEmpty(string userMessage)
        {
            // sendButton stays null until it is created, so earlier calls are skipped; the last
            // call in Initialize sets the starting state.
            sendButton?.SetEnabledState(userMessage.IsNonEmptyValue());
        }
    }
}
