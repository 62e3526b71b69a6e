/*
 * Builds a connected socket component for one connection attempt and races it against a timeout.
 * CreateOne starts a timer for the configured maximum wait and, at the same time, calls
 * CreateConnectedSocket. That method asks TryCreateSocket to add a socket component to this
 * GameObject and run it, then accepts the socket only if it reports Connected. A shared completed
 * flag lets whichever of the timer or the socket finishes first settle the returned promise, and a
 * socket that arrives after the timeout is destroyed. The lastServerInAddressesListReached flag is
 * copied from each created socket.
 */
using System;
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.Promises;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Common.Timers;
using IxvoNo.Configuration;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    public class Creator : MonoBehaviour
    {
        public IStatefulEvent<bool> LastServerInAddressesListReached
        {
            get { return lastServerInAddressesListReached; }
        }

        /// <summary>
        /// Starts false. It is updated right after each socket's Run is started, so it reflects the
        /// most recently created socket, not necessarily one that connected.
        /// </summary>
        private readonly StatefulEventInt<bool> lastServerInAddressesListReached = StatefulEventInt.Create(false);

        public IPromise<SocketBase> CreateOne(ServerConfig serverConfig, int attemptNumber, TestTools testTools)
        {
            Deferred<SocketBase> originalPromise = Deferred<SocketBase>.GetFromPool();
            // Captured by both callbacks below. The first callback to see it false sets it and
            // settles the promise, so the promise is settled once even if the timer and the socket
            // both finish.
            bool completed = false;

            Timers.Wait(serverConfig.waitForConnectionMaxTime)
                .Done(() =>
                {
                    if (!completed)
                    {
                        completed = true;
                        originalPromise.Reject(
                            new TimeoutException(string.Format("connection timeout (attempt number:{0})", attemptNumber)));
                    }
                });

            CreateConnectedSocket(serverConfig, attemptNumber, testTools)
                .Done(socket =>
                {
                    if (!completed)
                    {
                        completed = true;
                        originalPromise.Resolve(socket);
                    }
                    else
                    {
                        // The timeout already rejected the caller, so nothing owns this socket;
                        // destroying it keeps a stray component from staying on the GameObject.
                        socket.Destroy();
                    }
                })
                .Fail(ex =>
                {
                    if (!completed)
                    {
                        completed = true;
                        originalPromise.Reject(ex);
                    }
                });

            return originalPromise;
        }

        private IPromise<SocketBase> CreateConnectedSocket(ServerConfig serverConfig, int attemptNumber, TestTools testTools)
        {
            Deferred<SocketBase> result = Deferred<SocketBase>.GetFromPool();

            TryCreateSocket(attemptNumber, serverConfig, testTools)
                .Done(socket =>
                {
                    // Run can succeed without the socket being connected. That case is turned into
                    // a rejection, so callers of CreateConnectedSocket only receive connected
                    // sockets.
                    if (socket.Connected)
                    {
                        result.Resolve(socket);
                    }
                    else
                    {
                        result.Reject(new Exception("can't connect to server for some reason"));
                    }
                })
                .Fail(ex => result.Reject(ex));

            return result;
        }

        private IPromise<SocketBase> TryCreateSocket(int attemptNumber, ServerConfig serverConfig, TestTools testTools)
        {
            SocketBase socket = null;
            Deferred<SocketBase> result = Deferred<SocketBase>.GetFromPool();

            try
            {
                // WebGL players get SocketWeb. In the editor the testTools flag can also choose
                // it, and on macOS players the server config flag can; every other case uses
                // SocketNet.
                if (Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    socket = gameObject.AddComponent<SocketWeb>();
                }
                else if (Application.isEditor && testTools.forceUseWebSocketInEditor)
                {
                    socket = gameObject.AddComponent<SocketWeb>();
                }
                else if (Application.platform == RuntimePlatform.OSXPlayer && serverConfig.useWebSocketInMacBuild)
                {
                    socket = gameObject.AddComponent<SocketWeb>();
                }
                else
                {
                    socket = gameObject.AddComponent<SocketNet>();
                }

                socket.Run(serverConfig, attemptNumber, testTools).Done(() => result.Resolve(socket)).Fail(ex => result.Reject(ex));

                // Read immediately after Run is started, before its promise settles.
                lastServerInAddressesListReached.Set(socket.LastServerInAddressesListReached);
            }
            catch (Exception ex)
            {
                // If AddComponent or Run throws synchronously, the exception is reported through
                // the promise instead of propagating to the caller.
                result.Reject(ex);
            }

            // On rejection the socket component, if one was added, is destroyed so a failed
            // attempt leaves nothing behind on the GameObject.
            result.Fail(ex =>
            {
                if (socket != null)
                {
                    socket.Destroy();
                }
            });

            return result;
        }
    }
}
