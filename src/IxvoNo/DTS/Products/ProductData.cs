using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;
using UnityEngine;

namespace IxvoNo.DTS.Products
{
    /// <summary>
    /// one product placed in a document: which catalogue product, its group, where, turned by how much about Y, its option values
    /// </summary>
    [Serializable]
    public class ProductData
    {
        public GuidSerializable Id;
        public GuidSerializable BaseProductId;
        public int GroupId;
        public Vector3 Position;
        public float Rotation;
        /// <summary>
        /// Stored as a list of pairs because JsonUtility does not serialize dictionaries;
        /// ProductOptionValues converts both ways.
        /// </summary>
        [SerializeField] private List<KeyValuePairs.Pair> optionValues = new List<KeyValuePairs.Pair>();

        /// <summary>
        /// option id → option value
        /// </summary>
        public Dictionary<string, string> ProductOptionValues
        {
            get
            {
                // A new dictionary is built on every get, so edits to it are not stored until it
                // is assigned back. With a duplicate key, the last pair wins.
                var values = new Dictionary<string, string>();
                optionValues?.ForEach(p => values[p.key] = p.value);
                return values;
            }
            set
            {
                // Assigning null leaves an empty list.
                optionValues = new List<KeyValuePairs.Pair>();
                if (value != null)
                    foreach (var pair in value)
                        optionValues.Add(new KeyValuePairs.Pair(pair.Key, pair.Value));
            }
        }
    }
}
