/*
 * Tests the server connector against a real socket peer: the config assets are loaded from JSON, a
 * LocalCache and a ServerConnector are created on new GameObjects, and the first socket server
 * entry is pointed at the server's port. The peer is either ServerHost with a data file in a
 * per-test temp folder, or a ScriptedServer that answers raw packets through a lambda. Frames run
 * through RunUntil until a state is reached or a promise settles; Await, AwaitFailure and Settle
 * turn promises into values or exceptions and fail the test after 10 s. Dispose destroys the
 * client objects, stops the server and deletes the folder, and the xUnit collection keeps these
 * tests from running in parallel with others that share the player loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using IxvoNo.API;
using IxvoNo.API.Enums;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Server;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Connector = IxvoNo.ServerConnector.ServerConnector;

namespace IxvoNo.Tests
{
    /// <summary>
    /// the server connector, created and initialised as Root.RunBaseServices does it, against the server stand-in started in-process on a
    /// free loopback port (or a scripted one); the player loop runs until what is awaited happens
    /// </summary>
    [Collection("Player loop")]
    public class ConnectorTests : IDisposable
    {
        /// <summary>
        /// The admin account that the server logs in for these tests.
        /// </summary>
        private const string AdminEMail = "admin@ixvono.local";
        private const string AdminPassword = "admin";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ixvono-connector-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every GameObject made by Create is tracked here so DestroyClient can remove the whole
        /// client.
        /// </summary>
        private readonly List<GameObject> objects = new List<GameObject>();
        private readonly GlobalConfig globalConfig;
        private readonly ClientConfig clientConfig;
        /// <summary>
        /// Stays null when a test only uses a ScriptedServer, hence the null check in Dispose.
        /// </summary>
        private ServerHost server;

        public ConnectorTests()
        {
            // The client's disk data, including the deferred queue, lands under the test folder
            // and is deleted with it.
            Application.persistentDataPath = Path.Combine(folder, "client");
            globalConfig = LoadAsset<GlobalConfig>("IxvoNo/Configuration/GlobalConfig");
            clientConfig = LoadAsset<ClientConfig>("IxvoNo/Configuration/ClientConfig");
            // one server in the list: after a failed attempt, try again soon rather than in 15 s
            ServerConfig.secondsBeforeStartServerListFromBeginning = 0.2f;
        }

        public void Dispose()
        {
            // The client is destroyed before the server stops, and the folder is deleted last.
            DestroyClient();
            server?.Stop();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Read from the loaded client config each time, so ports and timings set on it by a test
        /// apply to the next CreateConnector.
        /// </summary>
        private ServerConfig ServerConfig => clientConfig.GetServerConfig();

        [Fact]
        public void ReachesInitedAndPings()
        {
            // Pings every 0.2 s, so two more answers arrive well within RunUntil's 10 s limit.
            ServerConfig.secondsBetweenPings = 0.2f;
            StartServer();
            Connector connector = CreateConnector();

            RunUntil(() => connector.State.Value == ConnectionState.Inited);
            var traffic = connector.GetComponent<ServerConnector.TrafficMonitor>();
            // Answers received after reaching Inited are counted; two more with the state
            // unchanged come from pings.
            int answers = traffic.PacketsReceived.Value;
            RunUntil(() => traffic.PacketsReceived.Value >= answers + 2);
            Assert.Equal(ConnectionState.Inited, connector.State.Value);

            // a ping's answer is the new-mail flag alone
            LoginResult login = Await(connector.API.Login(AdminEMail, AdminPassword));
            // A message to the user's own id sets the new-mail flag, which a later ping answer
            // reports.
            Await(connector.API.SendMessage(Guid.NewGuid(), new Guid[] { login.userId }, "note to self"));
            RunUntil(() => connector.NewMailAvailable.Value);
        }

        [Fact]
        public void LogsInWithTheSeededAdmin()
        {
            StartServer();
            Connector connector = CreateConnector();

            // sent while still connecting: held until the connection is inited
            LoginResult login = Await(connector.API.Login(AdminEMail, AdminPassword));

            // A successful login moves the state from Inited to Connected.
            Assert.Equal(ConnectionState.Connected, connector.State.Value);
            Assert.NotEqual(Guid.Empty, (Guid)login.userId);
            // The team in the login result matches the team GetUser returns for that user.
            Assert.Equal(login.teamId, Await(connector.API.GetUser(login.userId, false)).teamId);
        }

        [Fact]
        public void WrongPasswordIsUserNotFound()
        {
            StartServer();
            Connector connector = CreateConnector();

            // A wrong password fails with NotFoundException and leaves the state at Inited.
            Assert.IsType<NotFoundException>(AwaitFailure(connector.API.Login(AdminEMail, "not the password")));
            Assert.Equal(ConnectionState.Inited, connector.State.Value);
        }

        [Fact]
        public void ImageQueuedWhileServerIsDownReachesItAfterLogin()
        {
            // Nothing listens on a free port, so the first connector fails to connect and becomes
            // Disconnected; the same port is used for the server later.
            int port = FreePort();
            ServerConfig.socketServers[0].extPort = (ushort)port;
            Connector offline = CreateConnector();
            Image image = Image.Create(new Texture2D(4, 3) { name = "banner" });
            RunUntil(() => offline.State.Value == ConnectionState.Disconnected);
            // The post settles without error while offline and is kept as deferred data.
            Await(offline.API.PostImage(image));
            Assert.True(offline.HasDeferredData.Value);

            // the queue is on disk: a new run sends it
            DestroyClient();
            // The server is started on the port the config already holds.
            StartServer(port);
            Connector online = CreateConnector();
            Await(online.API.Login(AdminEMail, AdminPassword));
            // The deferred queue empties once the new connector has logged in.
            RunUntil(() => !online.HasDeferredData.Value);

            Image stored = Await(online.API.GetImage(image.id));
            Assert.Equal(image.id, stored.id);
            // The width 4 comes from the Texture2D(4, 3) that was queued.
            Assert.Equal(4, stored.texture.width);
        }

        [Fact]
        public void MessagesWaitForTheirStateAndAreRefusedOutOfIt()
        {
            StartServer();
            Connector connector = CreateConnector();
            RunUntil(() => connector.State.Value == ConnectionState.Inited);

            // logged-in only: held while logged out, sent after the login
            IPromise<ProductsList> products = connector.API.GetProducts();
            Await(connector.API.Login(AdminEMail, AdminPassword));
            Assert.NotEmpty(Await(products).products);

            // logged-out only: refused while logged in, and the connection goes on
            Exception refused = AwaitFailure(connector.API.Login(AdminEMail, AdminPassword));
            // The refusal names the current state in its message.
            Assert.Contains("server status is [Connected]", refused.Message);
            Assert.Equal(ConnectionState.Connected, connector.State.Value);
        }

        [Fact]
        public void AnswerWithAnotherOpcodeRejectsTheRequest()
        {
            // INIT_2 gets a matching answer so the connection reaches Inited; every later request
            // gets an answer with the LOGOUT opcode, so the login's answer does not match it.
            using (var scripted = new ScriptedServer(request => Answer(request.opCode == ClientOpCode.INIT_2 ? ClientOpCode.INIT_2 : ClientOpCode.LOGOUT)))
            {
                ServerConfig.socketServers[0].extPort = (ushort)scripted.Port;
                Connector connector = CreateConnector();

                Exception mismatch = AwaitFailure(connector.API.Login(AdminEMail, AdminPassword));
                Assert.Contains("doesn't match", mismatch.Message);
                // A mismatched answer fails the request but leaves the state at Inited.
                Assert.Equal(ConnectionState.Inited, connector.State.Value);
            }
        }

        [Fact]
        public void SilentServerTimesOutAndLosesRequestsAsDisconnected()
        {
            // A 0.3 s timeout makes the silent server's missing answer fail quickly.
            ServerConfig.secondsWaitBeforeTimeoutEvent = 0.3f;
            // Returning null means only INIT_2 is answered, so the login gets no answer.
            using (var scripted = new ScriptedServer(request => request.opCode == ClientOpCode.INIT_2 ? Answer(ClientOpCode.INIT_2) : null))
            {
                ServerConfig.socketServers[0].extPort = (ushort)scripted.Port;
                Connector connector = CreateConnector();
                RunUntil(() => connector.State.Value == ConnectionState.Inited);

                // a disconnect lets the data modules fall back to their disk caches
                Assert.IsType<DisconnectException>(AwaitFailure(connector.API.Login(AdminEMail, AdminPassword)));
                // After the timeout the connection is no longer Connected.
                Assert.NotEqual(ConnectionState.Connected, connector.State.Value);
            }
        }

        #region Client and server

        private void StartServer(int port = 0)
        {
            // The port the host reports is written into the first socket server entry for
            // CreateConnector.
            server = ServerHost.Start(port, Path.Combine(folder, "server", "data.json"));
            ServerConfig.socketServers[0].extPort = (ushort)server.Port;
        }

        /// <summary>
        /// as Root.RunBaseServices: the local cache first, then the server connector, which starts connecting
        /// </summary>
        private Connector CreateConnector()
        {
            // The cache is initialised first because the connector's Init takes it.
            var localCache = Create<LocalCache.LocalCache>();
            localCache.Init(globalConfig);
            Connector connector = Create<Connector>();
            // UnityEngine.Random.Range with ints excludes the upper bound, so the first argument
            // is in [1, int.MaxValue).
            connector.Init(UnityEngine.Random.Range(1, int.MaxValue), globalConfig, clientConfig, localCache);
            return connector;
        }

        private T Create<T>() where T : Component
        {
            var gameObject = new GameObject(typeof(T).Name);
            objects.Add(gameObject);
            return gameObject.AddComponent<T>();
        }

        private void DestroyClient()
        {
            // One frame is run after Destroy so that the deferred destruction happens before a new
            // client is created or the server stops.
            objects.ForEach(UnityEngine.Object.Destroy);
            objects.Clear();
            PlayerLoop.RunFrame();
        }

        /// <summary>
        /// a config asset as the host reads it: the JSON under Resources/ over a new instance, where a reference to another
        /// asset is that asset's path under Resources/
        /// </summary>
        private static T LoadAsset<T>(string path) where T : ScriptableObject => (T)LoadAsset(typeof(T), path);

        private static ScriptableObject LoadAsset(Type type, string path)
        {
            // The JSON is read from Resources next to the test binaries, as "<path>.json".
            string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json"));
            ScriptableObject asset = ScriptableObject.CreateInstance(type);
            asset.name = Path.GetFileName(path);
            // FromJsonOverwrite fills the plain fields; asset references are written as path
            // strings in the JSON and are resolved by the loop below.
            JsonUtility.FromJsonOverwrite(json, asset);
            foreach (JProperty property in JObject.Parse(json).Properties())
            {
                FieldInfo field = type.GetField(property.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // Only fields of a ScriptableObject type whose JSON value is a string are loaded,
                // recursively, as assets at that path.
                if (field != null && typeof(ScriptableObject).IsAssignableFrom(field.FieldType) && property.Value.Type == JTokenType.String)
                {
                    field.SetValue(asset, LoadAsset(field.FieldType, (string)property.Value));
                }
            }
            return asset;
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free port; the listener is stopped at once so the port
            // is free again for the test to use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// an answer without error: INIT_2's carries the protocol version
        /// </summary>
        private static byte[] Answer(ClientOpCode opCode) =>
            (opCode == ClientOpCode.INIT_2 ? new Packet(opCode, 3).WriteByte(0).WriteUInt16(1326) : new Packet(opCode, 1).WriteByte(0)).GetRawContent();

        /// <summary>
        /// a server that answers each request of its one connection with what the script gives (nothing for null)
        /// </summary>
        private sealed class ScriptedServer : IDisposable
        {
            /// <summary>
            /// Port 0 gives an OS-chosen port, which Port reports after Start.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            public ScriptedServer(Func<Packet, byte[]> script)
            {
                listener.Start();
                // A background thread does not keep the process alive after the tests end.
                new Thread(() => Serve(script)) { IsBackground = true }.Start();
            }

            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            private void Serve(Func<Packet, byte[]> script)
            {
                try
                {
                    // Only one connection is accepted, which is the one the connector opens.
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        while (true)
                        {
                            // The header is read first; its content length sets the size of the
                            // rest, so a header with a content length of 5 grows the array by 5
                            // bytes, which the second read fills.
                            byte[] request = new byte[Packet.PacketHeaderSize];
                            stream.ReadExactly(request, 0, request.Length);
                            Array.Resize(ref request, request.Length + (int)Packet.GetContentLengthFromPacketHeader(request));
                            stream.ReadExactly(request, Packet.PacketHeaderSize, request.Length - Packet.PacketHeaderSize);
                            // The script gets the parsed request; a null answer sends nothing,
                            // which makes the server look silent.
                            byte[] answer = script(new Packet(request));
                            if (answer != null)
                            {
                                stream.Write(answer);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // the test is over
                }
            }

            /// <summary>
            /// Stopping the listener makes a pending AcceptTcpClient throw, which Serve swallows.
            /// </summary>
            public void Dispose() => listener.Stop();
        }

        #endregion

        #region Player loop

        private static void RunUntil(Func<bool> condition, double seconds = 10)
        {
            // The condition gets 10 s by default before the test fails.
            DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "what was awaited did not happen in time");
                PlayerLoop.RunFrame();
                // A 1 ms sleep between frames gives the socket threads time to run.
                Thread.Sleep(1);
            }
        }

        private static T Await<T>(IPromise<T> promise)
        {
            T result = default;
            Exception failure = null;
            bool settled = false;
            // Either callback marks the promise settled; a failure is kept for the assertion
            // below.
            promise.Done(value => { result = value; settled = true; }).Fail(ex => { failure = ex; settled = true; });
            RunUntil(() => settled);
            Assert.Null(failure);
            return result;
        }

        /// <summary>
        /// Fails the test if the promise settles with an exception.
        /// </summary>
        private static void Await(IPromise promise) => Assert.Null(Settle(promise));

        private static Exception AwaitFailure(IPromise promise)
        {
            Exception failure = Settle(promise);
            Assert.NotNull(failure);
            return failure;
        }

        /// <summary>
        /// Returns the exception the promise failed with, or null when it resolved.
        /// </summary>
        private static Exception Settle(IPromise promise)
        {
            Exception failure = null;
            bool settled = false;
            promise.Done(() => settled = true).Fail(ex => { failure = ex; settled = true; });
            RunUntil(() => settled);
            return failure;
        }

        #endregion
    }
}
