/*
 * Asset holding a serialized list of product prefab info, exposed as a sequence and a count.
 */
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace BelnoMex.Products
{
    public class PrefabsLister : ScriptableObject
    {
        [SerializeField] private List<PrefabInfo> allProducts;
        public IEnumerable<PrefabInfo> Products => allProducts;
        public int ProductsCount => allProducts.Count;
    }
}
