/*
 * Drives the client's connection to the server and matches each request with its response. State
 * moves from Disconnected to Connecting when ConnectToServer runs, to SocketConnected when the
 * Relay opens a socket, and to Inited after the INIT_2 database selection; login and logout move
 * it between Inited and Connected. Connection errors go to Disconnect, which rejects pending
 * requests and schedules a retry that Update performs. Send decides whether a message is queued in
 * the DeferredSender, rejected, delayed or sent now, and SendNow puts a listener in a FIFO queue
 * that OnPacketReceived resolves in arrival order. Init creates the helpers and must run before
 * use.
 */
using System;
using System.Collections.Generic;
using IxvoNo.API;
using IxvoNo.API.Messages;
using IxvoNo.Common.Promises;
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Common.Timers;
using IxvoNo.Configuration;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    public class ServerConnector : MonoBehaviour, IServerConnector
    {
        public event Action<Exception> OnMessageException = ex => { };

        public IStatefulEvent<bool> NewMailAvailable
        {
            get { return newMailAvailable; }
        }
        private readonly StatefulEventInt<bool> newMailAvailable = StatefulEventInt.Create(false);

        public IStatefulEvent<ConnectionState> State
        {
            get { return state; }
        }
        private readonly StatefulEventInt<ConnectionState> state = StatefulEventInt.CreateEnum(ConnectionState.Disconnected);

        public IStatefulEvent<bool> HasDeferredData
        {
            get { return hasDeferredData; }
        }
        private readonly StatefulEventInt<bool> hasDeferredData = StatefulEventInt.Create(false);

        public IStatefulEvent<int> TransmitQueue
        {
            get { return transmitQueue; }
        }
        private StatefulEventInt<int> transmitQueue = StatefulEventInt.Create(0);

        public IServerAPI API
        {
            get { return apiWrapper; }
        }
        private APIWrapper apiWrapper;

        public IServerAPIMonitor APIMonitor
        {
            get { return apiMonitor; }
        }
        private APIMonitor apiMonitor;

        /// <summary>
        /// Listeners for requests in the order they were sent. The server is expected to answer in
        /// the same order, since each received packet resolves the oldest listener.
        /// </summary>
        private readonly Queue<Deferred<Packet>> listeners = new Queue<Deferred<Packet>>();
        private int sessionId;
        private GlobalConfig globalCfg;
        private ClientConfig clientCfg;
        private ServerConfig serverConfig;
        private TestTools testTools;
        private Relay relay;
        private DeferredSender deferredSender;
        /// <summary>
        /// Set by Disconnect; Update reconnects once UTC time passes it.
        /// </summary>
        private DateTime nextTryConnectTime;

        internal DateTime GetNextTryConnectTime()
        {
            return nextTryConnectTime;
        }

        public void Init(int sessionId, GlobalConfig globalCfg, ClientConfig clientCfg, ILocalCache localCache)
        {
            this.sessionId = sessionId;
            this.globalCfg = globalCfg;
            this.clientCfg = clientCfg;
            serverConfig = clientCfg.GetServerConfig();
            // Test options are loaded from the local cache when present; otherwise defaults are
            // used.
            if (!localCache.Typed.TryLoad(out testTools))
            {
                testTools = new TestTools();
            }

            relay = gameObject.AddComponent<Relay>();
            relay.OnPacketReceived += OnPacketReceived;
            relay.OnException += Disconnect;
            // The ping's result is only used to update NewMailAvailable.
            relay.OnTimeForPing += () => Ping();

            deferredSender = gameObject.AddComponent<DeferredSender>();
            deferredSender.Init(this, localCache);
            deferredSender.TransmitQueue.OnValueChanged += OnDeferredSenderQueueLengthChanged;
            // Called once by hand so HasDeferredData reflects a queue restored from the cache.
            OnDeferredSenderQueueLengthChanged(deferredSender.TransmitQueue.Value);

            apiMonitor = new APIMonitor(this, deferredSender);
            apiWrapper = new APIWrapper(this);

            // The first connection attempt starts immediately instead of waiting for Update.
            ConnectToServer();

            if (testTools.showNetworkStatisticOngui)
            {
                gameObject.AddComponent<ServerConnectorDebugger>();
            }
        }

        private void Update()
        {
            if (state.Value == ConnectionState.Disconnected)
            {
                // Example: if Disconnect chose a 5 second delay, reconnection starts on the first
                // frame more than 5 seconds later.
                if (DateTime.UtcNow > nextTryConnectTime)
                {
                    ConnectToServer();
                }
            }
        }

        public void TryConnect()
        {
            // Only acts while Disconnected, so it skips the scheduled delay but cannot start a
            // second concurrent attempt.
            if (state.Value == ConnectionState.Disconnected)
            {
                ConnectToServer();
            }
        }

        private void Ping()
        {
            PING message = new PING();
            SendNow(message);
            message.Promise.Done(result => newMailAvailable.Set(result.NewMailFlag));
        }

        private void OnDestroy()
        {
            Disconnect(new Exception("server connector destroyed..."));
        }

        private void ConnectToServer()
        {
            state.Set(ConnectionState.Connecting);
            Collector.LogInfo(this, "connecting to server...");

            // SocketConnected is set when the socket opens, then INIT_2 is sent. Its success moves
            // the state to Inited, and Disconnect is attached as the chain's failure handler.
            relay.Run(serverConfig, testTools).Done(socket =>
            {
                state.Set(ConnectionState.SocketConnected);
                Collector.LogInfo(this,
                    string.Format("connection to {0}:{1} successful", socket.ConnectedAddress.extName, socket.ConnectedAddress.extPort));
            })
                                .Then(() => SelectDatabase())
                                .Done(() => state.Set(ConnectionState.Inited))
                                .Fail(Disconnect);
        }

        private IPromise SelectDatabase()
        {
            Collector.LogInfo(this, "selecting database...");
            INIT_2 message = new INIT_2(new INIT_2.InitData
            {
                ClientProtocolVersion = Vars.clientProtocolVersion,
                DatabaseInstanceID = serverConfig.databaseInstanceId,
                ClientID = clientCfg.name + "_" + SystemInfo.deviceUniqueIdentifier + "_" + globalCfg.appVersion,
                SessionID = sessionId.ToString()
            });
            SendNow(message);
            message.Promise.Done(() => Collector.LogInfo(this, string.Format("database selected: {0}", serverConfig.databaseInstanceId)));
            message.Promise.Fail(ex => Collector.LogException(ex));
            return message.Promise;
        }

        public void Send(BaseMessage message)
        {
            // Deferred messages are stored for later, and their response is claimed at once with
            // no content, so the caller never waits for delivery.
            if (message.AllowDeferredSending)
            {
                deferredSender.Enqueue(message);
                message.ClaimResponse();
            }
            else if (state.Value == ConnectionState.Disconnected)
            {
                message.ClaimResponse(new DisconnectException());
            }
            else if (state.Value == ConnectionState.Connected && deferredSender.TransmitQueue.Value > 0)
            {
                // While Connected with stored data still queued, new messages wait until the queue
                // drains or the state changes, which keeps them behind the deferred ones. The
                // retry goes through Send again so every case is re-checked.
                Timers.WaitForTrue(() => state.Value != ConnectionState.Connected || deferredSender.TransmitQueue.Value == 0)
                    .Done(() =>
                    {
                        Send(message);
                    });
            }
            else if (IsConnecting(message))
            {
                // During the handshake, a message not allowed in the current state waits until the
                // state changes, and then Send is re-entered.
                Timers.WaitForTrue(() => !IsConnecting(message)).Done(() => Send(message));
            }
            else
            {
                SendNow(message);
            }
        }

        internal void SendNow(BaseMessage message)
        {
            message.OnException += ex => OnMessageException(ex);

            // StateChecker decides from the message type whether it may be sent in the current
            // state. A refused message is failed locally and nothing is sent.
            if (!StateChecker.IsAllowed(message.GetType(), state.Value))
            {
                Exception ex = new Exception(string.Format("can't send [{0}] packet to server: server status is [{1}]", message.Request.opCode, state.Value));
                Collector.LogException(ex);
                message.ClaimResponse(ex);
                return;
            }

            Deferred<Packet> result = Deferred<Packet>.GetFromPool();
            result.Done(response =>
            {
                // Because responses are matched by queue order, an opCode mismatch means the order
                // is lost, so the message is failed with an error that asks for a reconnect.
                if (message.Request.opCode == response.opCode)
                {
                    message.ClaimResponse(response);
                }
                else
                {
                    Exception ex = new Exception(string.Format("request {0} and response {1} doesn't match. can't continue, please reconnect.", message.Request.opCode, response.opCode));
                    Collector.LogException(ex);
                    message.ClaimResponse(ex);
                }
            });
            result.Fail(ex => message.ClaimResponse(ex));
            // The listener is queued in the same order as the packet is handed to the Relay, which
            // keeps the queue aligned with the server's replies.
            listeners.Enqueue(result);
            relay.Send(message.Request);

            // Here TransmitQueue counts requests awaiting a response, not deferred messages.
            transmitQueue.Set(listeners.Count);
        }

        public void HandleSuccessLogin()
        {
            // Login is accepted only from Inited and logout only from Connected; any other call is
            // logged and ignored.
            if (state.Value != ConnectionState.Inited)
            {
                Collector.LogError(this, string.Format("trying to login from state {0}", state.Value));
                return;
            }
            state.Set(ConnectionState.Connected);
        }

        public void HandleSuccessLogout()
        {
            if (state.Value != ConnectionState.Connected)
            {
                Collector.LogError(this, string.Format("trying to logout from state {0}", state.Value));
                return;
            }
            state.Set(ConnectionState.Inited);
        }

        private void OnPacketReceived(Packet packet)
        {
            listeners.Dequeue().Resolve(packet);
            transmitQueue.Set(listeners.Count);
        }

        private void Disconnect(Exception ex)
        {
            const bool needStop = true;
            // Stops the relay only if it is still connected. When Disconnect comes from the
            // relay's own OnException, the relay has already marked itself disconnected.
            if (relay.Connected.Value == needStop)
            {
                relay.Stop();
            }
            state.Set(ConnectionState.Disconnected);

            while (listeners.Count > 0)
            {
                // Pending requests are rejected with a DisconnectException; any other exception
                // has its message wrapped in a new one.
                listeners.Dequeue().Reject(ex as DisconnectException ?? new DisconnectException(ex.Message));
            }
            transmitQueue.Set(listeners.Count);

            // After the last server in the address list, the list-restart delay is used; otherwise
            // the delay before trying the next server applies.
            float nextAttemptTimeout = relay.IsLastServerInListReached()
                ? serverConfig.secondsBeforeStartServerListFromBeginning
                : serverConfig.secondsBeforeNextServerAttempt;

            Collector.LogInfo(this, string.Format("next connect attempt after {0} seconds", nextAttemptTimeout));
            nextTryConnectTime = DateTime.UtcNow.AddSeconds(nextAttemptTimeout);
        }

        private void OnDeferredSenderQueueLengthChanged(int queueLength)
        {
            hasDeferredData.Set(queueLength > 0);
        }

        internal string GetAllowedNetworkProtocols()
        {
            bool ipv4 = testTools.ipv4NetworkEnabled;
            bool ipv6 = testTools.ipv6NetworkEnabled;

            if (ipv4 && ipv6) return "IPv4 & IPv6";
            if (ipv4) return "IPv4";
            if (ipv6) return "IPv6";
            return "NONE";
        }

        private bool IsConnecting(BaseMessage message)
        {
            // True only in the handshake states (Connecting, SocketConnected, Inited), and only
            // for messages those states do not allow.
            if ((state.Value == ConnectionState.Connecting || state.Value == ConnectionState.SocketConnected || state.Value == ConnectionState.Inited) &&
                !StateChecker.IsAllowed(message.GetType(), state.Value))
            {
                return true;
            }
            return false;
        }

        internal string GetAPIMonitorInfo()
        {
            return apiMonitor.GetInfo();
        }
    }
}
