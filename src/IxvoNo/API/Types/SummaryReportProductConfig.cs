/*
 * Streamable wrapper around a summary report ProductConfig: the constructor stores the config,
 * GetAsProductConfig hands it back, and the two stream methods move its nine fields in one fixed
 * order.
 */
using IxvoNo.Common.Serialization;
using IxvoNo.Common.Stream;
using static IxvoNo.DTS.SummaryReportConfig;

namespace IxvoNo.API.Types
{
    public struct SummaryReportProductConfig : IStreamable
    {
        private ProductConfig productConfig;

        public SummaryReportProductConfig(ProductConfig productConfig)
        {
            this.productConfig = productConfig;
        }

        /// <summary>
        /// Returns the wrapped config as stored, including any fields filled in by ReadFromStream.
        /// </summary>
        public ProductConfig GetAsProductConfig()
        {
            return this.productConfig;
        }

        public void ReadFromStream(RawStream stream)
        {
            // The order is product id, category name, name, metric size, imperial size, report
            // flag, price, weight, notes; WriteToStream uses the same sequence.
            this.productConfig.productId = stream.ReadGuid();
            this.productConfig.categoryName = stream.ReadText();
            this.productConfig.name = stream.ReadText();
            this.productConfig.sizeMetric = stream.ReadText();
            this.productConfig.sizeImperial = stream.ReadText();
            this.productConfig.showInReport = stream.ReadBoolean();
            // Price and weight use the nullable single encoding, so a missing value comes through
            // the round trip as null.
            this.productConfig.price = stream.ReadSingleNullable();
            this.productConfig.weight = stream.ReadSingleNullable();
            this.productConfig.additionalNotes = stream.ReadText();
        }

        public void WriteToStream(RawStream stream)
        {
            stream.WriteGuid(this.productConfig.productId);
            stream.WriteText(this.productConfig.categoryName);
            stream.WriteText(this.productConfig.name);
            stream.WriteText(this.productConfig.sizeMetric);
            stream.WriteText(this.productConfig.sizeImperial);
            stream.WriteBoolean(this.productConfig.showInReport);
            stream.WriteSingleNullable(this.productConfig.price);
            stream.WriteSingleNullable(this.productConfig.weight);
            stream.WriteText(this.productConfig.additionalNotes);
        }
    }
}
