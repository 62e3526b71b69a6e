/*
 * Wraps a bool so JsonUtility, which needs an object at the top level, can write it. The result
 * looks like {"value":true}, and implicit conversions go both ways.
 */
using System;
using UnityEngine;

namespace IxvoNo.DataTransfer
{
    /// <summary>
    /// a bool kept as JSON in the user's meta data
    /// </summary>
    [Serializable]
    public struct BooleanForJson
    {
        [SerializeField] private bool value;

        public BooleanForJson(bool value)
        {
            this.value = value;
        }

        public bool GetValue()
        {
            return value;
        }

        public static implicit operator string(BooleanForJson boolean)
        {
            return JsonUtility.ToJson(boolean);
        }

        public static implicit operator BooleanForJson(string json)
        {
            // Null or empty text reads as false; malformed JSON makes FromJson throw.
            return string.IsNullOrEmpty(json) ? new BooleanForJson(false) : JsonUtility.FromJson<BooleanForJson>(json);
        }
    }
}
