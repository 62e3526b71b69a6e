using System;
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace BelnoMex.Products
{
    /// <summary>
    /// the option components that each product's template carries (by the option class name without its
    /// ProductControllerOption prefix), with the preset colours and materials of its colour and material options
    /// </summary>
    public class ProductOptionsLister : ScriptableObject
    {
        [Serializable]
        public class ProductOptions
        {
            public string id;
            public List<string> options;
            public List<string> colors;
            public List<string> materials;
        }

        [SerializeField] private List<ProductOptions> products;

        public ProductOptions Find(Guid productId)
        {
            // ids are kept as text; an entry with an unparsable id never matches, the first match
            // wins, and null comes back when nothing matches or there is no list.
            return products?.Find(x => Guid.TryParse(x.id, out var id) && id == productId);
        }
    }
}
