/*
 * Queues outgoing packets and, once Run has given it a socket, a coroutine writes them one at a
 * time, at most outgoingChunkSize bytes per frame. A packet leaves the queue, and OnPacketSent
 * fires with its byte length, only after all of its bytes are sent. If the socket is found
 * disconnected, OnException gets a DisconnectException and the coroutine ends with that packet
 * still queued. Stop ends the coroutine, drops the queued packets and clears the socket, so Run
 * can be called again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IxvoNo.API;
using IxvoNo.Common.LogHelper;
using IxvoNo.Configuration;
using IxvoNo.DTS.Exceptions;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    public class Writer : MonoBehaviour
    {
        public event Action<Packet, UInt32> OnPacketSent = (x, y) => { };
        public event Action<Exception> OnException = x => { };

        private readonly Queue<Packet> packets = new Queue<Packet>();
        private ServerConfig serverConfig;

        private SocketBase socket;
        private Coroutine coroutine;

        public void Run(SocketBase socket, ServerConfig serverConfig)
        {
            this.serverConfig = serverConfig;

            if (this.socket != null)
            {
                Collector.LogError(this, "SocketWriter.Run() executed second time");
                return;
            }

            this.socket = socket;

            coroutine = StartCoroutine(Write());
        }

        public void Stop()
        {
            if (socket == null)
            {
                Collector.LogError(this, "SocketWriter.Stop() executed second time");
                return;
            }

            StopCoroutine(coroutine);
            packets.Clear();

            socket = null;
            coroutine = null;
        }

        public void SendPacket(Packet packet)
        {
            packets.Enqueue(packet);
        }

        /// <summary>
        /// sends the packets in turn, one chunk a frame
        /// </summary>
        private IEnumerator Write()
        {
            while (true)
            {
                // Waiting a frame at the top of each loop means at most one packet starts per
                // frame.
                yield return null;

                if (packets.Count == 0)
                {
                    continue;
                }

                // Peek rather than Dequeue keeps the packet at the head of the queue while its
                // chunks go out over several frames.
                Packet packet = packets.Peek();
                byte[] packetBytes = packet.GetRawContent();
                int sentSize = 0;

                while (sentSize < packetBytes.Length)
                {
                    if (!socket.Connected)
                    {
                        OnException(new DisconnectException("socket writer detected connection lost"));
                        yield break;
                    }

                    // Example: a 10000-byte packet with outgoingChunkSize 4096 goes out as 4096,
                    // 4096 and 1808 bytes on successive frames. Whatever count Send returns is
                    // added to the offset, so each next call starts where the bytes actually
                    // written end.
                    sentSize += socket.Send(packetBytes, sentSize, Math.Min(serverConfig.outgoingChunkSize, packetBytes.Length - sentSize));

                    if (sentSize < packetBytes.Length)
                    {
                        yield return null;
                    }
                }

                packets.Dequeue();
                OnPacketSent(packet, (uint)packetBytes.Length);
            }
        }
    }
}
