/*
 * BuildConfig variant that picks one of several serialized Server entries using the "dbid" web
 * parameter, so one build can carry several server configs, each with its own splash logo.
 */
using System;
using IxvoNo.Configuration;
using IxvoNo.Helpers;
using UnityEngine;

namespace IxvoNo.Common
{
    public class BuildConfigMultiServer : BuildConfig
    {

       
        [SerializeField]
        Server[] servers;

        public override ServerConfig GetServerConfig()
        {
            if (!TryGetConfig(out Server config))
            {
                return null;
            }

            return config.serverConfig;
        }

        public override Sprite GetSplashScreenSprite()
        {
            if (!TryGetConfig(out Server config))
            {
                return null;
            }
            return config.brandLogoSprite;
        }
        
        /// <summary>
        /// Scans servers on every call, with no caching; the first entry whose dbId equals the
        /// parameter exactly, case included, wins. A missing parameter or no match logs an error
        /// and returns false with a default Server, and both overrides then return null.
        /// </summary>
        bool TryGetConfig(out Server server)
        {
            if (GetWebParam.TryGetValue("dbid", out var pid))
            {
                foreach (var client in servers)
                {
                    if (client.dbId == pid)
                    {
                        server = client;
                        return true;
                    }
                }
                
                Debug.LogError($"dbId {pid} bot found in servers list");
                server = default(Server);
                return false;
            }
            Debug.LogError($"dbId parameter not found in query");

            server = default(Server);
            return false;
        }
        
        [Serializable]
        struct Server
        {
            public string dbId;
            public Sprite brandLogoSprite;
            public ServerConfig serverConfig;
        }

    }
}
