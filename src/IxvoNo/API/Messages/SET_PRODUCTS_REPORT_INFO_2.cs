/*
 * Uploads the full product list of the report configuration by converting each product into a
 * SummaryReportProductConfig array, which GET_PRODUCTS_REPORT_INFO_2 reads back from wire form.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class SET_PRODUCTS_REPORT_INFO_2 : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // config: The product list that should be updated (every product).

        public SET_PRODUCTS_REPORT_INFO_2(SummaryReportConfig config)
        {
            // The array length equals products.Count, so an empty list sends a zero-length array.
            var typedConfig = new SummaryReportProductConfig[config.products.Count];
            for (int i = 0; i < config.products.Count; ++i)
            {
                typedConfig[i] = new SummaryReportProductConfig(config.products[i]);
            }

            // 16 * 1024 is 16,384.
            request = new Packet(ClientOpCode.SET_PRODUCTS_REPORT_INFO_2, 16 * 1024)
                      .WriteArray(typedConfig);
        }

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
