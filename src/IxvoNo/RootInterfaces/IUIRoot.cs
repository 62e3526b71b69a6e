/*
 * Top-level UI entry point: splash and options-menu events, the root transform forms attach to,
 * form registration, navigation to the welcome and document screens, and message, error and dialog
 * popups.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Localization;
using static IxvoNo.DTS.SummaryReportSettings;
using IxvoNo.UI.Common;
using IxvoNo.UI.Forms;
using IxvoNo.UI.Results;
using System;
using UnityEngine;

namespace IxvoNo.RootInterfaces
{
	public interface IUIRoot
	{
        event System.Action OnSplashScreenAnimationCompleted;
		event System.Action OnSplashScreenHide;

		event Action OnOptionsMenuStateChanged;
		bool OptionsMenuOpenedState { get; }

		/// <summary>
		/// The form root comes as a promise, so it may not be available yet when requested.
		/// </summary>
		IPromise<Transform> GetRootTransformForUIForms();

		void RegisterForm(UI.Forms.Base formComponent);
		void UnregisterForm(UI.Forms.Base formComponent);

		void GoToDocument();
		void ShowWelcomeScreen();
		void SetWaitingForNICStatus(bool waitingForNIC);
		IPromise ShowApplicationRestartDialog();

		IPromise ShowRetryButton();

		void ShowMessageOK(LocalizationKey textKey, params object[] args);

		void ShowMessagePopup(LocalizationKey textKey, params object[] args);

		/// <summary>
		/// Error popups take a server error, an exception or a localization key with format
		/// arguments.
		/// </summary>
		void ShowErrorPopup(API.Enums.ServerError serverError);

		void ShowErrorPopup(Exception ex);

		void ShowErrorPopup(LocalizationKey textKey, params object[] args);

		/// <summary>
		/// The units editor dialog resolves with OK or Cancel.
		/// </summary>
		IPromise<DialogOKCancelResults> ShowProductsReportInfoMeasurementUnitsEditorDialog(Coverage settingsCoverage, string uploadingFileName);
    }
}
