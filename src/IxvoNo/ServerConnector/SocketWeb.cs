using System;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;

namespace IxvoNo.ServerConnector
{
    /// <summary>
    /// WebSocket connection, which WebGL builds need: this build has none, so each attempt fails and the connector tries again
    /// </summary>
    public class SocketWeb : SocketBase
    {
        public override bool Connected
        {
            // Always false, so nothing is ever read from or written to this socket.
            get { return false; }
        }

        public override int AvailableBytes
        {
            get { return 0; }
        }

        public override IPromise Run(ServerConfig serverConfig, int attemptNumber, TestTools testTools)
        {
            // Rejected at once rather than left pending, so the next attempt does not wait on a
            // timeout.
            return Deferred.Rejected(new NotSupportedException("web socket connections are not available in this build"));
        }

        public override int Receive(byte[] buffer, int offset, int count)
        {
            return 0;
        }

        public override int Send(byte[] buffer, int offset, int count)
        {
            return 0;
        }
    }
}
