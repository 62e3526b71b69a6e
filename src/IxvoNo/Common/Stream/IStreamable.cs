namespace IxvoNo.Common.Stream
{
    /// <summary>
    /// a type that writes itself to and reads itself from a RawStream
    /// </summary>
    public interface IStreamable
    {
        /// <summary>
        /// Must read the same fields, in the same order and with the same types, that WriteToStream
        /// writes, because the format has no field tags.
        /// </summary>
        void ReadFromStream(RawStream stream);
        void WriteToStream(RawStream stream);
    }
}
