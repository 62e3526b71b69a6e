/*
 * Builds the login screen popup with a logo, an optional sign-up button, an always-present sign-in
 * link, a language picker and a clickable version label. The caller supplies every action as a
 * delegate, and each control only forwards clicks to them. The language button is added later,
 * when the server's project localizations arrive. A flag read from the local cache decides whether
 * the version label calls back or, after five clicks, reveals a self-test button. Initialize
 * returns an already-resolved promise, so callers cannot wait on the asynchronous parts.
 */
using System;
using System.Collections.Generic;
using IxvoNo;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Localization;
using IxvoNo.Root;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Utility;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace IxvoNo.uGUIForms
{
    public class SignUpSignIn : BasePopup<OneColumnPopup>
    {
        public override Data.Enums.UILayers myUILayer => Data.Enums.UILayers.LoginForms;
        public Button SignInButton { get; private set; }

        public IPromise Initialize(Action onVersionNumberClicked,
            Action<ButtonProcessResultCallbacks> onSignUp, Action onSignIn,
            Action<ButtonProcessResultCallbacks> onSelectLanguage,
            Action<ButtonProcessResultCallbacks> onStartSelfTest)
        {
            TestTools testTools;
            // True only when the typed local cache holds a TestTools entry and that entry turns
            // the option on. With no cached entry, version clicks simply go to
            // onVersionNumberClicked.
            bool startSelfTestOnFiveClicksToVersion =
                Root.Root.LocalCache.Typed.TryLoad(out testTools) && testTools.startSelfTestOnFiveClicksToVersion;

            CreateLayout();
            Layout.border.enabled = false;
            Layout.background.color = Color.white;

            InstantiateControl<WelcomeLogo>(Layout.panel.transform).
                Initialize(Core_old.GetConfiguration().GetWelcomeFormHeaderSprite(), WelcomeLogo.Screens.SignUpSignIn);

            // The sign-up button exists only when the configuration allows sign-up. The sign-in
            // link below is created in every case.
            if(Core_old.GetConfiguration().GetAllowSignUpFlag())
            {
                var signUpButton = InstantiateControl<CenteredButton>(Layout.panel.transform);
                signUpButton.Initialize(onSignUp);
                signUpButton.SetLabel(LocalizationKey.uGUISignUp);
 
                var serverStatusObjectSwitcher = signUpButton.gameObject.AddComponent<ServerStatusObjectSwitcher>();
                serverStatusObjectSwitcher.Init(
                    new List<ConnectionState>() {ConnectionState.InternalServerError, ConnectionState.WarningPersistsForALongTime},
                    0.25f);
            }

            var signInButton = InstantiateControl<LinkButton>(Layout.panel.transform);
            signInButton.Initialize(onSignIn);
            signInButton.SetLabel(LocalizationKey.uGUISignIn);
            var signInButtonSwitcher = signInButton.gameObject.AddComponent<ServerStatusObjectSwitcher>();
            signInButtonSwitcher.Init(
                new List<ConnectionState>() { ConnectionState.InternalServerError, ConnectionState.WarningPersistsForALongTime },
                0.25f);
            // Exposes the underlying Unity Button so callers can reach the sign-in control after
            // Initialize.
            SignInButton = signInButton.button;

            // Runs after Initialize has returned, and only when the fetch succeeds. For example,
            // with one localization no button appears; with two or more, a language button is
            // placed at the upper right.
            ProjectLocalization.GetFromServer().Done(projLocalization =>
                {
                    if (projLocalization.Localizations.Length > 1)
                    {
                        var selectLanguageButton = AddRoundButton<SelectLanguageButton>(Anchor.UpperRight);
                        selectLanguageButton.Initialize(onSelectLanguage);
                    }
                }
            );
            
            // Captured by the click handler, so the count persists across clicks. The
            // pre-increment is compared with exactly 5, so the self-test button is created on the
            // fifth click only; clicks six and later add nothing.
            var versionLabelHiddenButtonClickCount = 0;
            var versionLabel = AddTextLabel(null, Anchor.LowerRight);
            versionLabel.Initialize(() =>
            {
                if (startSelfTestOnFiveClicksToVersion)
                {
                    if (++versionLabelHiddenButtonClickCount == 5)
                        InstantiateControl<CenteredButton>(Layout.panel.transform).
                            Initialize(LocalizationKey.uGUISelfTest, onStartSelfTest);
                }
                else
                {
                    onVersionNumberClicked();
                }
                    
            });
            // The label text is the app version from the global config.
            versionLabel.SetLabel(Root.Root.GlobalConfig.appVersion);

            // Unlike the buttons, which use two error states with 0.25f, this switcher is given
            // only UserAuthenticated and 0f.
            versionLabel.gameObject.AddComponent<ServerStatusObjectSwitcher>().Init(new List<ConnectionState>() { ConnectionState.UserAuthenticated }, 0f);
            AddRoundButton<ServerStatus>(Anchor.LowerRight).Initialize(true);
            return new Deferred().Resolve();
        }
    }
}
