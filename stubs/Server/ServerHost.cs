// Stands in for the IxvoNo server: the TCP listener on 127.0.0.1, startable in-process (tests) or from Program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IxvoNo.Server
{
    /// <summary>
    /// The replacement server. <c>ServerHost.Start(0, dataFile)</c> listens on a free loopback port (see <see cref="Port"/>);
    /// <see cref="Stop"/> (or Dispose) closes the listener and every connection. The data file is created from the seed when
    /// it does not exist; mails go to <see cref="OutboxFolder"/>.
    /// </summary>
    public class ServerHost : IDisposable
    {
        private readonly DataStore store;
        private readonly Handler handler;
        private readonly TextWriter log;
        private readonly List<Connection> connections = new List<Connection>();
        private TcpListener listener;
        private Thread acceptThread;
        private volatile bool stopping;

        /// <param name="port">loopback port; 0 picks a free one</param>
        /// <param name="dataFile">JSON data file; created from the seed when missing</param>
        /// <param name="seedFile">seed instead of the built-in seed.json, or null</param>
        /// <param name="log">where to log requests, or null for silence</param>
        public ServerHost(int port, string dataFile, string seedFile = null, TextWriter log = null)
        {
            RequestedPort = port;
            this.log = log;
            store = new DataStore(dataFile, seedFile);
            handler = new Handler(store, log);
        }

        /// <summary>Creates and starts a server.</summary>
        public static ServerHost Start(int port, string dataFile, string seedFile = null, TextWriter log = null)
        {
            ServerHost host = new ServerHost(port, dataFile, seedFile, log);
            host.Start();
            return host;
        }

        public int RequestedPort { get; }

        /// <summary>The port actually listened on (valid after Start).</summary>
        public int Port { get; private set; }

        public string DataFile => store.DataFile;

        public string OutboxFolder => store.OutboxFolder;

        /// <summary>Folder whose files GET_FILE serves.</summary>
        public string FilesFolder => store.FilesFolder;

        /// <summary>Changes the stored data as an administrator would (tests), and saves it.</summary>
        public void Change(Action<Model.ServerData> change)
        {
            lock (store.Gate)
            {
                change(store.Data);
                store.Save();
            }
        }

        public void Start()
        {
            if (listener != null)
            {
                throw new InvalidOperationException("already started");
            }
            listener = new TcpListener(IPAddress.Loopback, RequestedPort);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "IxvoNo.Server accept" };
            acceptThread.Start();
        }

        public void Stop()
        {
            if (listener == null || stopping)
            {
                return;
            }
            stopping = true;
            listener.Stop();
            Connection[] open;
            lock (connections)
            {
                open = connections.ToArray();
            }
            foreach (Connection connection in open)
            {
                connection.Close();
            }
            if (acceptThread != null && acceptThread != Thread.CurrentThread)
            {
                acceptThread.Join(5000);
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            while (!stopping)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // listener stopped
                    break;
                }
                Connection connection = new Connection(client, handler, log);
                lock (connections)
                {
                    if (stopping)
                    {
                        connection.Close();
                        break;
                    }
                    connections.Add(connection);
                }
                Thread thread = new Thread(() =>
                {
                    connection.Run();
                    lock (connections)
                    {
                        connections.Remove(connection);
                    }
                })
                { IsBackground = true, Name = "IxvoNo.Server connection" };
                thread.Start();
            }
        }
    }
}
