/*
 * Everything a summary report mail carries: recipients, mail text and page switches. It also holds
 * the logo and images with their encoding, price and weight formats, metric or imperial sizes,
 * per-product quantities and icons, and localized labels.
 */
using System;
using IxvoNo.Common;
using UnityEngine;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct SummaryReportMail
    {
        public string sender;
        public string recipients;
        public string subject;
        public string bodyText;
        public bool showTitlePage;
        public bool showImagesPage;
        public bool showPricesPage;
        public string documentName;
        public Texture2D teamLogo;
        public string pricesFormat;
        public string weightsFormat;
        /// <summary>
        /// When true, the imperial size strings are chosen over the metric ones.
        /// </summary>
        public bool useImperialSizes;
        public Texture2D[] images;
        public ImageFormat imageFormat;
        public int jpegCompressionQuality;
        public bool saveScreenshotCopyToAppFolder;
        public ProductInfo[] products;
        public Localization localization;

        /// <summary>
        /// One product line of the report: which product, how many and its icon.
        /// </summary>
        public struct ProductInfo
        {
            public Guid id;
            /// <summary>
            /// A ushort limits the quantity to 0 through 65535.
            /// </summary>
            public ushort quantity;
            public Texture2D icon;
        }

        /// <summary>
        /// the report's own words, in the user's language
        /// </summary>
        [Serializable]
        public struct Localization
        {
            public string YourExhibitionDesignTranslation;
            public string CostTranslation;
            public string ItemTranslation;
            public string QuantityTranslation;
            public string TotalTranslation;
            public string WeightTranslation;

            /// <summary>
            /// Default gives English labels as a fresh struct, so callers can change their copy
            /// without touching later defaults.
            /// </summary>
            public static Localization Default => new Localization
            {
                YourExhibitionDesignTranslation = "Your exhibition design",
                CostTranslation = "Cost",
                ItemTranslation = "Item",
                QuantityTranslation = "Quantity",
                TotalTranslation = "Total",
                WeightTranslation = "Weight",
            };
        }
    }
}
