/*
 * Shows the full login form, where the user types a login name and password, with either a
 * spy-login field or a save-password toggle chosen by locally cached test settings. Initialize
 * builds every control, subscribes to server connection state changes and then tries a login once.
 * Update calls EnableDisableControls each frame to mirror the LoginInProgress flag onto the
 * controls, and sends a login on Return. OnLogin starts the spy or normal login, and failures come
 * back through OnException, which marks fields with warnings or adds a password-reset button via
 * HandleUserNotFound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Localization;
using IxvoNo.UI.Controls;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Utility;
using IxvoNo.Data.Enums;
using IxvoNo.Configuration;
using IxvoNo.Localization;
using IxvoNo.Root;

namespace IxvoNo.uGUIForms
{
    public class LoginFull : BasePopup<OneColumnPopup>
    {
        public override UILayers myUILayer { get { return UILayers.LoginForms; } }

        Accept yesButton;
        Cancel noButton;
        Delete delButton;

        WelcomeLogo header;
        TitledInput username;

        TitledInput password;
        TitledInput spyUserName;
        ToggleIxvoNo savePasswordToCacheToggle;
        TitledButton resetPassword;
        /// <summary>
        /// Called with the login name captured when the reset-password button was created, not with
        /// the current field text.
        /// </summary>
        Action<string> onResetPassword;
        string preEnteredUserLoginName;

        bool allowSignUp;
        Action onLoginSuccess;
        Action<Exception> onNeedToShowException;
        Action<ButtonProcessResultCallbacks> onCancelLoginForm;


        public UnityEngine.UI.Button CancelButton
        {
            get { return noButton.button; }
        }
        public UnityEngine.UI.Button OKButton
        {
            get { return yesButton.button; }
        }

        public UnityEngine.UI.InputField LoginInputField
        {
            get { return username.input; }
        }
        public UnityEngine.UI.InputField PasswordInputField
        {
            get { return password.input; }
        }
        /// <summary>
        /// Stores the callbacks before building controls because the button handlers, the state
        /// handler and OnLogin read them later. The promise it returns is already resolved; the
        /// language button is added whenever the localization reply arrives.
        /// </summary>
        public IPromise Initialize(string preEnteredUserLoginName, Action onVersionNumberClicked, bool allowSignUp, Action<ButtonProcessResultCallbacks> onCancelLoginForm, Action<string> onResetPassword, Action<ButtonProcessResultCallbacks> onSelectLanguage, 
                                   Action onLoginSuccess, Action<Exception> onNeedToShowException)
        {
            this.onLoginSuccess = onLoginSuccess;
            this.preEnteredUserLoginName = preEnteredUserLoginName;
            this.allowSignUp = allowSignUp;
            this.onResetPassword = onResetPassword;
            this.onNeedToShowException = onNeedToShowException;
            this.onCancelLoginForm = onCancelLoginForm;
            
            CreateLayout();

            var currentConfig = Core_old.GetConfiguration();

            Layout.border.enabled = false;
            Layout.background.color = UnityEngine.Color.white;

            header = InstantiateControl<WelcomeLogo>(Layout.panel.transform);
            header.Initialize(currentConfig.GetWelcomeFormHeaderSprite(), WelcomeLogo.Screens.Login);
            header.gameObject.SetActive(true);

            username = InstantiateControl<TitledInput>(Layout.panel.transform);
            // Placed directly after the header so the login field sits under the logo in the
            // panel's order.
            username.transform.SetSiblingIndex(header.transform.GetSiblingIndex() + 1);
            username.Initialize(null, null, preEnteredUserLoginName, UnityEngine.UI.InputField.ContentType.Standard, UnityEngine.TouchScreenKeyboardType.EmailAddress);
            username.SetLabel(LocalizationKey.Username);

            var userNameSwitcher = username.gameObject.AddComponent<ServerStatusObjectSwitcher>();
            var userNameIndexes = new List<ConnectionState>();
            userNameIndexes.Add(ConnectionState.UserAuthenticated);
            userNameSwitcher.Init(userNameIndexes, 0.25f);

            password = InstantiateControl<TitledInput>(Layout.panel.transform);
            password.Initialize(s =>
            {

            }, null, null, UnityEngine.UI.InputField.ContentType.Password, UnityEngine.TouchScreenKeyboardType.Default);
            password.SetLabel(LocalizationKey.Password);

            var passwordSwitcher = password.gameObject.AddComponent<ServerStatusObjectSwitcher>();
            var passwordIndexes = new List<ConnectionState>();
            passwordIndexes.Add(ConnectionState.UserAuthenticated);
            passwordSwitcher.Init(passwordIndexes, 0.25f);
            TestTools spyLoginPasswordEnabled;
            // The spy-login field and the save-password toggle are exclusive: with enableSpyLogin
            // set no toggle exists, so saveToCache in OnLogin stays false.
            if (Root.Root.LocalCache.Typed.TryLoad(out spyLoginPasswordEnabled) && spyLoginPasswordEnabled.enableSpyLogin)
            {
                spyUserName = InstantiateControl<TitledInput>(Layout.panel.transform.transform);
                spyUserName.Initialize(s => { }, null, null, UnityEngine.UI.InputField.ContentType.EmailAddress, UnityEngine.TouchScreenKeyboardType.Default);
                spyUserName.SetLabel(LocalizationKey.SpyLogin);
            }
            else
            {
                savePasswordToCacheToggle = ToggleIxvoNo.CreateVerticalLayoutNoBackground(Layout.panel.transform).Initialize(LocalizationKey.SavePasswordToMobile, false, null);

                var savePasswordSwitcher = savePasswordToCacheToggle.gameObject.AddComponent<ServerStatusObjectSwitcher>();
                var savePasswordIndexes = new List<ConnectionState>();
                savePasswordIndexes.Add(ConnectionState.UserAuthenticated);
                savePasswordSwitcher.Init(savePasswordIndexes, 0.25f);
            }

            yesButton = AddRoundButton<Accept>(Anchor.UpperLeft);
            // OnLogin only starts the request; the form is told to stay right away, and the result
            // arrives through the promise handlers.
            yesButton.Initialize((callbacks) =>
            {
                OnLogin();
                callbacks.ProcessedAndReturnToThisForm();
            });

            var yesButtonSwitcher = yesButton.gameObject.AddComponent<ServerStatusObjectSwitcher>();
            var yesButtonSwitcherIndexes = new List<ConnectionState>();
            yesButtonSwitcherIndexes.Add(ConnectionState.UserAuthenticated);
            yesButtonSwitcher.Init(yesButtonSwitcherIndexes, 0.25f);

            noButton = AddRoundButton<Cancel>(Anchor.LowerLeft);
            noButton.Initialize((callbacks) =>
            {
                // While a login runs, Cancel aborts it and keeps this form, returning only after
                // CancelLogin completes; otherwise the choice is left to onCancelLoginForm.
                if (Root.Root.Profile.Authentication.LoginInProgress.Value)
                {
                    Root.Root.Profile.Authentication.CancelLogin().Done(() => {callbacks.ProcessedAndReturnToThisForm();});
                    return;
                }
                onCancelLoginForm(callbacks);
            });

            AddRoundButton<ServerStatus>(Anchor.LowerRight).Initialize(true);

            TestTools spyLoginHardReset;
            if (Root.Root.LocalCache.Typed.TryLoad(out spyLoginHardReset) && spyLoginHardReset.showHardResetButtonAtLoginScreen)
            {
                // Press counter captured by the handler, so it persists across presses for this
                // form instance.
                int delPressCount = 0;
                delButton = AddRoundButton<Delete>(Anchor.LowerRight);
                delButton.Initialize((callbacks) =>
                {
                    // Only the fifth press acts: it deletes every subdirectory and file under
                    // persistentDataPath, clears all PlayerPrefs and quits the application;
                    // presses one to four just keep the form.
                    if(++delPressCount == 5)
                    {
                        var directory = new DirectoryInfo(UnityEngine.Application.persistentDataPath);
                        foreach(var subdirectory in directory.GetDirectories())
                            subdirectory.Delete(true);

                        foreach(var file in directory.GetFiles())
                            file.Delete();

                        UnityEngine.PlayerPrefs.DeleteAll();
                        UnityEngine.Application.Quit();
                    }
                    callbacks.ProcessedAndReturnToThisForm();
                });
            }

            ProjectLocalization.GetFromServer().Done(projLocalization=>
            {
                // The reply can arrive after the form is destroyed, so the Unity object check
                // skips it then; the language button appears only when the project has more than
                // one localization.
                if(this && projLocalization.Localizations.Length > 1)
                {
                    var selectLanguageButton = AddRoundButton<SelectLanguageButton>(Anchor.UpperRight);
                    selectLanguageButton.Initialize(onSelectLanguage);
                }
            });

            EnableDisableControls();

            username.input.Select();
            username.input.ActivateInputField();

            var versionText = AddTextLabel(null, Anchor.LowerRight);
            versionText.Initialize(onVersionNumberClicked);
            versionText.SetLabel(Root.Root.GlobalConfig.appVersion);

            var versionSwitcher = versionText.gameObject.AddComponent<ServerStatusObjectSwitcher>();
            var versionIndexes = new List<ConnectionState>();
            versionIndexes.Add(ConnectionState.UserAuthenticated);
            versionSwitcher.Init(versionIndexes, 0f);

            // Subscribing and then calling the handler with the current state makes a connection
            // that is already closed or timed out get handled immediately; OnDestroy removes the
            // subscription.
            Root.Root.ServerConnector.State.OnValueChanged += State_OnValueChanged;

            State_OnValueChanged(Root.Root.ServerConnector.State.Value);

            // Attempts a login right away; OnLogin returns without doing anything unless both the
            // login name and password fields already hold text.
            OnLogin();
            return new Deferred().Resolve();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Root.Root.ServerConnector.State.OnValueChanged -= State_OnValueChanged;
        }
        /// <summary>
        /// Reacts only to TimedOut, Closed and Closing; other states are ignored.
        /// </summary>
        private void State_OnValueChanged(ConnectionState state)
        {
            switch (state)
            {
                case ConnectionState.TimedOut:
                case ConnectionState.Closed:
                case ConnectionState.Closing:
                {
                    // Unsubscribes first so the closing sequence is handled once even if further
                    // state changes follow.
                    Root.Root.ServerConnector.State.OnValueChanged -= State_OnValueChanged;
                    if(Root.Root.Profile.Authentication.LoginInProgress.Value)
                        Root.Root.Profile.Authentication.CancelLogin();

                    // With sign-up allowed, the form is closed through onCancelLoginForm with a
                    // default callbacks value, since no button press produced one.
                    if(allowSignUp)
                        onCancelLoginForm(default(ButtonProcessResultCallbacks));
                    
                    break;
                }
                 
            }
        }

        /// <summary>
        /// Runs every frame from Update as well as around login attempts. Interactable flags are
        /// written only when they differ from the wanted value.
        /// </summary>
        void EnableDisableControls()
        {
            yesButton.IsBusy = Root.Root.Profile.Authentication.LoginInProgress.Value;

            {
                // The Cancel button is usable only when sign-up is allowed, regardless of login
                // progress.
                bool isEnabled = allowSignUp;
                if (noButton.button.interactable != isEnabled)
                    noButton.button.interactable = isEnabled;
            }

            {
                bool isEnabled = !Root.Root.Profile.Authentication.LoginInProgress.Value;
                if (username.input.interactable != isEnabled)
                    username.input.interactable = isEnabled;
                if (resetPassword != null && resetPassword.button.interactable != isEnabled)
                    resetPassword.button.interactable = isEnabled;
                if (password.input.interactable != isEnabled)
                    password.input.interactable = isEnabled;
            }

            // Once a login starts, the hard-reset button is destroyed for the rest of this form's
            // life; the Unity bool check also skips this when it was never created.
            if (Root.Root.Profile.Authentication.LoginInProgress.Value && delButton)
                UnityEngine.Object.Destroy(delButton.gameObject);

            // While a login runs, the Accept button keeps its current interactable state and only
            // shows as busy.
            if (Root.Root.Profile.Authentication.LoginInProgress.Value)
                return;

            // For example, a filled login name with an empty password leaves Accept disabled; both
            // filled enables it.
            yesButton.button.interactable = !string.IsNullOrEmpty(username.input.text) && !string.IsNullOrEmpty(password.input.text);
        }
        void Update()
        {
            EnableDisableControls();

            // Return triggers a login only when Accept is enabled, so it follows the same rules as
            // the button.
            if(yesButton.button.interactable&& UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Return))
                OnLogin();
        }

        /// <summary>
        /// Returns early while a login is already running or when either field is empty, so
        /// repeated calls from Initialize, Accept and Return do not start a second request during
        /// one in progress.
        /// </summary>
        void OnLogin()
        {
            if (Root.Root.Profile.Authentication.LoginInProgress.Value)
                return;

            var eMail = string.Empty;
            if (username != null)
                eMail = username.input.text;
            var pass = password.input.text;
            var spyName = string.Empty;
            if (spyUserName != null)
                spyName = spyUserName.input.text;

            if (string.IsNullOrEmpty(eMail) || string.IsNullOrEmpty(pass))
                return;

            // Refreshes the controls and clears warning titles left by an earlier failed attempt
            // before the new request starts.
            EnableDisableControls();
            ResetControls();

            // A non-empty spy name switches to SpyLogin; success goes straight to onLoginSuccess,
            // and on failure OnException updates the fields while a second handler shows the error
            // popup.
            if (!string.IsNullOrEmpty(spyName))
            {
                UnityEngine.Debug.Log("Ready for log in with userName <" + eMail + "> (spy mode)");

                Root.Root.Profile.Authentication
                .SpyLogin(eMail, pass, spyName)
                .Done(onLoginSuccess)
                .Fail(OnException)
                .Fail((ex) =>
                {
                    Core_old.GetUIRoot().ShowErrorPopup(ex);
                });

            }
            else
            {
                bool saveToCache = savePasswordToCacheToggle != null && savePasswordToCacheToggle.GetCurrentValue();
                UnityEngine.Debug.Log("Ready for log in with userName <" + eMail + ">");

                Root.Root.Profile.Authentication.Login(eMail, pass, saveToCache)
                .Done(() => { onLoginSuccess(); })
                .Fail((ex) =>
                {
                    EnableDisableControls();
                    OnException(ex);
                })
                .Fail((ex) =>
                {
                    Core_old.GetUIRoot().ShowErrorPopup(ex);
                });
            }
        }
        /// <summary>
        /// Turns a failed login into field feedback: an empty email or password error marks that
        /// field with a warning title, NotFoundException marks both fields and adds the reset
        /// button, and any other error clears the warnings. Nothing happens once the form has been
        /// destroyed.
        /// </summary>
        void OnException(Exception ex)
        {
            if(!this)
                return;

            EnableDisableControls();


            if(ex is ErrorEmptyEmailException)
            {
                username.SetTitle(LocalizationKey.ErrorEmptyEmail);
                username.SetWarning(true);
            }
            else if(ex is ErrorEmptyUserPasswordException)
            {
                password.SetTitle(LocalizationKey.ErrorEmptyUserPassword);
                password.SetWarning(true);
            }
            else if(ex is NotFoundException)
            {
                HandleUserNotFound();
            }
            else
            {
                ResetControls();
            }
        }

        /// <summary>
        /// Marks both fields and adds the reset-password button at most once; later not-found
        /// failures reuse the existing button.
        /// </summary>
        void HandleUserNotFound()
        {
            if (username != null)
            {
                username.SetTitle(LocalizationKey.Username);
                username.SetWarning(true);
            }
            password.SetTitle(LocalizationKey.Password);
            password.SetWarning(true);

            if (resetPassword == null)
            {
                // The login name is read now and fixed in the button's handler, so edits made
                // after this point do not change what onResetPassword receives.
                string userNameStr = string.Empty;
                if (username != null)
                    userNameStr = username.input.text;

                var newResetPasswordButton = InstantiateControl<TitledButton>(Layout.panel.transform.transform);
                newResetPasswordButton.Initialize(() => { onResetPassword(userNameStr); });
                newResetPasswordButton.SetWarning(true);
                newResetPasswordButton.SetTitle(LocalizationKey.ForgotPassword);
                newResetPasswordButton.SetLabel(LocalizationKey.RemindMyPassword);

                var resetButtonSwitcher = newResetPasswordButton.gameObject.AddComponent<ServerStatusObjectSwitcher>();
                var resetButtonSwitcherIndexes = new System.Collections.Generic.List<ConnectionState>();
                resetButtonSwitcherIndexes.Add(ConnectionState.UserAuthenticated);
                resetButtonSwitcher.Init(resetButtonSwitcherIndexes, 0.25f);

                resetPassword = newResetPasswordButton;
            }
        }

        /// <summary>
        /// Restores the plain titles and removes warnings on both fields, skipping any field that
        /// does not exist.
        /// </summary>
        void ResetControls()
        {
            if (username != null)
            {
                username.SetTitle(LocalizationKey.Username);
                username.SetWarning(false);
            }
            if (password != null)
            {
                password.SetTitle(LocalizationKey.Password);
                password.SetWarning(false);
            }
        }
    }
}
