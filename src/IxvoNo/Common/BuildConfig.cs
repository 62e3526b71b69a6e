/*
 * Inspector-edited build settings that extend ClientConfig with application flags, branding
 * assets, a default document size and unit, auto-update keys and custom localizations;
 * Configuration reads each field through Root.Root.ClientConfig.
 */
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Configuration;

using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Localization;
using IxvoNo.RootInterfaces;
using UnityEngine;
using UnityEngine.Video;

namespace IxvoNo.Common
{
    
    public class BuildConfig : ClientConfig
    {
        [Header("Application settings:")]
        public bool allowSharedSettingsEditing;
        /// <summary>
        /// Defaults to true, so bundles preload unless a build asset turns it off.
        /// </summary>
        public bool preloadProductBundles = true;
        public string TutorialCustomPath;

        public bool docViewerMode;
        public bool allowSignUp;
        public bool showAboutPage;

        public bool showCustomerId;
        public bool useBundlesTesterVersion;
        public bool showCSVImportForTeamSummaryReport;
        public bool showDebugTools;

        public VideoClip splashScreenAnimation;
        public Sprite WelcomeFormHeader;
        /// <summary>
        /// New config assets start with 5 on each axis.
        /// </summary>
        public Vector3 documentDimensions = new Vector3(5, 5, 5);
        public MeasurementUnitType measurementUnit;

        public bool AutoUpdateClient;
        /// <summary>
        /// These hold settings keys, not values: ApplicationUpdater passes them to
        /// Root.Root.Data.Settings.GetShared to read the published version string and the installer
        /// URL.
        /// </summary>
        public string SettingsKeyForWindowsVersionAvailableCheck;
        public string SettingsKeyForWindowsVersionDownloadLink;
        public string SettingsKeyForMacOSVersionAvailableCheck;
        public string SettingsKeyForMacOSVersionDownloadLink;

        [Header("Custom localizations:")] public CustomLocalization[] CustomLocalizations;

    }
}
