/*
 * Keeps a localization key as text. Equality and hashing use that text, so a keeper built from the
 * enum equals one built from the same string.
 */
using System;
using UnityEngine;

namespace IxvoNo.DTS.Localization
{
    /// <summary>
    /// a localization key kept as its text, so that keys unknown to the LocalizationKey enum (server-side ones) fit too
    /// </summary>
    [Serializable]
    public class LocalizationKeyKeeper
    {
        /// <summary>
        /// Starts as an empty string, and Unity serialization stores it.
        /// </summary>
        [SerializeField] private string key = "";

        public LocalizationKeyKeeper()
        {
        }

        public LocalizationKeyKeeper(string key)
        {
            this.key = key;
        }

        public LocalizationKeyKeeper(LocalizationKey key)
        {
            this.key = key.ToString();
        }

        public string GetLocalizationKey()
        {
            return key;
        }

        public override string ToString()
        {
            return key;
        }

        public override bool Equals(object obj)
        {
            // Equals agrees with ==: both compare the key text ordinally, and two null keys count
            // as equal.
            return obj is LocalizationKeyKeeper other && string.Equals(key, other.key);
        }

        public override int GetHashCode()
        {
            // A null key hashes to 0, which keeps it consistent with Equals.
            return key != null ? key.GetHashCode() : 0;
        }

        public static bool operator ==(LocalizationKeyKeeper a, LocalizationKeyKeeper b)
        {
            // Two null references are equal; exactly one null is unequal.
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return string.Equals(a.key, b.key);
        }

        public static bool operator !=(LocalizationKeyKeeper a, LocalizationKeyKeeper b)
        {
            return !(a == b);
        }
    }
}
