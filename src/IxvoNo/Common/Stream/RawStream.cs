/*
 * Encodes and decodes the binary wire format over one byte array. Outbound, each Write appends
 * bytes through Reserve, which grows the array, and returns the stream for chaining. Inbound, each
 * Read takes bytes from the current position through Take, which checks them against the readable
 * length. Nothing in the bytes marks a field's type, so readers must call the Read methods in the
 * writer's order with the same types.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace IxvoNo.Common.Stream
{
    /// <summary>
    /// the wire codec: little-endian numbers, Guid as 16 bytes, byte arrays and texts (UTF-8) behind a UInt32 length,
    /// arrays behind a UInt32 count. An OUTBOUND stream is written to, an INBOUND one is read from
    /// </summary>
    public class RawStream
    {
        /// <summary>
        /// May be longer than length when outbound; only the first length bytes count.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// Outbound it counts bytes written; inbound it counts readable bytes.
        /// </summary>
        private int length;
        /// <summary>
        /// Offset of the next byte to read; used only inbound.
        /// </summary>
        private int position;
        private RawStreamModes mode;

        /// <summary>
        /// outbound stream; capacity is a hint, the buffer grows when needed
        /// </summary>
        public RawStream(int capacity)
        {
            // A negative capacity becomes 0, and the first write then sizes the array.
            data = new byte[Math.Max(capacity, 0)];
            mode = RawStreamModes.OUTBOUND;
        }

        /// <summary>
        /// inbound stream over the first length bytes of data
        /// </summary>
        public RawStream(int length, byte[] data)
        {
            Reset(length, data);
        }

        public void Reset(int length, byte[] data)
        {
            // Keeps the caller's array, not a copy, so later changes to it change what is read.
            // Reset also turns an outbound stream inbound and rewinds it.
            this.data = data;
            this.length = length;
            position = 0;
            mode = RawStreamModes.INBOUND;
        }

        public RawStreamModes GetMode() => mode;

        /// <summary>
        /// outbound: the bytes written so far; inbound: the whole data, whatever has been read
        /// </summary>
        public virtual byte[] GetRawContent()
        {
            // Copies, so later writes don't change the returned array.
            var content = new byte[length];
            Array.Copy(data, content, length);
            return content;
        }

        #region Write

        public RawStream WriteByte(byte value)
        {
            Reserve(1)[0] = value;
            return this;
        }

        /// <summary>
        /// Written as 1 or 0; ReadBoolean treats any nonzero byte as true.
        /// </summary>
        public RawStream WriteBoolean(bool value) => WriteByte(value ? (byte)1 : (byte)0);

        public RawStream WriteUInt16(ushort value)
        {
            BinaryPrimitives.WriteUInt16LittleEndian(Reserve(2), value);
            return this;
        }

        public RawStream WriteUInt32(uint value)
        {
            // Little-endian: 0x01020304 is written as 04 03 02 01.
            BinaryPrimitives.WriteUInt32LittleEndian(Reserve(4), value);
            return this;
        }

        public RawStream WriteInt32(int value)
        {
            BinaryPrimitives.WriteInt32LittleEndian(Reserve(4), value);
            return this;
        }

        public RawStream WriteSingle(float value)
        {
            BinaryPrimitives.WriteSingleLittleEndian(Reserve(4), value);
            return this;
        }

        public RawStream WriteSingleNullable(float? value)
        {
            // Writes a flag byte, then 4 more bytes only when a value is present: null takes 1
            // byte and 2.5f takes 5.
            WriteBoolean(value.HasValue);
            return value.HasValue ? WriteSingle(value.Value) : this;
        }

        public RawStream WriteGuid(Guid value)
        {
            // Uses Guid's own 16-byte layout, the same one the Guid span constructor reads back.
            value.TryWriteBytes(Reserve(16));
            return this;
        }

        public RawStream WriteBytes(byte[] value)
        {
            // Null is written as empty, as four zero length bytes, and reads back as an empty
            // array, not null.
            value = value ?? Array.Empty<byte>();
            WriteUInt32((uint)value.Length);
            value.CopyTo(Reserve(value.Length));
            return this;
        }

        /// <summary>
        /// The prefix counts UTF-8 bytes, not characters, so "é" has length 2. Null reads back as
        /// an empty string.
        /// </summary>
        public RawStream WriteText(string value) => WriteBytes(value == null ? null : Encoding.UTF8.GetBytes(value));

        public RawStream WriteTextArray(string[] values)
        {
            // A null array writes a zero count, and null elements become empty texts.
            values = values ?? Array.Empty<string>();
            WriteUInt32((uint)values.Length);
            foreach (var value in values)
                WriteText(value);
            return this;
        }

        public RawStream WriteGuidArray(Guid[] values)
        {
            values = values ?? Array.Empty<Guid>();
            WriteUInt32((uint)values.Length);
            foreach (var value in values)
                WriteGuid(value);
            return this;
        }

        public RawStream WriteArray<T>(T[] values) where T : IStreamable
        {
            values = values ?? Array.Empty<T>();
            // Writes the count first, then each element in place with no length, so the reader
            // must use the same element type.
            WriteUInt32((uint)values.Length);
            foreach (var value in values)
                value.WriteToStream(this);
            return this;
        }

        /// <summary>
        /// writes the value in place, with no length or count before it
        /// </summary>
        public RawStream Write<T>(T value) where T : IStreamable
        {
            value.WriteToStream(this);
            return this;
        }

        private Span<byte> Reserve(int count)
        {
            if (mode != RawStreamModes.OUTBOUND)
                throw new InvalidOperationException("can't write to an inbound stream");
            // Grows to at least double. Capacity 4 holding 4 bytes becomes 8 on the next 4-byte
            // write, and capacity 0 taking a Guid becomes 16.
            if (length + count > data.Length)
                Array.Resize(ref data, Math.Max(length + count, data.Length * 2));
            // The span points into the current array, so callers fill it before the next Reserve
            // can resize.
            var span = new Span<byte>(data, length, count);
            length += count;
            return span;
        }

        #endregion

        #region Read

        public byte ReadByte() => Take(1)[0];

        public bool ReadBoolean() => ReadByte() != 0;

        public ushort ReadUInt16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));

        public uint ReadUInt32() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));

        public int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));

        public float ReadSingle() => BinaryPrimitives.ReadSingleLittleEndian(Take(4));

        public float? ReadSingleNullable() => ReadBoolean() ? ReadSingle() : (float?)null;

        public Guid ReadGuid() => new Guid(Take(16));

        /// <summary>
        /// ToArray copies, so the result doesn't share the buffer.
        /// </summary>
        public byte[] ReadBytes() => Take(ReadCount()).ToArray();

        public string ReadText() => Encoding.UTF8.GetString(Take(ReadCount()));

        public string[] ReadTextArray()
        {
            // The count check bounds this allocation by the bytes left.
            var values = new string[ReadCount()];
            for (int i = 0; i < values.Length; i++)
                values[i] = ReadText();
            return values;
        }

        public Guid[] ReadGuidArray()
        {
            var values = new Guid[ReadCount()];
            for (int i = 0; i < values.Length; i++)
                values[i] = ReadGuid();
            return values;
        }

        public T[] ReadArray<T>() where T : IStreamable, new()
        {
            var values = new T[ReadCount()];
            for (int i = 0; i < values.Length; i++)
            {
                var value = new T();
                value.ReadFromStream(this);
                values[i] = value;
            }
            return values;
        }

        private int ReadCount()
        {
            uint count = ReadUInt32();
            // Checked after the 4 count bytes are consumed: with 10 bytes left, a prefix of 1000
            // throws EndOfStreamException before any array is allocated.
            if (count > length - position)
                throw new EndOfStreamException($"length {count} runs past the end of the stream");
            return (int)count;
        }

        private ReadOnlySpan<byte> Take(int count)
        {
            if (mode != RawStreamModes.INBOUND)
                throw new InvalidOperationException("can't read from an outbound stream");
            // Throws without moving position, so nothing is consumed by a failed read.
            if (position + count > length)
                throw new EndOfStreamException($"can't read {count} bytes at {position} of {length}");
            var span = new ReadOnlySpan<byte>(data, position, count);
            position += count;
            return span;
        }

        #endregion
    }
}
