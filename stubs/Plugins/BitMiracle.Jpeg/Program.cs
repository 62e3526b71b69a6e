// Stand-in for BitMiracle.Jpeg.Program (a Unity plug-in's JPEG helper): decodes with the NuGet package BitMiracle.LibJpeg.NET.
using System;
using System.IO;
using BitMiracle.LibJpeg.Classic;

namespace BitMiracle.Jpeg
{
    public static class Program
    {
        // Decodes a JPEG into RGB24 pixels, rows bottom-up as Texture2D.LoadRawTextureData expects.
        public static byte[] Decompress(byte[] jpeg, out int width, out int height)
        {
            var decompressor = new jpeg_decompress_struct(new jpeg_error_mgr());
            try
            {
                decompressor.jpeg_stdio_src(new MemoryStream(jpeg));
                decompressor.jpeg_read_header(true);
                decompressor.Out_color_space = J_COLOR_SPACE.JCS_RGB;
                decompressor.jpeg_start_decompress();

                width = decompressor.Output_width;
                height = decompressor.Output_height;
                int components = decompressor.Output_components;
                int stride = width * 3;
                var pixels = new byte[stride * height];
                var row = new byte[1][] { new byte[width * components] };

                while (decompressor.Output_scanline < height)
                {
                    int y = decompressor.Output_scanline;
                    decompressor.jpeg_read_scanlines(row, 1);
                    int target = (height - 1 - y) * stride;
                    for (int x = 0; x < width; x++)
                    {
                        if (components == 1)
                        {
                            byte grey = row[0][x];
                            pixels[target + x * 3] = pixels[target + x * 3 + 1] = pixels[target + x * 3 + 2] = grey;
                        }
                        else
                            Buffer.BlockCopy(row[0], x * components, pixels, target + x * 3, 3);
                    }
                }

                decompressor.jpeg_finish_decompress();
                return pixels;
            }
            finally
            {
                decompressor.jpeg_destroy();
            }
        }
    }
}
