/*
 * ScriptableObject facade over the build settings. Each getter casts Root.Root.ClientConfig to
 * BuildConfig and returns one member, so values follow the current client config and nothing is
 * cached. If ClientConfig is not a BuildConfig, the as-cast yields null and every getter except
 * GetCloudBuildManifest throws NullReferenceException. GetCloudBuildManifest instead reads a
 * TextAsset from Resources.
 */
using System;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Configuration;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Localization;
using IxvoNo.Root;
using UnityEngine;
using UnityEngine.Video;
using Object = UnityEngine.Object;

namespace IxvoNo.Common
{
    [ResourcesPath("Configurations/Configuration")]
    public class Configuration : ScriptableObject
    {
        public bool GetAllowSharedSettingsEditingFlag() {
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
        return  buildConfig.allowSharedSettingsEditing; }
        
        public string GetCloudBuildManifest()
        {
            // The direct cast throws InvalidCastException if a non-text asset is found under this
            // name.
            var cloudConfig = (TextAsset) Resources.Load("UnityCloudBuildManifest.json");
 
            // Uses Unity's object truth check, so a missing asset returns null instead of text.
            if (!cloudConfig) return null;
            return cloudConfig.text;
        }

        public bool GetFlagForUseBundlesTesterVersion()
        {
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.useBundlesTesterVersion;
        }
        public Vector3 GetDefaultDocumentDimensions()
        {
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.documentDimensions;
        }

        public MeasurementUnitType GetDefaultMeasurementUnit()
        {
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.measurementUnit;
        }

        /// <summary>
        /// Goes through the virtual GetSplashScreenSprite rather than a field, so
        /// BuildConfigMultiServer's dbid-based logo applies, and null comes back when no server
        /// matches.
        /// </summary>
        public Sprite GetSplashScreenSprite()
        {
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.GetSplashScreenSprite();
        }
        
        public VideoClip GetSplashScreenAnimation()
        {
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.splashScreenAnimation;
        }
        
         public Sprite GetWelcomeFormHeaderSprite()
        {
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.WelcomeFormHeader;
        }

        /// <summary>
        /// Returns the serialized array itself, so a caller that changes its elements changes the
        /// build config asset's data.
        /// </summary>
        public CustomLocalization[] GetCustomLocalizations()
        {
            
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.CustomLocalizations;
        }
        
        /// <summary>
        /// A property rather than a method, but it reads the config the same way on every access.
        /// </summary>
        public  bool DocViewerMode
        {
            get
            {
                BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
                return buildConfig.docViewerMode;
            }
        }  
        
        public  bool PreloadProductBundles
        {
            get
            {
                BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
                return buildConfig.preloadProductBundles;
            }
        }  
        
        public  string GetTutorialCustomPath()
        {
           
                BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
                return buildConfig.TutorialCustomPath;

        }
        
        
        public  bool GetAllowSignUpFlag()
        {
            
                BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
                return buildConfig.allowSignUp;

        }

        public bool GetShowAboutPageFlag()
        {
            
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.showAboutPage;
        }          
        
        
        public bool GetShowCustomerIdFlag()
        {
            
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.showCustomerId;
        }
        
        
        /// <summary>
        /// ApplicationUpdater reads this first; false skips the whole update check.
        /// </summary>
        public bool GetAutoUpdateClientFlag()
        {
            
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.AutoUpdateClient;
        }
        
        /// <summary>
        /// Returns only the key name; ApplicationUpdater fetches the version string itself from
        /// shared settings.
        /// </summary>
        public string GetSettingsKeyForWindowsVersionAvailableCheck()
        {
            
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.SettingsKeyForWindowsVersionAvailableCheck;
        }       
        
        public string GetSettingsKeyForWindowsVersionDownloadLink()
        {
            
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.SettingsKeyForWindowsVersionDownloadLink;
        }
        
               
        public string GetSettingsKeyForMacOSVersionAvailableCheck()
        {
            
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.SettingsKeyForMacOSVersionAvailableCheck;
        }       
        
        public string GetSettingsKeyForMacOSVersionDownloadLink()
        {
            
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.SettingsKeyForMacOSVersionDownloadLink;
        }

        public bool GetShowCSVImportForTeamSummaryReportFlag()
        {
            
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.showCSVImportForTeamSummaryReport;
        }

        public bool GetShowDebugToolsFlag()
        {
            
            BuildConfig buildConfig = Root.Root.ClientConfig as BuildConfig;
            return buildConfig.showDebugTools;
        }
    }
}
