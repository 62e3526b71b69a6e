/*
 * Defines a ScriptableObject asset with one client's branding: logo, splash sprite, icon and
 * splash paths, and alternate icons. It also holds the company, product, bundle identifier and
 * file-name settings for the Android, iOS, Windows and macOS builds, and a screenshot config. The
 * splash sprite and server config are private serialized fields. Code reads them through virtual
 * getters, so a derived config can supply them another way.
 */
using UnityEngine;


namespace IxvoNo.Configuration
{
    public class ClientConfig : ScriptableObject
    {
        [Header("Client branding")]
        public Texture2D brandLogoTexture;
        /// <summary>
        /// Private but serialized, so it stays editable in the Inspector while code goes through
        /// GetSplashScreenSprite.
        /// </summary>
        [SerializeField]
        private Sprite splashScreenSprite;
        public string defaultIconPath;
        public AlternateIcon[] alternateIcons;
        public string iOSSplashScreenPath;
        public string AndroidSplashScreenPath;

        [Header("Build settings shared")]
        public string companyName;
        public string productName;

        [Header("Build settings Android")]
        public string bundleIdentifierAndroid;
        public string buildFileNameForAndoird;
        public string androidKeystoreName;
        public string androidKeyaliasName;

        [Header("Build settings iOS")]
        public string bundleIdentifierIOS;
        public string buildFileNameForIOS;

        [Header("Build settings Windows")]
        public string productNameForWindowsInstaller;
        public string publisherNameForWindowsInstaller;
        public string buildFileNameForWindows;

        [Header("Build settings macOS")]
        public string bundleIdentifierMac;
        public string buildFileNameForMacOS;

        [Header("Misc")]
        [SerializeField]
        private ServerConfig serverInfo;
        public ScreenshotConfig screenshotConfig;

        /// <summary>
        /// The base version returns the serialized reference as is, so it is null when the asset
        /// leaves it unassigned.
        /// </summary>
        public virtual ServerConfig GetServerConfig()
        {
            return serverInfo;
        }

        public virtual Sprite GetSplashScreenSprite ()
        {
            return splashScreenSprite;
        }

        /// <summary>
        /// One alternate icon entry: the platform flags select targets, and iconSizeFrom and
        /// iconSizeTo bound the sizes it covers.
        /// </summary>
        [System.Serializable]
        public struct AlternateIcon
        {
            [Header("Platforms")]
            public bool standalone;
            public bool webgl;
            public bool android;
            public bool ios;
            public bool others;

            [Header("Sizes")]
            public int iconSizeFrom;
            public int iconSizeTo;

            [Header("Icon")]
            public string iconPath;
        }
    }
}
