/*
 * Keeps one TCP connection to a server picked from the config's socket servers. Run starts
 * ConnectAsync and hands back a pooled deferred, which Update settles once the task ends: resolved
 * with the socket kept, or rejected with the base exception. ConnectAsync resolves the name, keeps
 * addresses of the enabled IP families, connects and, for gated addresses, runs a SOCKS5 handshake
 * before making the socket non-blocking. Connected, Receive and Send then share the lost flag, and
 * Close releases the socket or a connect still pending.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;

namespace IxvoNo.ServerConnector
{
    /// <summary>
    /// TCP connection (System.Net.Sockets): connects in the background, then reads and writes without blocking
    /// </summary>
    public class SocketNet : SocketBase
    {
        private Socket socket;
        private Task<Socket> connecting;
        private Deferred running;
        /// <summary>
        /// Once true, Connected returns false at once without polling the socket again.
        /// </summary>
        private bool lost;

        public override bool Connected
        {
            get
            {
                if (socket == null || lost)
                {
                    return false;
                }
                try
                {
                    // readable with nothing to read: the other side has closed the connection
                    lost = socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0;
                }
                catch (Exception)
                {
                    // Any exception while polling is taken as a lost connection.
                    lost = true;
                }
                return !lost;
            }
        }

        public override int AvailableBytes
        {
            // This goes through Connected, so reading the count can itself mark the connection
            // lost.
            get { return Connected ? socket.Available : 0; }
        }

        public override IPromise Run(ServerConfig serverConfig, int attemptNumber, TestTools testTools)
        {
            ServerConfig.Address address = PickAddress(serverConfig.socketServers, attemptNumber);
            running = Deferred.GetFromPool();
            // The deferred is settled only in Update, never by the task itself, so callers see it
            // resolve or reject during a frame.
            connecting = ConnectAsync(address, testTools.ipv4NetworkEnabled, testTools.ipv6NetworkEnabled);
            return running;
        }

        private void Update()
        {
            if (connecting == null || !connecting.IsCompleted)
            {
                return;
            }

            Task<Socket> completed = connecting;
            // Clearing connecting before settling means each task settles the deferred only once.
            connecting = null;
            if (completed.IsCompletedSuccessfully)
            {
                socket = completed.Result;
                running.Resolve();
            }
            else
            {
                // GetBaseException unwraps the task's AggregateException to the error that caused
                // it, such as a SocketException from the connect.
                running.Reject(completed.Exception.GetBaseException());
            }
        }

        public override int Receive(byte[] buffer, int offset, int count)
        {
            if (!Connected)
            {
                return 0;
            }
            SocketError error;
            int received = socket.Receive(buffer, offset, count, SocketFlags.None, out error);
            // nothing from a readable socket: it has been closed
            lost = error != SocketError.Success || received == 0;
            return received;
        }

        public override int Send(byte[] buffer, int offset, int count)
        {
            if (!Connected)
            {
                return 0;
            }
            SocketError error;
            int sent = socket.Send(buffer, offset, count, SocketFlags.None, out error);
            // WouldBlock means the send buffer is full for now: the connection is kept, and the
            // returned count, which may be 0, says how much was taken.
            lost = error != SocketError.Success && error != SocketError.WouldBlock;
            return sent;
        }

        public override void Destroy()
        {
            // Closing here and again in OnDestroy is harmless, because Close clears the fields and
            // the second call finds nothing left.
            Close();
            base.Destroy();
        }

        private void OnDestroy()
        {
            Close();
        }

        private void Close()
        {
            if (socket != null)
            {
                socket.Close();
                socket = null;
            }
            if (connecting != null)
            {
                // A connect still in flight cannot be stopped here. If it succeeds later, its
                // socket is closed at that point; a failed connect needs nothing, since
                // ConnectAsync closes its own socket.
                connecting.ContinueWith(task => task.Result.Close(), TaskContinuationOptions.OnlyOnRanToCompletion);
                connecting = null;
            }
        }

        private static async Task<Socket> ConnectAsync(ServerConfig.Address address, bool ipv4, bool ipv6)
        {
            IPAddress parsed;
            // A literal IP address skips the DNS lookup.
            IPAddress[] addresses = IPAddress.TryParse(address.extName, out parsed)
                ? new[] { parsed }
                : await Dns.GetHostAddressesAsync(address.extName);
            // IPv4 addresses are kept only when ipv4 is enabled, and all others only when ipv6 is
            // enabled. With both off nothing is left, and the connect fails as HostNotFound.
            addresses = Array.FindAll(addresses, x => x.AddressFamily == AddressFamily.InterNetwork ? ipv4 : ipv6);
            if (addresses.Length == 0)
            {
                throw new SocketException((int)SocketError.HostNotFound);
            }

            // NoDelay turns off Nagle's algorithm, so small messages go out without waiting to be
            // batched.
            Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try
            {
                await socket.ConnectAsync(addresses, address.extPort);
                if (address.isBehindSocks5Gate)
                {
                    await ConnectThroughSocks5Async(socket, address.intName, address.intPort);
                }
                // From here Receive and Send return at once instead of waiting for data or buffer
                // space.
                socket.Blocking = false;
                return socket;
            }
            catch (Exception)
            {
                // The half-made socket is closed on any failure, including a refused SOCKS5 step.
                // The rethrow faults the task, and Update then rejects the deferred.
                socket.Close();
                throw;
            }
        }

        /// <summary>
        /// asks the SOCKS5 gate at the other end to connect on to the internal address (RFC 1928, no authentication)
        /// </summary>
        private static async Task ConnectThroughSocks5Async(Socket socket, string host, ushort port)
        {
            // Passing false for ownership means disposing the stream leaves the socket open for
            // Receive and Send.
            using (NetworkStream stream = new NetworkStream(socket, false))
            {
                // 262 bytes fit the longest reply: 4 header bytes, 1 length byte, up to 255 name
                // bytes and 2 port bytes.
                byte[] reply = new byte[262];
                // Greeting: version 5, one method offered, and method 0, meaning no
                // authentication.
                await stream.WriteAsync(new byte[] { 5, 1, 0 });
                await stream.ReadExactlyAsync(reply, 0, 2);
                if (reply[1] != 0)
                {
                    throw new Exception("socks5 gate refused to connect without authentication");
                }

                byte[] name = Encoding.ASCII.GetBytes(host);
                // Request layout: version 5, command 1 (CONNECT), reserved 0, address type 3
                // (domain name), name length, the name, then the port high byte first. For host
                // "ab" and port 8080 this is 9 bytes ending in 0x1F, 0x90.
                byte[] request = new byte[7 + name.Length];
                request[0] = 5;
                request[1] = 1;
                request[3] = 3;
                request[4] = (byte)name.Length;
                name.CopyTo(request, 5);
                request[5 + name.Length] = (byte)(port >> 8);
                request[6 + name.Length] = (byte)port;
                await stream.WriteAsync(request);

                // version, reply code, reserved, address type, then the bound address (IPv4, IPv6 or a name) and port
                await stream.ReadExactlyAsync(reply, 0, 5);
                if (reply[1] != 0)
                {
                    throw new Exception(string.Format("socks5 gate failed to connect to {0}:{1}, reply {2}", host, port, reply[1]));
                }
                // Of the five bytes read, the fifth is either the first byte of the bound address
                // or, for a name, its length. That leaves 3 more bytes for IPv4 (type 1), 15 for
                // IPv6 (type 4), or the name length for a name, plus the 2 port bytes.
                int rest = reply[3] == 1 ? 3 : reply[3] == 4 ? 15 : reply[4];
                // The bound address is read only to clear it from the stream, so the next bytes
                // received come from the internal server.
                await stream.ReadExactlyAsync(reply, 0, rest + 2);
            }
        }
    }
}
