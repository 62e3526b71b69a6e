using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    public interface IProducts
    {
        /// <summary>
        /// The whole product list; GetById picks one product.
        /// </summary>
        IPromise<ProductsList> GetAll();
        IPromise<ProductsList.ProductInfo> GetById(Guid productId);
        IPromise Add(ProductsList.ProductInfo product);
        IPromise Edit(ProductsList.ProductInfo product);
        IPromise Delete(Guid productId);
        /// <summary>
        /// GetCustomizedName reads product sizes from this config.
        /// </summary>
        IPromise<SummaryReportConfig> GetSummaryReportConfig();
        IPromise SetSummaryReportConfig(SummaryReportConfig summaryReportConfig);

        /// <summary>
        /// the product's name with its size in the unit's system, when the summary report config gives one
        /// </summary>
        IPromise<string> GetCustomizedName(Guid productId, MeasurementUnit unit);
    }
}
