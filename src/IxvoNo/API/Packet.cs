using System;
using IxvoNo.Common;
using IxvoNo.Common.Stream;
using IxvoNo.API.Enums;

namespace IxvoNo.API
{
    public class Packet : RawStream
    {
        /// <summary>
        /// The header is a 2-byte opcode followed by a 4-byte content size.
        /// </summary>
        public const byte PacketHeaderSize = 6;

        /// <summary>
        /// One shared stream is reused by every GetContentLengthFromPacketHeader call, so no stream
        /// is allocated per header.
        /// </summary>
        private static readonly RawStream packetHeaderAnalyzerInstance = new RawStream(PacketHeaderSize + 10);

        /// <summary>
        /// packet opcode
        /// </summary>
        public readonly ClientOpCode opCode;

        /// <summary>
        /// creates a packet with known opcode and content length to write its content to the stream. Content length shall be
        /// provided to ensure that the stream won't need re-alloc the array during writing to it.
        /// </summary>
        public Packet(ClientOpCode opCode, int contentLength) : base(contentLength)
        {
            this.opCode = opCode;
        }

        /// <summary>
        /// creates a packet from received raw bytes. Raw data shall contain its content. Packets without content
        /// still are considered as packets that contain empty array (not null) with size equal to zero
        /// </summary>
        public Packet(byte[] data) : base(data.Length, data)
        {
            // Header fields are read in wire order, opcode then size. This must match what
            // GetContentLengthFromPacketHeader skips and reads.
            opCode = (ClientOpCode) ReadUInt16();
            uint sizeHeader = ReadUInt32();
            // The size excludes the header, e.g. 10 content bytes arrive as a 16-byte array. A
            // mismatch is only logged, and the packet is still built.
            if (sizeHeader + PacketHeaderSize != data.Length)
            {
                LogHelper.Collector.LogError(this, $"mismatch packet size in header ({sizeHeader}) and data array ({data.Length - PacketHeaderSize})!");
            }
        }


        /// <summary>
        /// get the whole packet as raw array of bytes, including packet header
        /// </summary>
        public override byte[] GetRawContent()
        {
            RawStreamModes mode = GetMode();
            if (mode == RawStreamModes.OUTBOUND)
            {
                // data from packet is outbound when packet sent from client to server. 
                // so received packet shall contain its own header with opcode AND content length
                byte[] content = base.GetRawContent();
                // Sized for header plus content, e.g. 10 content bytes give a 16-byte buffer.
                RawStream header = new RawStream(content.Length + PacketHeaderSize);
                return header.WriteUInt16((ushort)opCode).WriteBytes(content).GetRawContent();
            }
            else
            {
                // data from packet is inbound when packet received, thus packet has been already compiled and includes everything it shall
                return base.GetRawContent();
            }
        }

        public override string ToString()
        {
            byte[] rawData = GetRawContent();
            string rawString;
            // Caps the hex dump at 512 bytes so huge packets don't flood the log.
            if (rawData.Length > 512)
            {
                rawString = $"[{BitConverter.ToString(rawData, 0, 512)}...] (only 512 first bytes are shown)";
            }
            else
            {
                rawString = $"[{BitConverter.ToString(rawData, 0, rawData.Length)}]";
            }
            // Both modes return raw data that includes the header, so subtracting PacketHeaderSize
            // gives the content size.
            return $"Opcode [{opCode}] (size:{rawData.Length - PacketHeaderSize}), data {rawString}";
        }

        /// <summary>
        /// get content length from raw array of bytes containing full packet. way to get content length without fully constructing
        /// the packet. It's helpful for async streaming the packets: reader waits for packet header, gets content size from it
        /// and then waits for the packet content. Content with stated size could be passed to packet constructor to get 
        /// fine-structured data.
        /// </summary>
        /// <returns>
        /// actual content size of packet, excluding header
        /// </returns>
        public static uint GetContentLengthFromPacketHeader(byte[] packet)
        {
            // Null or short input returns 0, which callers cannot tell apart from a packet with
            // empty content.
            if (packet == null || packet.Length < PacketHeaderSize)
            {
                LogHelper.Collector.LogError(null, $"can't get packet size from {(packet == null ? "NULL packet" : $"{packet.Length} first bytes")}");
                return 0;
            }
            // Only the first PacketHeaderSize bytes are examined, so the rest of the array may
            // still be arriving.
            packetHeaderAnalyzerInstance.Reset(PacketHeaderSize,packet);
            //opcode
            packetHeaderAnalyzerInstance.ReadUInt16();
            //size
            return packetHeaderAnalyzerInstance.ReadUInt32();
        }
    }
}
