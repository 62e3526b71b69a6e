using System;

namespace IxvoNo.DTS
{
    /// <summary>
    /// which pages the summary report (PDF) holds and how it writes prices and weights; kept as JSON
    /// </summary>
    [Serializable]
    public struct SummaryReportSettings
    {
        /// <summary>
        /// whose settings: the whole database's (the UI also says Database or Company) or the current team's
        /// </summary>
        public enum Coverage
        {
            Global,
            Team,

            /// <summary>
            /// Database and Company are aliases of Global. All three are the same value, so a
            /// switch can list only one of them.
            /// </summary>
            Database = Global,
            Company = Global
        }

        public bool PDFModeEnabled;
        public bool ShowTitlePage;
        public bool ShowImage2D;
        public bool ShowImage3D;
        public bool ShowSummaryPage;
        public string PricesFormat;
        public string WeightsFormat;

        /// <summary>
        /// With these formats a price of 3.5 prints as "3.50" and a weight of 12.34 prints as "12.3
        /// kg".
        /// </summary>
        public static SummaryReportSettings Default => new SummaryReportSettings
        {
            PDFModeEnabled = true,
            ShowTitlePage = true,
            ShowImage2D = true,
            ShowImage3D = true,
            ShowSummaryPage = true,
            PricesFormat = "{0:0.00}",
            WeightsFormat = "{0:0.0} kg"
        };
    }
}
