/*
 * Per-product settings for the summary report, with a lookup by product id.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct SummaryReportConfig
    {
        public List<ProductConfig> products;

        [Serializable]
        public struct ProductConfig
        {
            public GuidSerializable productId;
            public string categoryName;
            public string name;
            public string sizeMetric;
            public string sizeImperial;
            public bool showInReport;
            public float? price;
            public float? weight;
            public string additionalNotes;
        }

        public bool TryGetProductById(Guid productId, out ProductConfig product)
        {
            // A null list or no match gives -1. The method then returns false with a default
            // ProductConfig. If ids repeat, the first match wins.
            int index = products == null ? -1 : products.FindIndex(p => p.productId == productId);
            product = index < 0 ? default : products[index];
            return index >= 0;
        }
    }
}
