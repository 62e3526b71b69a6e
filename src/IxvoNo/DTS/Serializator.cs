/*
 * Converts option values to and from culture-independent strings. Floats use "R" with the
 * invariant culture, bools are "true" or "false", and vectors are three floats joined by ';'.
 * Image element packs become JSON inside a wrapper object, because JsonUtility needs an object at
 * the top level, not a bare list. Each Try method returns false on input it cannot read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IxvoNo.DTS.Products;
using UnityEngine;

namespace IxvoNo.DTS
{
    /// <summary>
    /// product option values to and from the strings that documents keep
    /// </summary>
    public static class Serializator
    {
        [Serializable]
        private class ImageElements
        {
            public List<ArtboardElementsPack> packs;
        }

        /// <summary>
        /// "R" round-trips: 0.1f writes "0.1" and parses back to the same float. The invariant
        /// culture keeps "1.5" from becoming "1,5" on other locales.
        /// </summary>
        public static string FloatToString(float value) => value.ToString("R", CultureInfo.InvariantCulture);

        public static bool TryStringToFloat(string text, out float value)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public static string BoolToString(bool value) => value ? "true" : "false";

        public static bool TryStringToBool(string text, out bool value)
        {
            // bool.TryParse ignores case and surrounding whitespace.
            return bool.TryParse(text, out value);
        }

        public static string Vector3ToString(Vector3 value) => FloatToString(value.x) + ";" + FloatToString(value.y) + ";" + FloatToString(value.z);

        public static bool TryStringToVector3(string text, out Vector3 value)
        {
            value = Vector3.zero;
            // Null text leaves parts null and returns false. "1;2;3" gives (1,2,3), while "1;2"
            // fails and leaves Vector3.zero.
            var parts = text?.Split(';');
            if (parts == null || parts.Length != 3
                || !TryStringToFloat(parts[0], out var x) || !TryStringToFloat(parts[1], out var y) || !TryStringToFloat(parts[2], out var z))
                return false;
            value = new Vector3(x, y, z);
            return true;
        }

        public static string ImageElementsToString(List<ArtboardElementsPack> packs)
        {
            // Null packs are written as an empty list.
            return JsonUtility.ToJson(new ImageElements { packs = packs ?? new List<ArtboardElementsPack>() });
        }

        public static bool TryStringToImageElements(string text, out List<ArtboardElementsPack> packs)
        {
            packs = null;
            try
            {
                // FromJson throws on malformed JSON, and that becomes false. JSON without a packs
                // field also gives null, and so false.
                packs = JsonUtility.FromJson<ImageElements>(text)?.packs;
            }
            catch (Exception)
            {
                return false;
            }
            return packs != null;
        }
    }
}
