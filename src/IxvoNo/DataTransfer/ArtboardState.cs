/*
 * Turns a list of artboard elements into JSON and back through implicit string conversions.
 */
using System;
using System.Collections.Generic;
using IxvoNo.DTS.Products;
using UnityEngine;

namespace IxvoNo.DataTransfer
{
    /// <summary>
    /// the elements a user placed on an artboard, kept as JSON in the user's meta data
    /// </summary>
    [Serializable]
    public class ArtboardState
    {
        [SerializeField] private List<ArtboardElement> elements;

        public ArtboardState(List<ArtboardElement> elements)
        {
            // The list is copied in, and GetElements copies it out, so a caller's list is never
            // shared with the state.
            this.elements = elements == null ? new List<ArtboardElement>() : new List<ArtboardElement>(elements);
        }

        public List<ArtboardElement> GetElements()
        {
            return elements == null ? new List<ArtboardElement>() : new List<ArtboardElement>(elements);
        }

        public static implicit operator string(ArtboardState state)
        {
            // A null state is written as an empty state, with an empty elements list.
            return JsonUtility.ToJson(state ?? new ArtboardState(null));
        }

        public static implicit operator ArtboardState(string json)
        {
            // Null or empty JSON, or JSON that reads as null, gives an empty state rather than
            // null.
            return string.IsNullOrEmpty(json) ? new ArtboardState(null) : JsonUtility.FromJson<ArtboardState>(json) ?? new ArtboardState(null);
        }
    }
}
