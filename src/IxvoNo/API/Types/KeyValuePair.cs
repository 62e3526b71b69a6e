/*
 * Wire form of a string key and value, streamed as two text fields with the key first and
 * convertible to DTS.KeyValuePairs.Pair.
 */
using IxvoNo.Common.Stream;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;

namespace IxvoNo.API.Types
{
    public struct KeyValuePair : IStreamable
    {
        public string key;
        public string value;
        
        public void ReadFromStream(RawStream stream)
        {
            // The read order, key then value, must match WriteToStream.
            key = stream.ReadText();
            value = stream.ReadText();
        }

        public void WriteToStream(RawStream stream)
        {
            stream.WriteText(key);
            stream.WriteText(value);
        }

        public DTS.KeyValuePairs.Pair ToPair()
        {
            return new DTS.KeyValuePairs.Pair(key, value);
        }
    }
}
