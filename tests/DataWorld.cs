using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces.Legacy;
using IxvoNo.Server;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using RootOf = IxvoNo.Root.Root;

namespace IxvoNo.Tests
{
    /// <summary>
    /// a client as the Unity scene holds it (Root with Factory and its prefab slots, configs) against the server stand-in in-process,
    /// both keeping their files in one folder; promises are settled by running the player loop
    /// </summary>
    internal sealed class DataWorld : IDisposable
    {
        /// <summary>
        /// LoginAsAdmin logs in with these two
        /// </summary>
        public const string AdminEMail = "admin@ixvono.local";
        public const string AdminPassword = "admin";
        public static readonly Guid AdminId = new Guid("128a2a15-bad9-4119-a059-bddcb247eace");
        public static readonly Guid AdminTeamId = new Guid("acbd5d0c-aeed-47e3-b3e1-1bc502afa80f");

        public readonly string Folder;
        public readonly ProductsInCache Products = new ProductsInCache();
        public ServerHost Server { get; private set; }
        public int Port { get; private set; }

        private readonly bool ownsFolder;
        private GameObject rootObject;
        private GameObject prefabs;

        /// <param name="folder">an earlier world's folder: the same server data and client cache</param>
        /// <param name="startServer">false: the client starts with no server to reach</param>
        public DataWorld(string folder = null, bool startServer = true, int port = 0)
        {
            // with no folder given, each world gets a fresh folder under the temp path; "N" is the
            // Guid's 32 hex digits without dashes
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "ixvono-tests", Guid.NewGuid().ToString("N"));
            // only a folder this world created is deleted on Dispose; an earlier world's folder is
            // left for the next one
            ownsFolder = !Directory.Exists(Folder);
            Directory.CreateDirectory(Folder);
            // set before BuildScene starts the client's services, so the client cache lands in
            // this world's folder
            Application.persistentDataPath = Path.Combine(Folder, "client");
            // the port is fixed for the world's life: BuildScene writes it into the client's
            // server list, and StartServer after StopServer binds the same one
            Port = port == 0 ? FreePort() : port;
            if (startServer)
                StartServer();
            // the scene is built after the server is started, so the client's first attempt can
            // reach it
            BuildScene();
        }

        public void StartServer()
        {
            // the server's data file sits under the same folder, so a world made on this folder
            // sees the same documents
            Server = ServerHost.Start(Port, Path.Combine(Folder, "server", "data.json"));
        }

        public void StopServer()
        {
            // the null check lets Dispose run after an explicit StopServer
            Server?.Stop();
            Server = null;
        }

        /// <summary>
        /// runs frames until the promise settles; its value, or its exception rethrown
        /// </summary>
        public T Wait<T>(IPromise<T> promise, double seconds = 15)
        {
            T value = default;
            // subscribed before any frame runs; on a rejection the next line throws, so the
            // default value is never returned
            promise.Done(v => value = v);
            // the cast picks the non-generic overload; without it this method would call itself
            Wait((IPromise)promise, seconds);
            return value;
        }

        public void Wait(IPromise promise, double seconds = 15)
        {
            Exception failure = WaitSettled(promise, seconds);
            // the original exception stays as the inner one, and its type name is in the message
            if (failure != null)
                throw new PromiseRejectedException(failure);
        }

        /// <summary>
        /// runs frames until the promise settles; the exception it was rejected with (fails when it was resolved)
        /// </summary>
        public Exception WaitFail(IPromise promise, double seconds = 15)
        {
            Exception failure = WaitSettled(promise, seconds);
            Assert.True(failure != null, "the promise was resolved");
            return failure;
        }

        public void RunUntil(Func<bool> condition, double seconds = 15)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // a condition already true returns without running a frame; the timeout fails the
                // test through the assertion
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting");
                PlayerLoop.RunFrame();
                // the short sleep lets the server's threads run between frames
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// the client logged in as the seed's administrator
        /// </summary>
        public void LoginAsAdmin()
        {
            Root.Root.Profile.Authentication.SetLoginLock(false);
            Wait(Root.Root.Profile.Authentication.Login(AdminEMail, AdminPassword, false));
        }

        /// <summary>
        /// the client leaves (as the program quits); the folder stays for a next world
        /// </summary>
        public void CloseClient()
        {
            if (rootObject != null)
            {
                // the server stand-in's connection thread must have started before it is closed (it fails on a connection
                // closed before its thread runs): leave once the handshake has settled
                RunUntil(() => RootOf.ServerConnector.State.Value != ConnectionState.Connecting
                        && RootOf.ServerConnector.State.Value != ConnectionState.SocketConnected);
                // Destroy takes effect at the end of a frame, hence the frame run after it
                UnityEngine.Object.Destroy(rootObject);
                UnityEngine.Object.Destroy(prefabs);
                PlayerLoop.RunFrame();
                // cleared so that Dispose after CloseClient does nothing more
                rootObject = null;
            }
        }

        public void Dispose()
        {
            // the client is closed first, so its wait for the handshake runs while the server
            // still answers
            CloseClient();
            StopServer();
            if (ownsFolder)
            {
                try
                {
                    // recursive: the server data and the client cache go together
                    Directory.Delete(Folder, true);
                }
                catch (IOException)
                {
                    // a file still in use: the temporary folder is left behind
                }
            }
        }

        private Exception WaitSettled(IPromise promise, double seconds)
        {
            bool settled = false;
            Exception failure = null;
            // a resolution and a rejection both end the wait; only a rejection leaves an exception
            promise.Done(() => settled = true).Fail(ex => { failure = ex; settled = true; });
            RunUntil(() => settled, seconds);
            return failure;
        }

        private void BuildScene()
        {
            var serverConfig = ScriptableObject.CreateInstance<ServerConfig>();
            // the client reaches only this world's server on loopback; no web socket servers
            serverConfig.socketServers = new[] { new ServerConfig.Address { extName = "127.0.0.1", extPort = (ushort)Port } };
            serverConfig.webSocketServers = new ServerConfig.Address[0];
            // short retry delays let the client reconnect after StartServer well within the
            // 15-second waits
            serverConfig.secondsBeforeNextServerAttempt = 0.2f;
            serverConfig.secondsBeforeStartServerListFromBeginning = 0.2f;
            var clientConfig = ScriptableObject.CreateInstance<ClientConfig>();
            clientConfig.name = "Tests";
            clientConfig.brandLogoTexture = new Texture2D(4, 4) { name = "brand logo" };
            // private serialized fields are set by name, as the inspector would set them
            SetField(clientConfig, "serverInfo", serverConfig);
            var globalConfig = ScriptableObject.CreateInstance<GlobalConfig>();
            globalConfig.appVersion = "tests";

            // prefabs live under an inactive object, as assets do outside the scene
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            rootObject = new GameObject("Root");
            var factory = rootObject.AddComponent<Root.Factory.Factory>();
            SetField(factory, "clipboard", Prefab<Clipboard.Clipboard>());
            SetField(factory, "data", Prefab<Data.Data>());
            SetField(factory, "eventSystem", Prefab<EventSystem>());
            SetField(factory, "fileSystemIO", Prefab<FileSystemIO.StandaloneIO.FileSystemIOStandalone>());
            SetField(factory, "inputManager", Prefab<InputManager.InputManager>());
            SetField(factory, "localCache", Prefab<LocalCache.LocalCache>());
            SetField(factory, "profile", Prefab<Profile.Profile>());
            SetField(factory, "serverConnector", Prefab<ServerConnector.ServerConnector>());
            var root = rootObject.AddComponent<Root.Root>();
            SetField(root, "globalConfig", globalConfig);
            SetField(root, "clientConfig", clientConfig);

            // base services first, then data services with this world's products bank and
            // localizer
            Root.Root.RunBaseServices();
            Root.Root.RunDataServices(Products, new KeyNames());
        }

        private GameObject Prefab<T>() where T : Component
        {
            var prefab = new GameObject(typeof(T).Name);
            // under the inactive parent the template's Awake does not run; only the factory's
            // copies come alive
            prefab.transform.SetParent(prefabs.transform);
            prefab.AddComponent<T>();
            return prefab;
        }

        private static void SetField(object target, string name, object value)
        {
            // GetField does not find private fields declared in a base class; the assertion makes
            // a renamed field fail here rather than leave a slot empty
            FieldInfo field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            Assert.NotNull(field);
            field.SetValue(target, value);
        }

        private static int FreePort()
        {
            // port 0 lets the system choose a free port; the listener is stopped so the server can
            // bind it
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// the products bank's part: which products are on disk
        /// </summary>
        internal sealed class ProductsInCache : IProductsProvider
        {
            public readonly HashSet<Guid> Cached = new HashSet<Guid>();

            /// <summary>
            /// an empty request is always available; with Cached {a, b}, {a} is available and {a,
            /// c} is not
            /// </summary>
            public bool AvailableInCache(HashSet<Guid> productIds) => Cached.IsSupersetOf(productIds);
        }

        internal sealed class PromiseRejectedException : Exception
        {
            public PromiseRejectedException(Exception inner) : base("promise rejected: " + inner.GetType().Name + ": " + inner.Message, inner) { }
        }

        /// <summary>
        /// the UI localizer's part: a key's text is its name
        /// </summary>
        private sealed class KeyNames : ILocalization
        {
            /// <summary>
            /// screen texts are the keys' ToString values, so tests can match them
            /// </summary>
            public string Localize(LocalizationKey key) => key.ToString();
        }
    }
}
