/*
 * Keeps a string as Base64 of its UTF-8 bytes in a serialized field, converting implicitly to and
 * from plain string. Null stays null both ways.
 */
using System;
using System.Text;
using UnityEngine;

namespace IxvoNo.Common.Serialization
{
    /// <summary>
    /// a string kept on disk in an encoded (not plain) form
    /// </summary>
    [Serializable]
    public struct StringEncoded
    {
        [SerializeField] private string encoded;

        public static implicit operator StringEncoded(string text) =>
            new StringEncoded { encoded = text == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) };

        public static implicit operator string(StringEncoded text) =>
            text.encoded == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(text.encoded));

        /// <summary>
        /// Converts through the implicit operator, so it returns the decoded text.
        /// </summary>
        public override string ToString() => this;
    }
}
