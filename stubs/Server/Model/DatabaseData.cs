// Stands in for the IxvoNo server: part of the replacement server's stored data.
using System.Collections.Generic;

namespace IxvoNo.Server.Model
{
    /// <summary>
    /// What belongs to one database instance (selected by INIT_2): private settings and the summary report config.
    /// </summary>
    public class DatabaseData
    {
        public Dictionary<string, string> PrivateSettings = new Dictionary<string, string>();
        public List<ReportProductConfig> SummaryReport = new List<ReportProductConfig>();
    }
}
