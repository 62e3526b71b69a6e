// Stands in for the IxvoNo server: part of the replacement server's stored data.
using System;

namespace IxvoNo.Server.Model
{
    /// <summary>
    /// One product's line of the summary report config (the fields of SummaryReportProductConfig).
    /// </summary>
    public class ReportProductConfig
    {
        public Guid ProductId;
        public string CategoryName;
        public string Name;
        public string SizeMetric;
        public string SizeImperial;
        public bool ShowInReport;
        public float? Price;
        public float? Weight;
        public string AdditionalNotes;
    }
}
