/*
 * A serializable list of products, each one an id with a name.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct ProductsList
    {
        public List<ProductInfo> products;

        [Serializable]
        public struct ProductInfo
        {
            public GuidSerializable id;
            public string name;
        }
    }
}
