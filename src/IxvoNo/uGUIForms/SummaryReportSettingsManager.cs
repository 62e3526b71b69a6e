/*
 * Shows a window for editing summary report settings for either a company or a team coverage. It
 * first loads the stored settings for that coverage, falling back to defaults if the load fails.
 * It then builds a settings body and a PDF-mode toggle that both write into the same settings
 * object. Every change goes through OnSettingsChanged, which saves the object for that coverage
 * and refreshes the body. CSV import is offered depending on the user's access level and, for
 * teams, a configuration flag. CSV import and export are handed to the product report info
 * controller.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.UI.Controls;
using IxvoNo.Utility;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
    public class SummaryReportSettingsManager: BaseLayouted<MinimizableList>
    {
        public override Data.Enums.UILayers myUILayer => Data.Enums.UILayers.Windows;

        /// <summary>
        /// Assigned only inside the settings-loaded callback. OnSettingsChanged uses it, but it is
        /// only reached from handlers created after that assignment.
        /// </summary>
        private SummaryReportSettingsBody settingsBody;
        
        public IPromise Initialize(SummaryReportSettings.Coverage settingsCoverage, Action onMenuButton)
        {
            CreateLayout();
            Layout.menuButton.onClick.AddListener(() => { onMenuButton(); });
            gameObject.AddComponent<CloseWindowOnDisconnect>().Init();
       
            // Wraps the load so that a failed fetch still resolves, with
            // SummaryReportSettings.Default, and the controls get built either way.
            var settingsLoaded = new Deferred<SummaryReportSettings>();
            Root.Root.Profile.SummaryReportSettings.Get(settingsCoverage).Done(settingsLoaded.Resolve).Fail(() => settingsLoaded.Resolve(SummaryReportSettings.Default));
            settingsLoaded.Done(summaryReportSettings =>
            {
                // The access level is read when the settings arrive, not when the window opens.
                var userAccess = Root.Root.Profile.CurrentUserInfo.Value.accessLevel;
                bool showCSVImport; 
                // For Company, only application or company administrators get CSV import. For
                // Team, TeamUser also qualifies, but the configuration flag must be on as well;
                // for example, a TeamUser with the flag off gets false. Any other coverage gets
                // false.
                switch (settingsCoverage)
                {
                    case SummaryReportSettings.Coverage.Company:
                        showCSVImport = userAccess == AccessLevel.ApplicationAdministrator || userAccess == AccessLevel.CompanyAdministrator;
                        break;
                    case SummaryReportSettings.Coverage.Team:
                        showCSVImport = 
                            (userAccess == AccessLevel.ApplicationAdministrator || userAccess == AccessLevel.CompanyAdministrator || userAccess == AccessLevel.TeamUser)
                            && Core_old.GetConfiguration().GetShowCSVImportForTeamSummaryReportFlag();
                        break;
                    default:
                        showCSVImport = false;
                        break;
                }
               
                settingsBody = InstantiateControl<SummaryReportSettingsBody>(Canvas.transform);
                // The change callback copies only the four page flags into the shared object
                // rather than replacing it. This keeps PDFModeEnabled, which the toggle sets,
                // intact. The upload lambda captures the coverage so the import targets the same
                // scope.
                settingsBody.Initialize(summaryReportSettings, newDetails =>
                {
                    summaryReportSettings.ShowTitlePage = newDetails.ShowTitlePage;
                    summaryReportSettings.ShowImage2D = newDetails.ShowImage2D;
                    summaryReportSettings.ShowImage3D = newDetails.ShowImage3D;
                    summaryReportSettings.ShowSummaryPage = newDetails.ShowSummaryPage;
                    OnSettingsChanged(settingsCoverage, summaryReportSettings);
                }, showCSVImport, () => { OnUploadCSVButton(settingsCoverage); }, OnDownloadCSVButton);

                // Picks the toggle's label by coverage. An unexpected coverage falls back to the
                // missing-translation key.
                LocalizationKey textKey;
                switch(settingsCoverage)
                {
                    case SummaryReportSettings.Coverage.Company:
                        textKey = LocalizationKey.uGUICompanySummaryReportSettingsPdfMode;
                        break;
                    case SummaryReportSettings.Coverage.Team:
                        textKey = LocalizationKey.uGUITeamSummaryReportSettingsPdfMode;
                        break;
                    default:
                        textKey = LocalizationKey.uGUIMissingTranslation;
                        break;
                }
                
                // A floating toggle anchored next to the main menu button, starting from the
                // loaded PDFModeEnabled value.
                var pdfModeToggle = ToggleIxvoNo.CreateFloat(Canvas.transform, Anchor.UpperLeftNextToMainMenuButton);
                pdfModeToggle.Initialize(textKey, summaryReportSettings.PDFModeEnabled, newVal =>
                    {
                        summaryReportSettings.PDFModeEnabled = newVal;
                        // When enabling PDF mode make sure we are not keeping all page switched off, which results in an empty report
                        if(summaryReportSettings.PDFModeEnabled
                            && !summaryReportSettings.ShowTitlePage
                            && !summaryReportSettings.ShowImage2D
                            && !summaryReportSettings.ShowImage3D
                            && !summaryReportSettings.ShowSummaryPage)
                        {
                            // Example: enabling PDF mode with all four pages off turns all four on
                            // before saving. Disabling PDF mode leaves the page flags untouched.
                            summaryReportSettings.ShowTitlePage = true;
                            summaryReportSettings.ShowImage2D = true;
                            summaryReportSettings.ShowImage3D = true;
                            summaryReportSettings.ShowSummaryPage = true;
                        }
                        // Refreshing the body here also shows any page flags that were just forced
                        // on.
                        OnSettingsChanged(settingsCoverage, summaryReportSettings);
                    });
            });
            return new Deferred().Resolve();
        }

        private void OnSettingsChanged(SummaryReportSettings.Coverage settingsCoverage, SummaryReportSettings summaryReportSettings)
        {
            // The save result is not awaited. The body is refreshed straight away from the
            // in-memory object.
            Root.Root.Profile.SummaryReportSettings.Save(settingsCoverage, summaryReportSettings);
            settingsBody.UpdateSettings(summaryReportSettings);
        }

        private void OnDownloadCSVButton()
        {
            // Exports all available products to CSV, whatever the coverage.
            Core_old.GetProductReportInfoController().SaveAllAvailableProductsToCSV();
        }
        private void OnUploadCSVButton(SummaryReportSettings.Coverage settingsCoverage)
        {
            Core_old.GetProductReportInfoController().LoadProductsReportInfoFromCSV(settingsCoverage);
        }
    }
}
