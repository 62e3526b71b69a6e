/*
 * Shows summary report settings as page toggles, with optional CSV upload and download buttons.
 * Initialize fills the toggles from the given settings, wires the toggles and buttons to the
 * caller's callbacks and localizes the titles. After that, a change to any listened toggle builds
 * new settings from the toggle states and passes them to the settings callback. UpdateToggles
 * writes the toggles under ignoreToggleEvents so programmatic updates do not echo back, then
 * numbers the visible pages. ResetControl removes the listeners, so Initialize must run again
 * before reuse.
 */
using UnityEngine;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Attributes;
using UnityEngine.UI;
using IxvoNo.Utility;


namespace IxvoNo.uGUIForms.Controls {
    [InstantiableElement("Prefabs/Controls/Summary Report Settings Body")]
    public class SummaryReportSettingsBody : Base {

        [SerializeField]
        Toggle Page1Toggle;

        [SerializeField]
        Toggle Page2Toggle;

        [SerializeField]
        Toggle Image3DToggle;

        [SerializeField]
        Toggle Image2DToggle;

        [SerializeField]
        Toggle Page3Toggle;

        [SerializeField]
        GameObject CSVOptionsRoot;

        [SerializeField]
        Button UploadCSVButton;

        [SerializeField]
        Button DownloadCSVButton;

        [SerializeField]
        Text Page1TitleText;

        [SerializeField]
        Text Page2TitleText;

        [SerializeField]
        Text Page3TitleText;

        [SerializeField]
        Text ImportExportDescriptionText;

        [SerializeField]
        Text Page1NumberText;

        [SerializeField]
        Text Page2NumberText;

        [SerializeField]
        Text Page3NumberText;

        /// <summary>
        /// Raised only while UpdateToggles writes toggle states. It makes SettingsChanged return
        /// early, so setting isOn does not call back into the caller.
        /// </summary>
        bool ignoreToggleEvents = false;
        public void Initialize(SummaryReportSettings currentSummaryReportSettings, System.Action<SummaryReportSettings> onSettingsChanged, bool showCSVOptions, System.Action onUploadCSVButton, System.Action onDownloadCSVButton) {
            UpdateToggles(currentSummaryReportSettings);
            CSVOptionsRoot.SetActive(showCSVOptions);
            // Page2Toggle gets no listener. Its state is derived from the two image toggles in
            // UpdateToggles.
            Page1Toggle.onValueChanged.AddListener((x) => { SettingsChanged(onSettingsChanged); });
            Image2DToggle.onValueChanged.AddListener((x) => { SettingsChanged(onSettingsChanged); });
            Image3DToggle.onValueChanged.AddListener((x) => { SettingsChanged(onSettingsChanged); });
            Page3Toggle.onValueChanged.AddListener((x) => { SettingsChanged(onSettingsChanged); });
            UploadCSVButton.onClick.AddListener(() => { onUploadCSVButton(); });
            DownloadCSVButton.onClick.AddListener(() => { onDownloadCSVButton(); });

            Localize(Page1TitleText, LocalizationKey.SummaryReportSettings_Page1Title);
            Localize(Page2TitleText, LocalizationKey.SummaryReportSettings_Page2Title);
            Localize(Page3TitleText, LocalizationKey.SummaryReportSettings_Page3Title);
            Localize(ImportExportDescriptionText, LocalizationKey.SummaryReportSettings_ImportExportDescription);
        }

        void SettingsChanged(System.Action<SummaryReportSettings> onSettingsChanged) {
            if (ignoreToggleEvents) return;
            onSettingsChanged(GetCurrentSummaryReportSettings());
        }

        void UpdateToggles(SummaryReportSettings currentSummaryReportSettings) {
            ignoreToggleEvents = true;
            // When PDFModeEnabled is false, every toggle ends off whatever the individual flags
            // say.
            Page1Toggle.isOn = currentSummaryReportSettings.PDFModeEnabled && currentSummaryReportSettings.ShowTitlePage;
            Image2DToggle.isOn = currentSummaryReportSettings.PDFModeEnabled && currentSummaryReportSettings.ShowImage2D;
            Image3DToggle.isOn = currentSummaryReportSettings.PDFModeEnabled && currentSummaryReportSettings.ShowImage3D;
            Page3Toggle.isOn = currentSummaryReportSettings.PDFModeEnabled && currentSummaryReportSettings.ShowSummaryPage;
            // Reads the image toggles just set above, so this line must stay after them. Page 2 is
            // on when either image toggle is on.
            Page2Toggle.isOn = currentSummaryReportSettings.PDFModeEnabled && (Image2DToggle.isOn || Image3DToggle.isOn);
            ignoreToggleEvents = false;

            // Numbers only the enabled pages, in order. With pages 1 and 3 on and page 2 off, the
            // texts become "1", "" and "2".
            int pageNumberIndex = 0;
            Page1NumberText.text = Page1Toggle.isOn ? (++pageNumberIndex).ToString() : "";
            Page2NumberText.text = Page2Toggle.isOn ? (++pageNumberIndex).ToString() : "";
            Page3NumberText.text = Page3Toggle.isOn ? (++pageNumberIndex).ToString() : "";

        }

        /// <summary>
        /// Only the four toggle-backed flags are set here. PDFModeEnabled and any other field keep
        /// the type's initial values.
        /// </summary>
        SummaryReportSettings GetCurrentSummaryReportSettings() {
            return new SummaryReportSettings {
                ShowTitlePage = Page1Toggle.isOn,
                ShowImage2D = Image2DToggle.isOn,
                ShowImage3D = Image3DToggle.isOn,
                ShowSummaryPage = Page3Toggle.isOn
            };
        }

        public override void ResetControl() {
            Page1Toggle.onValueChanged.RemoveAllListeners();
            Image2DToggle.onValueChanged.RemoveAllListeners();
            Image3DToggle.onValueChanged.RemoveAllListeners();
            Page3Toggle.onValueChanged.RemoveAllListeners();
            UploadCSVButton.onClick.RemoveAllListeners();
            DownloadCSVButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Applies external settings without calling onSettingsChanged, because UpdateToggles
        /// raises ignoreToggleEvents while it writes.
        /// </summary>
        public void UpdateSettings(SummaryReportSettings newSettings) {
            UpdateToggles(newSettings);
        }
        protected override Text MainTextLabel => null;
    }
}
