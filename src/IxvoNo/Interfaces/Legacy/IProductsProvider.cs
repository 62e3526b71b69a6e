using System;
using System.Collections.Generic;

namespace IxvoNo.Interfaces.Legacy
{
    /// <summary>
    /// the products bank, as far as the data layer needs it
    /// </summary>
    public interface IProductsProvider
    {
        /// <summary>
        /// True only when every listed product is in the cache.
        /// </summary>
        bool AvailableInCache(HashSet<Guid> productIds);
    }
}
