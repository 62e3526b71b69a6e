/*
 * Shows a white password-reset popup with the brand logo, a header and an email field, which may
 * be pre-filled with the given login name. Accept builds a reset mail from the typed address and
 * four localized texts and sends it through the users service. On success, onResetPassword
 * receives the address and the button callbacks; on failure, the exception is logged and onNo runs
 * instead, so the caller sees exactly one outcome. Cancel calls onNo directly.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.Common.LogHelper;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms
{
    public class ResetPassword : BasePopup<OneColumnPopup>
    {
        private Accept yesButton;
        private Cancel noButton;
        private BigHeader header;
        private TitledInput email;

        public IPromise Initialize(string preEnteredUserLoginName, Action<string, ButtonProcessResultCallbacks> onResetPassword, Action<ButtonProcessResultCallbacks> onNo)
        {
            CreateLayout();
            Layout.background.color = Color.white;
            AddFloatingLogo(Anchor.UpperCenter).Initialize(Root.Root.ClientConfig.brandLogoTexture);

            header = InstantiateControl<BigHeader>(Layout.panel.transform);
            header.Initialize();
            header.SetLabel(LocalizationKey.ResetPasswordCaption);

            email = InstantiateControl<TitledInput>(Layout.panel.transform);
            email.Initialize(Debug.Log, null, preEnteredUserLoginName, InputField.ContentType.EmailAddress);
            email.SetLabel(LocalizationKey.EmailAddress);
            ((Text)email.input.placeholder).text = "your@email.com";

            yesButton = AddRoundButton<Accept>(Anchor.UpperLeft);
            yesButton.Initialize(callbacks =>
            {
                // The sender, the subject and the body text before and after the reset content are
                // localized at click time.
                ResetPasswordMail resetMessage = new ResetPasswordMail()
                {
                    userEMail = email.input.text,
                    sender = Core_old.GetLocalization().Localize(LocalizationKey.MailSender),
                    subject = Core_old.GetLocalization().Localize(LocalizationKey.MailSubject),
                    bodyTextBefore = Core_old.GetLocalization().Localize(LocalizationKey.MailBodyTextBefore),
                    bodyTextAfter = Core_old.GetLocalization().Localize(LocalizationKey.MailBodyTextAfter),
                };
                Root.Root.Data.Users.ResetPassword(resetMessage)
                    .Done(() =>
                    {
                        // Reads the field again when the request completes, so this is its text at
                        // that moment.
                        onResetPassword(email.input.text, callbacks);
                    })
                    .Fail(ex =>
                    {
                        // A failed request is logged and then handled like a cancel.
                        Collector.LogException(ex);
                        onNo(callbacks);
                    });
            });

            noButton = AddRoundButton<Cancel>(Anchor.LowerLeft);
            noButton.Initialize(onNo);

            return new Deferred().Resolve();
        }
    }
}
