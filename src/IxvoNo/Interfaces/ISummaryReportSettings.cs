using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    public interface ISummaryReportSettings
    {
        /// <summary>
        /// the team's settings, else the global ones, else the defaults
        /// </summary>
        IPromise<SummaryReportSettings> GetActive();

        /// <summary>
        /// Returns one coverage only, with none of GetActive's fallback.
        /// </summary>
        IPromise<SummaryReportSettings> Get(SummaryReportSettings.Coverage coverage);
        /// <summary>
        /// Saving under one coverage leaves the others as they are.
        /// </summary>
        IPromise Save(SummaryReportSettings.Coverage coverage, SummaryReportSettings settings);
    }
}
