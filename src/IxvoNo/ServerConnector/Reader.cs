/*
 * Reads length-prefixed packets from a socket in a coroutine and raises OnPacketReceived for each
 * complete one. Run stores the socket and starts Read, and Stop halts it. Each loop waits one
 * frame, then polls until a full header is available and reads it. It takes the content length
 * from the header and keeps pulling bytes, never more than the packet still needs, until the whole
 * packet is in the buffer. A lost connection or a packet larger than maxPacketSize raises
 * OnException and ends the coroutine.
 */
using System;
using System.Collections;
using IxvoNo.API;
using IxvoNo.Common.LogHelper;
using IxvoNo.Configuration;
using IxvoNo.DTS.Exceptions;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    public class Reader : MonoBehaviour
    {
        /// <summary>
        /// Both events start with an empty handler so they can be raised without a null check.
        /// </summary>
        public event Action<Packet, UInt32> OnPacketReceived = (x, y) => { };
        public event Action<Exception> OnException = x => { };

        private ServerConfig serverConfig;

        private SocketBase socket;
        private Coroutine coroutine;

        public void Run(SocketBase socket, ServerConfig serverConfig)
        {
            this.serverConfig = serverConfig;

            // A non-null socket marks an active run, so a second Run logs an error and leaves the
            // first reader running.
            if (this.socket != null)
            {
                Collector.LogError(this, "SocketReader.Run() executed second time");
                return;
            }

            this.socket = socket;

            coroutine = StartCoroutine(Read());
        }

        public void Stop()
        {
            if (socket == null)
            {
                Collector.LogError(this, "SocketReader.Stop() executed second time");
                return;
            }

            // Stop nulls socket and coroutine so Run can be called again afterward.
            StopCoroutine(coroutine);

            socket = null;
            coroutine = null;
        }

        private IEnumerator Read()
        {
            while (true)
            {
                yield return null;

                while (socket.AvailableBytes < Packet.PacketHeaderSize)
                {
                    if (!socket.Connected)
                    {
                        OnException(new DisconnectException("socket reader detected connection lost"));
                        yield break;
                    }

                    yield return null;
                }

                // The buffer first holds only the header, so the content length can be read before
                // the full size is known.
                byte[] packetBytes = new byte[Packet.PacketHeaderSize];
                socket.Receive(packetBytes, 0, Packet.PacketHeaderSize);

                yield return null;

                int receivedSize = Packet.PacketHeaderSize;
                // Total size is the header plus the content length stated in the header.
                int fullSize = Packet.PacketHeaderSize + (int)Packet.GetContentLengthFromPacketHeader(packetBytes);

                // Checked before resizing so an oversized length never allocates. Exceeding the
                // limit ends the reader and reports a disconnect.
                if (fullSize > serverConfig.maxPacketSize)
                {
                    string exceptionMessage = string.Format("received packet too large. packet bytes: {0}, packet size: {1}", BitConverter.ToString(packetBytes), fullSize);
                    OnException(new DisconnectException(exceptionMessage));
                    yield break;
                }

                // Array.Resize keeps the header bytes already read at the start of the enlarged
                // buffer.
                Array.Resize(ref packetBytes, fullSize);

                while (receivedSize < fullSize)
                {
                    if (!socket.Connected)
                    {
                        OnException(new DisconnectException("socket reader detected connection lost"));
                        yield break;
                    }

                    int availableBytes = socket.AvailableBytes;
                    // Clamps the read to what the packet still needs. For example, with fullSize
                    // 50, receivedSize 10 and 60 bytes available, only 40 are read and the rest
                    // stays for the next packet.
                    if (availableBytes + receivedSize > fullSize)
                    {
                        availableBytes = fullSize - receivedSize;
                    }

                    if (availableBytes > 0)
                    {
                        socket.Receive(packetBytes, receivedSize, availableBytes);
                        receivedSize += availableBytes;
                    }

                    yield return null;
                }

                // The second argument is the total byte count, header included, which the listener
                // uses for traffic accounting.
                OnPacketReceived(new Packet(packetBytes), (uint)fullSize);
            }
        }
    }
}
