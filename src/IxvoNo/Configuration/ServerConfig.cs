/*
 * Defines a ScriptableObject with server addresses for plain sockets and for WebSockets, a
 * database instance id, and connection tuning values: wait and timeout limits, ping interval,
 * chunk and packet sizes, and retry delays. Each Address can route through a SOCKS5 gate and then
 * carries a second, internal host and port. ToString lists every address and the database id for
 * logging.
 */
using System;
using UnityEngine;

namespace IxvoNo.Configuration
{
    [Serializable]
    public class ServerConfig : ScriptableObject
    {
        [Serializable]
        public struct Address
        {
            public string extName;       // external name
            public ushort extPort;       // external port

            public bool isBehindSocks5Gate;

            public string intName;       // internal name (if behind sock5 gate)
            public ushort intPort;       // internal port (if behind sock5 gate)

            /// <summary>
            /// Produces extName:extPort. When isBehindSocks5Gate is set, it appends the internal
            /// name and port in parentheses; otherwise the internal fields are ignored.
            /// </summary>
            public override string ToString()
            {
                if (isBehindSocks5Gate)
                    return string.Format("{0}:{1} (socks5 command: {2}:{3})", this.extName, this.extPort, this.intName, this.intPort);
                else
                    return string.Format("{0}:{1}", this.extName, this.extPort);
            }
        }

        public Address[] socketServers;
        public Address[] webSocketServers;

        public bool useWebSocketInMacBuild;

        public byte databaseInstanceId;

        public float waitForConnectionMaxTime = 5.0f;   // max time we want to wait for a connection when we connect to the editor

        public int outgoingChunkSize = 8192;
        /// <summary>
        /// 26214400 is 25 × 1024 × 1024, and the chunk default 8192 is 8 × 1024. Serialized asset
        /// values replace both defaults.
        /// </summary>
        public int maxPacketSize = 26214400;

        public float secondsWaitBeforeTimeoutEvent = 15.0f;
        public float secondsBetweenPings = 10.0f;
        public float secondsBeforeNextServerAttempt = 1.0f;
        public float secondsBeforeStartServerListFromBeginning = 15.0f;

        /// <summary>
        /// Starts from the base ToString, then adds one line per socket and per web socket address
        /// through Address.ToString, then the database id. A null address array makes the foreach
        /// throw.
        /// </summary>
        public override string ToString()
        {
            string txt = base.ToString();
            txt += Environment.NewLine;
            foreach (var addr in this.socketServers)
                txt += String.Format("socket: {0}{1}", addr, Environment.NewLine);
            foreach (var addr in this.webSocketServers)
                txt += String.Format("web socket: {0}{1}", addr, Environment.NewLine);
            txt += String.Format("Database instance: {0}{1}", this.databaseInstanceId, Environment.NewLine);
            return txt;
        }
    }
}
