/*
 * Stores a Guid as text in a serialized field and parses it on every read. Implicit conversions
 * let it stand in for Guid. Equality, hashing and ToString all use the parsed value, so it equals
 * a Guid of the same value.
 */
using System;
using UnityEngine;

namespace IxvoNo.Common.Serialization
{
    /// <summary>
    /// a Guid that JsonUtility can serialize (as its text form)
    /// </summary>
    [Serializable]
    public struct GuidSerializable : IEquatable<GuidSerializable>
    {
        /// <summary>
        /// Null or empty, as in a default instance, reads as Guid.Empty.
        /// </summary>
        [SerializeField] private string value;

        public GuidSerializable(Guid guid)
        {
            value = guid.ToString();
        }

        /// <summary>
        /// Malformed text, for example from edited JSON, makes Guid.Parse throw a FormatException
        /// on read.
        /// </summary>
        public Guid Guid => string.IsNullOrEmpty(value) ? Guid.Empty : Guid.Parse(value);

        public static implicit operator GuidSerializable(Guid guid) => new GuidSerializable(guid);
        public static implicit operator Guid(GuidSerializable guid) => guid.Guid;

        public static bool operator ==(GuidSerializable a, GuidSerializable b) => a.Guid == b.Guid;
        public static bool operator !=(GuidSerializable a, GuidSerializable b) => a.Guid != b.Guid;
        public static bool operator ==(GuidSerializable a, Guid b) => a.Guid == b;
        public static bool operator !=(GuidSerializable a, Guid b) => a.Guid != b;
        public static bool operator ==(Guid a, GuidSerializable b) => a == b.Guid;
        public static bool operator !=(Guid a, GuidSerializable b) => a != b.Guid;

        /// <summary>
        /// A null array converts to null, not to an empty array.
        /// </summary>
        public static Guid[] ConvertArray(GuidSerializable[] array) => array == null ? null : Array.ConvertAll(array, g => g.Guid);
        public static GuidSerializable[] ConvertArray(Guid[] array) => array == null ? null : Array.ConvertAll(array, g => (GuidSerializable)g);

        /// <summary>
        /// Compares parsed values, so upper-case and lower-case spellings of one Guid are equal.
        /// </summary>
        public bool Equals(GuidSerializable other) => Guid == other.Guid;
        public override bool Equals(object obj) => obj is GuidSerializable gs ? Equals(gs) : obj is Guid g && Guid == g;
        public override int GetHashCode() => Guid.GetHashCode();
        public override string ToString() => Guid.ToString();
    }
}
