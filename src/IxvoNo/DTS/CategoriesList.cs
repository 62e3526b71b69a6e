/*
 * A serializable list of product categories, each with an id, a name, a sort order and the ids of
 * its products.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct CategoriesList
    {
        public List<CategoryInfo> categories;

        [Serializable]
        public struct CategoryInfo
        {
            public GuidSerializable id;
            public string name;
            public int order;
            public GuidSerializable[] products;
        }
    }
}
