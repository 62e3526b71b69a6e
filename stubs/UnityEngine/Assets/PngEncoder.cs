// Stand-in helper for UnityEngine.Texture2D.EncodeToPNG (Unity engine): an RGBA PNG written with the runtime's zlib, fast as Unity's own encoder.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class PngEncoder
    {
        private static readonly uint[] CrcTable = MakeCrcTable();

        /// <param name="rgba">top row first, 4 bytes a pixel</param>
        public static byte[] Encode(byte[] rgba, int width, int height)
        {
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                var header = new byte[13];
                WriteBigEndian(header, 0, (uint)width);
                WriteBigEndian(header, 4, (uint)height);
                // This always writes 8-bit RGBA, whatever the texture's format; Unity writes RGB24
                // textures without alpha and single-channel textures as grayscale.
                header[8] = 8; // bits per channel
                header[9] = 6; // RGBA
                WriteChunk(png, "IHDR", header);

                using (var raw = new MemoryStream())
                {
                    using (var zlib = new ZLibStream(raw, CompressionLevel.Fastest, true))
                    {
                        int stride = width * 4;
                        for (int y = 0; y < height; y++)
                        {
                            zlib.WriteByte(0); // no filter
                            zlib.Write(rgba, y * stride, stride);
                        }
                    }
                    WriteChunk(png, "IDAT", raw.ToArray());
                }
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++)
                head[4 + i] = (byte)type[i];
            stream.Write(head, 0, 8);
            stream.Write(data, 0, data.Length);

            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++)
                crc = CrcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
            foreach (var b in data)
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            var tail = new byte[4];
            WriteBigEndian(tail, 0, crc ^ 0xFFFFFFFF);
            stream.Write(tail, 0, 4);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}
