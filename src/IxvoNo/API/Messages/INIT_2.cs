/*
 * Performs the protocol handshake before any login. It sends the client protocol version, the
 * database instance byte, the client id and the session id, and reads back the server's protocol
 * version. When the server answers ERROR_BAD_DATA it still sends its version, which is logged
 * alongside the client's before the response is cleared.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common.LogHelper;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.noConnection)]
    public class INIT_2 : BaseMessage<INIT_2.RX>
    {
        public INIT_2(InitData initData) =>
            request = new Packet(ClientOpCode.INIT_2, 50)
            .WriteUInt16(initData.ClientProtocolVersion)
            .WriteByte(initData.DatabaseInstanceID)
            .WriteText(initData.ClientID)
            .WriteText(initData.SessionID);

        protected override void PacketToRX(Packet packet, out RX response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                response.ServerProtocolVersion = packet.ReadUInt16();
            }
            else if (error == ServerError.ERROR_BAD_DATA)
            {
                // The version must be read here even though the response is reset afterwards,
                // because the logged exception needs it.
                response.ServerProtocolVersion = packet.ReadUInt16();

                // The message pairs the constant Vars.clientProtocolVersion, not the value
                // actually sent in initData, with the server's number.
                Collector.LogException(new System.NotSupportedException(
                    string.Format("cient API version: {0}, server API version: {1}",
                    Vars.clientProtocolVersion, response.ServerProtocolVersion)));

                // Callers therefore receive a ServerProtocolVersion of zero in this case and must
                // rely on the error value.
                response = default(RX);
            }
            else
            {
                response = default(RX);
            }
        }

        public struct InitData
        {
            /// <summary>
            /// Client protocol version.
            /// </summary>
            public UInt16 ClientProtocolVersion;

            /// <summary>
            /// Database instance ID.
            /// </summary>
            public byte DatabaseInstanceID;

            /// <summary>
            /// Client ID.
            /// </summary>
            public string ClientID;

            /// <summary>
            /// Session ID.
            /// </summary>
            public string SessionID;
        }
        public struct RX
        {
            /// <summary>
            /// Server protocol version.
            /// </summary>
            public UInt16 ServerProtocolVersion;
        }
    }
}
