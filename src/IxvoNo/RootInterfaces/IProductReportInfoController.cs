/*
 * Asynchronously saves all available products to CSV and loads report info from CSV for a settings
 * coverage.
 */
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using static IxvoNo.DTS.SummaryReportSettings;
using UnityEngine;

namespace IxvoNo.RootInterfaces
{
    public interface IProductReportInfoController
    {
        IPromise SaveAllAvailableProductsToCSV();
        IPromise LoadProductsReportInfoFromCSV(Coverage settingsCoverage);
    }
}
