/*
 * Owns one server connection at a time and the components that work on it: a Creator to open
 * sockets, a Reader and Writer to move packets, and a TrafficMonitor to detect timeouts and
 * schedule pings. Run asks the Creator for a socket and, on success, stores it and sets connected
 * to true. The connected handler then starts the monitor, reader and writer on that socket, and
 * setting connected to false stops them and destroys the socket. Reader, writer, timeout and
 * lost-socket errors go through OnTrafficException, which disconnects once and raises OnException.
 */
using System;
using IxvoNo.API;
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.Promises;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using IxvoNo.DTS.Exceptions;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    public class Relay : MonoBehaviour
    {
        public event Action<Packet> OnPacketReceived = x => { };
        public event Action<Packet> OnPacketSent = x => { };
        public event Action<Exception> OnException = x => { };
        public event Action OnTimeForPing = () => { };

        public IStatefulEvent<bool> Connected
        {
            get { return connected; }
        }

        public string TrafficMonitorInfo
        {
            get
            {
                return trafficMonitor.GetStatisticInfo();
            }
        }

        private readonly StatefulEventInt<bool> connected = StatefulEventInt.Create(false);
        private ServerConfig serverConfig;
        private TestTools testTools;
        private SocketBase socket;
        private TrafficMonitor trafficMonitor;
        private Creator creator;
        private Reader reader;
        private Writer writer;
        /// <summary>
        /// Incremented before each Run, so the first attempt is numbered 0.
        /// </summary>
        private int attemptNumber = -1;

        private void Awake()
        {
            // Set before the handler below is attached, so no teardown runs on start.
            connected.Set(false);

            creator = gameObject.AddComponent<Creator>();

            InitTrafficMonitor();
            InitReader();
            InitWriter();

            connected.OnValueChanged += state =>
            {
                // state == !needRun is the false branch, which stops everything and destroys the
                // socket. state == needRun is the true branch, which starts all three on the
                // current socket.
                const bool needRun = true;

                if (state == !needRun)
                {
                    trafficMonitor.Stop();
                    reader.Stop();
                    writer.Stop();
                    if (socket != null)
                    {
                        socket.Destroy();
                    }
                    socket = null;
                }
                else if (state == needRun)
                {
                    trafficMonitor.Run(serverConfig);
                    reader.Run(socket, serverConfig);
                    writer.Run(socket, serverConfig);
                }
            };
        }

        private void InitTrafficMonitor()
        {
            trafficMonitor = gameObject.AddComponent<TrafficMonitor>();
            trafficMonitor.TimeoutSymptom.OnValueChanged += timeout =>
            {
                if (timeout)
                {
                    // A timeout symptom is handled like a transport error and drops the
                    // connection.
                    OnTrafficException(new TimeoutException());
                }
            };
            trafficMonitor.TimeForPing.OnValueChanged += timeForPing =>
            {
                if (timeForPing)
                {
                    // The monitor is told a ping went out before OnTimeForPing asks the owner to
                    // send one.
                    trafficMonitor.NotifyAboutPingPacketSent();
                    OnTimeForPing();
                }
            };
        }

        private void InitWriter()
        {
            writer = gameObject.AddComponent<Writer>();
            writer.OnPacketSent += (packet, bytes) =>
            {
                trafficMonitor.NotifyAboutPacketSent(bytes);
                Collector.LogInfo(this, string.Format("TX-{0}: {1}", trafficMonitor.PacketsSent.Value, packet));
                OnPacketSent(packet);
            };
            writer.OnException += exception => OnTrafficException(exception);
        }

        private void InitReader()
        {
            reader = gameObject.AddComponent<Reader>();
            reader.OnPacketReceived += (packet, bytes) =>
            {
                trafficMonitor.NotifyAboutPacketReceived(bytes);
                Collector.LogInfo(this, string.Format("RX-{0}: {1}", trafficMonitor.PacketsReceived.Value, packet));
                OnPacketReceived(packet);
            };
            reader.OnException += exception => OnTrafficException(exception);
        }

        private void OnTrafficException(Exception exception)
        {
            // Only the first error after connecting acts. It sets connected to false, which stops
            // everything, and later errors find connected already false and are ignored.
            if (connected.Value)
            {
                connected.Set(false);
                OnException(exception);
                Collector.LogException(exception);
            }
        }

        private void Update()
        {
            // Polls each frame so a socket that drops without the reader or writer noticing still
            // ends the connection.
            if (connected.Value && !socket.Connected)
            {
                OnTrafficException(new DisconnectException("relay detected connection lost"));
            }
        }

        public IPromise<SocketBase> Run(ServerConfig serverConfig, TestTools testTools)
        {
            this.serverConfig = serverConfig;
            this.testTools = testTools;

            attemptNumber++;

            IPromise<SocketBase> result = creator.CreateOne(serverConfig, attemptNumber, testTools);
            result.Done(socket =>
            {
                // The socket must be stored before connected becomes true, because that change
                // starts the reader and writer with this.socket.
                this.socket = socket;
                connected.Set(true);
            });
            result.Fail(ex =>
            {
                // The error is logged here and also reaches the caller through the returned
                // promise.
                connected.Set(false);
                Collector.LogException(ex);
            });

            return result;
        }

        public bool IsLastServerInListReached()
        {
            // Reports the flag from the most recent socket creation, which ServerConnector uses to
            // pick its retry delay.
            return creator.LastServerInAddressesListReached.Value;
        }

        public void Send(Packet packet)
        {
            if (connected.Value)
            {
                writer.SendPacket(packet);
            }
            else
            {
                Collector.LogError(this, "can't send packet - relay is not connected");
            }
        }

        public void Stop()
        {
            // The actual teardown is done by the connected change handler set up in Awake.
            connected.Set(false);
        }
    }
}
