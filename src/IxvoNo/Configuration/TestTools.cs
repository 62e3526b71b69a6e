using System;
using UnityEngine;

namespace IxvoNo.Configuration
{
    [Serializable]
    public class TestTools
    {
        [Header("WebGL")]
        public string webglAbsoluteUrlOverride = "";

        /// <summary>
        /// Initializers here are defaults for new instances only. Saved data keeps whatever value
        /// was serialized.
        /// </summary>
        [Header("Hacks")]
        public bool enableSpyLogin = false;                 // only to be used for testing purposes
        public bool downloadBundles = true;                 // set to false if you want to test editor prefabs
        public bool useProductPrefabsInsteadOfBundles;      // use client prefabs instead of asset bundle prefabs
        public bool blockServerProductsAndCategoriesUpdate; // if someone knows that products and categories are incompatible -> reject them during sync
        public bool showHardResetButtonAtLoginScreen = false;
        public bool startSelfTestOnFiveClicksToVersion = false;

        [Header("Network")]
        public bool ipv4NetworkEnabled = true;                                   // helps debugging turning this off and check if we use ipv6 addresses
        public bool ipv6NetworkEnabled = true;                                   // helps debugging turning this off and check if we use ipv4 addresses
        public bool forceUseWebSocketInEditor;                                   // sometimes it is really nice to forcefully use websockets in editor and therefor force network status check
        public bool showNetworkStatisticOngui = false;

        [Header("Autoupdate")]
        public bool enableAutoupdateInBuild = true;     // should be enabled in builds
        public bool enableAutoupdateInEditor = false;    // enable autoupdate system for the editor for testing

        [Header("Document editor")]
        public bool openSpecificDocument;                   // only to be used for testing purposes
        /// <summary>
        /// Kept as a string because Unity does not serialize System.Guid.
        /// </summary>
        public string documentIdToOpen = Guid.Empty.ToString();
        public bool addExtraProductOnDocumentSave;
        /// <summary>
        /// String for the same reason as documentIdToOpen.
        /// </summary>
        public string productIdToAddOnDocumentSave = Guid.Empty.ToString();

        [Header ("Debug")]
        public bool debugUI = false;
        public bool saveScreenshotsCopyToAppFolder = false;
        public bool sendErrorReportsFromEditor = false;
    }
}
