/*
 * A serializable string map kept as a list of pairs, so every lookup scans the list.
 */
using System;
using System.Collections.Generic;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct KeyValuePairs
    {
        public List<Pair> values;

        [Serializable]
        public struct Pair
        {
            public string key;
            public string value;

            public Pair(string key, string value)
            {
                this.key = key;
                this.value = value;
            }
        }

        public bool TryGet(string key, out string value)
        {
            // A null list or a missing key returns false and sets value to null; otherwise the
            // first matching pair is used.
            int index = values == null ? -1 : values.FindIndex(p => p.key == key);
            value = index < 0 ? null : values[index].value;
            return index >= 0;
        }

        public void Set(string key, string value)
        {
            values = values ?? new List<Pair>();
            // Removing the key first keeps each key at most once and moves an updated key to the
            // end of the list. Any duplicates that were already there are all removed.
            Delete(key);
            values.Add(new Pair(key, value));
        }

        public void Delete(string key) => values?.RemoveAll(p => p.key == key);
    }
}
