/*
 * Shows the short login form for a previously used account: a User control displays the account
 * and only the password is typed, prefilled when a saved password exists. Initialize builds the
 * controls, subscribes to connection state and tries a login at once, so a saved password logs in
 * without input. Update keeps the controls in step with LoginInProgress each frame and sends a
 * login on Return. Failures reach OnException, which marks the password field or adds a
 * reset-password button.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Localization;
using IxvoNo.UI.Controls;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.Utility;
using IxvoNo.Data.Enums;
using IxvoNo.Localization;
using IxvoNo.Root;

namespace IxvoNo.uGUIForms
{
    public class LoginHalf : BasePopup<OneColumnPopup>
    {
        public override UILayers myUILayer { get { return UILayers.LoginForms; } }

        Accept yesButton;
        Cancel noButton;
        FloatingLogo floatingLogo;
        User userControl;

        TitledInput password;

        ToggleIxvoNo savePasswordToCacheToggle;

        TitledButton resetPassword;
        Action<string> onResetPassword;
        UserInfo lastUser;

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
        public UnityEngine.UI.InputField PasswordInputField
        {
            get { return password.input; }
        }
        /// <summary>
        /// Stores lastUser and the callbacks that OnLogin, OnException and the button handlers read
        /// later; the returned promise is already resolved.
        /// </summary>
        public IPromise Initialize(UserInfo lastUser, Action onVersionNumberClicked, Action<ButtonProcessResultCallbacks> onCancelLoginForm, Action<string> onResetPassword, Action<ButtonProcessResultCallbacks> onSelectLanguage,
                                   Action onLoginSuccess, Action<Exception> onNeedToShowException)
        {
            this.onLoginSuccess = onLoginSuccess;
            this.lastUser = lastUser;
            this.onResetPassword = onResetPassword;
            this.onNeedToShowException = onNeedToShowException;
            this.onCancelLoginForm = onCancelLoginForm;

            CreateLayout();

            floatingLogo = AddFloatingLogo(Anchor.UpperCenter);
            floatingLogo.Initialize(Root.Root.ClientConfig.brandLogoTexture);

            Layout.border.enabled = false;
            Layout.background.color = UnityEngine.Color.white;

            floatingLogo.gameObject.SetActive(true);

            userControl = InstantiateControl<User>(Layout.panel.transform);
            userControl.transform.SetSiblingIndex(floatingLogo.transform.GetSiblingIndex() + 1);
            userControl.Initialize(lastUser, false);

            // A saved password is put into the field and also turns the save toggle on, so logging
            // in again keeps it saved unless the user switches the toggle off.
            var savedPassword = Root.Root.Profile.Authentication.GetSavedPassword();
            var hasSavedPassword = !string.IsNullOrEmpty(savedPassword);
            password = InstantiateControl<TitledInput>(Layout.panel.transform);
            password.Initialize(s => { }, null, savedPassword, UnityEngine.UI.InputField.ContentType.Password, UnityEngine.TouchScreenKeyboardType.Default);
            password.SetLabel(LocalizationKey.Password);

            savePasswordToCacheToggle = ToggleIxvoNo.CreateVerticalLayoutNoBackground(Layout.panel.transform).Initialize(LocalizationKey.SavePasswordToMobile, hasSavedPassword, null);

            yesButton = AddRoundButton<Accept>(Anchor.UpperLeft);
            yesButton.Initialize((callbacks) =>
            {
                OnLogin();
                callbacks.ProcessedAndReturnToThisForm();
            });

            noButton = AddRoundButton<Cancel>(Anchor.LowerLeft);
            // While a login runs, Cancel aborts it and keeps this form; otherwise
            // onCancelLoginForm decides.
            noButton.Initialize((callbacks) =>
            {
                if (Root.Root.Profile.Authentication.LoginInProgress.Value)
                {
                    Root.Root.Profile.Authentication.CancelLogin().Done(() => {callbacks.ProcessedAndReturnToThisForm();});
                    return;
                }
                onCancelLoginForm(callbacks);
            });

            AddRoundButton<ServerStatus>(Anchor.LowerRight).Initialize(true);

            ProjectLocalization.GetFromServer().Done(projLocalization=>
            {
                // Skipped when the form was destroyed before the reply; the language button
                // appears only with more than one localization.
                if(this && projLocalization.Localizations.Length > 1)
                {
                    var selectLanguageButton = AddRoundButton<SelectLanguageButton>(Anchor.UpperRight);
                    selectLanguageButton.Initialize(onSelectLanguage);
                }
            });

            EnableDisableControls();

            // Focuses the password field, the only field the user types into here.
            if (password != null)
            {
                password.input.Select();
                password.input.ActivateInputField();
            }
            var versionText = AddTextLabel(null, Anchor.LowerRight);
            versionText.Initialize(onVersionNumberClicked);
            versionText.SetLabel(Root.Root.GlobalConfig.appVersion);

            var versionSwitcher = versionText.gameObject.AddComponent<ServerStatusObjectSwitcher>();
            var versionIndexes = new System.Collections.Generic.List<ConnectionState>();
            versionIndexes.Add(ConnectionState.UserAuthenticated);
            versionSwitcher.Init(versionIndexes, 0f);

            // The immediate call handles a connection that is already closed; OnDestroy removes
            // the subscription.
            Root.Root.ServerConnector.State.OnValueChanged += State_OnValueChanged;
        

            State_OnValueChanged(Root.Root.ServerConnector.State.Value);    

            // For example, with a saved password and a non-empty lastUser.eMail this starts the
            // login without any input; with no saved password it returns early.
            OnLogin();
            return new Deferred().Resolve();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Root.Root.ServerConnector.State.OnValueChanged -= State_OnValueChanged;
        }
        /// <summary>
        /// On TimedOut, Closed or Closing it unsubscribes and cancels a running login, but unlike
        /// the full form it does not call onCancelLoginForm.
        /// </summary>
        private void State_OnValueChanged(ConnectionState state)
        {
            switch (state)
            {
                case ConnectionState.TimedOut:
                case ConnectionState.Closed:
                case ConnectionState.Closing:
                {
                    Root.Root.ServerConnector.State.OnValueChanged -= State_OnValueChanged;
                    if(Root.Root.Profile.Authentication.LoginInProgress.Value)
                        Root.Root.Profile.Authentication.CancelLogin();
                    
                    break;
                }
                 
            }
        }
        /// <summary>
        /// Called each frame from Update. Unlike the full form, Cancel is made interactable on
        /// every call.
        /// </summary>
        void EnableDisableControls()
        {
            yesButton.IsBusy = Root.Root.Profile.Authentication.LoginInProgress.Value;

            noButton.button.interactable = true;
         
            {
                bool isEnabled = !Root.Root.Profile.Authentication.LoginInProgress.Value;
                if (resetPassword != null && resetPassword.button.interactable != isEnabled)
                    resetPassword.button.interactable = isEnabled;
                if(password != null && password.input.interactable != isEnabled)
                    password.input.interactable = isEnabled;
            }

            // While a login runs, Accept only shows as busy and keeps its current interactable
            // state.
            if (Root.Root.Profile.Authentication.LoginInProgress.Value)
                return;

            // For example, an empty password field leaves Accept disabled even though the account
            // is fixed.
            yesButton.button.interactable = !string.IsNullOrEmpty(password.input.text);
        }
        void Update()
        {
            EnableDisableControls();

            // Return logs in only when Accept is enabled.
            if(yesButton.button.interactable&& UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Return))
                OnLogin();
        }

        /// <summary>
        /// The login name always comes from lastUser; the call returns early while a login runs or
        /// when the email or password is empty.
        /// </summary>
        void OnLogin()
        {
            if (Root.Root.Profile.Authentication.LoginInProgress.Value)
                return;

            string eMail = lastUser.eMail;
            var pass = password.input.text;


            if (string.IsNullOrEmpty(eMail) || string.IsNullOrEmpty(pass))
                return;

            EnableDisableControls();
            // Clears a warning left by an earlier failed attempt before the new request.
            ResetControls();

            bool saveToCache = savePasswordToCacheToggle != null && savePasswordToCacheToggle.GetCurrentValue();
            UnityEngine.Debug.Log("Ready for log in with userName <" + eMail + ">");

            Root.Root.Profile.Authentication.Login(eMail, pass, saveToCache)
            .Done(() => { onLoginSuccess(); })
            .Fail((ex) =>
            {
                // The Unity object check skips refreshing controls when the form was destroyed
                // before the reply; OnException makes the same check itself.
                if (this)
                    EnableDisableControls();
                OnException(ex);
            })
            .Fail((ex) =>
            {
                // A further failure handler shows the error as a popup, alongside the field
                // feedback.
                Core_old.GetUIRoot().ShowErrorPopup(ex);
            });

        }
        /// <summary>
        /// Empty-password errors mark the password field, NotFoundException adds the reset button,
        /// and any other error clears the warning.
        /// </summary>
        void OnException(Exception ex)
        {
            if(!this)
                return;

            EnableDisableControls();

            if(ex is ErrorEmptyUserPasswordException)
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
        /// Creates the reset button once; its handler reads lastUser.eMail when pressed, and unlike
        /// the full form no connection-state switcher is attached.
        /// </summary>
        void HandleUserNotFound()
        {
            password.SetTitle(LocalizationKey.Password);
            password.SetWarning(true);
            if (resetPassword == null)
            {
                resetPassword = InstantiateControl<TitledButton>(Layout.panel.transform.transform);
                resetPassword.Initialize(() => { onResetPassword(lastUser.eMail); });
                resetPassword.SetWarning(true);
                resetPassword.SetTitle(LocalizationKey.ForgotPassword);
                resetPassword.SetLabel(LocalizationKey.RemindMyPassword);
            }
        }

        /// <summary>
        /// Restores the password field's plain title and clears its warning.
        /// </summary>
        void ResetControls()
        {
            if (password != null)
            {
                password.SetTitle(LocalizationKey.Password);
                password.SetWarning(false);
            }
        }
    }
}
