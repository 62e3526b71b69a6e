/*
 * App-wide settings asset: version, default cache folder names, fallback avatar, and links to
 * input and scene config assets.
 */
using UnityEngine;


namespace IxvoNo.Configuration
{
    public class GlobalConfig : ScriptableObject
    {
        public string appVersion;
        public string typedCacheFolder = "TypedCache";
        public string customCacheFolder = "CustomCache";
        public Texture2D genericUserAvatar;
        public InputConfig input;
        public SceneConfig scene;
    }
}
