/*
 * Wire form of one product line in a summary report: the product GUID, a quantity and the product
 * icon as image bytes, built from the mail-side ProductInfo.
 */
using System;
using IxvoNo.Common.Extensions;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.Stream;
using UnityEngine;

namespace IxvoNo.API.Types
{
    public struct SummaryReportProductInfo : IStreamable
    {
        public Guid productId;
        /// <summary>
        /// The quantity is a ushort and travels as 16 bits, so it ranges from 0 to 65535.
        /// </summary>
        public ushort quantity;
        public byte[] iconImageBody;

        public SummaryReportProductInfo(DTS.SummaryReportMail.ProductInfo productInfo)
        {
            this.productId = productInfo.id;
            this.quantity = productInfo.quantity;
            // The icon is encoded with the PNG helper at construction, so the struct carries bytes
            // rather than a texture.
            this.iconImageBody = productInfo.icon.ToBytesPNG();
        }

        public void ReadFromStream(RawStream stream)
        {
            this.productId = stream.ReadGuid();
            this.quantity = stream.ReadUInt16();
            this.iconImageBody = stream.ReadBytes();
        }

        public void WriteToStream(RawStream stream)
        {
            stream.WriteGuid(this.productId);
            stream.WriteUInt16(this.quantity);
            stream.WriteBytes(iconImageBody);
        }
    }
}
