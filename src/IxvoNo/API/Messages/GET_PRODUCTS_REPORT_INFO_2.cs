/*
 * Fetches the products report configuration from the server while logged in. The request carries
 * only the opcode. A successful reply is an error byte followed by an array of wire product
 * entries, and each entry is converted into a product config.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System.Collections.Generic;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_PRODUCTS_REPORT_INFO_2 : BaseMessage<SummaryReportConfig>
    {
        //  Parameters
        //
        // This command has no parameters.

        public GET_PRODUCTS_REPORT_INFO_2() => request = new Packet(ClientOpCode.GET_PRODUCTS_REPORT_INFO_2, 0);

        protected override void PacketToRX(Packet packet, out SummaryReportConfig response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                // Each element arrives in wire form, and GetAsProductConfig reverses the wrapping
                // that SET_PRODUCTS_REPORT_INFO_2 applies before sending.
                var typedProducts = packet.ReadArray<SummaryReportProductConfig>();

                response = new SummaryReportConfig
                {
                    products = new List<SummaryReportProductConfig>(typedProducts).ConvertAll(x => x.GetAsProductConfig()),
                };
            }
            else
            {
                response = default(SummaryReportConfig);
            }
        }
    }
}
