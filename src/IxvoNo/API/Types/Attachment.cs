/*
 * Defines two streamable payloads: Attachment carries a name and a byte body, and AttachmentNoName
 * carries only the body. Each can be built from a Texture2D encoded as JPEG or PNG, and Attachment
 * can also be built from a FileWrapper. Reading and writing use the same field order, so a written
 * value reads back unchanged.
 */
using IxvoNo.Common;
using IxvoNo.Common.Stream;
using UnityEngine;
using IxvoNo.Common.Extensions;

namespace IxvoNo.API.Types
{
    public struct Attachment : IStreamable
    {
        public string name;
        public byte[] body;

        public Attachment(FileWrapper fileWrapper)
        {
            this.name = fileWrapper.FileName;
            this.body = fileWrapper.Body;
        }

        public Attachment(string name, Texture2D image, ImageFormat imageFormat, int jpegCompressionQuality)
        {
            this.name = name;
            // Any format other than jpg, png included, takes the PNG branch;
            // jpegCompressionQuality is used only by the jpg branch.
            switch (imageFormat)
            {
                case ImageFormat.jpg:
                    this.body = image.ToBytesJPEG(jpegCompressionQuality);
                    break;
                case ImageFormat.png:
                default:
                    this.body = image.ToBytesPNG();
                    break;
            }
        }

        public void ReadFromStream(RawStream stream)
        {
            this.name = stream.ReadText();
            this.body = stream.ReadBytes();
        }

        public void WriteToStream(RawStream stream)
        {
            // The name comes before the body on the wire, and ReadFromStream must read them in the
            // same order.
            stream.WriteText(this.name);
            stream.WriteBytes(this.body);
        }
    }

    public struct AttachmentNoName : IStreamable
    {
        public byte[] body;

        public AttachmentNoName(Texture2D image, ImageFormat imageFormat, int jpegCompressionQuality)
        {
            switch (imageFormat)
            {
                case ImageFormat.jpg:
                {
                    // A null image gives a null body; the encoder is called only for a non-null
                    // texture, and the same holds in the PNG branch below.
                    this.body = image == null ? null : image.ToBytesJPEG(jpegCompressionQuality);
                    break;
                }
                case ImageFormat.png:
                default:
                {
                    this.body = image == null ? null : image.ToBytesPNG();
                    break;
                }
            }
        }

        public void ReadFromStream(RawStream stream)
        {
            this.body = stream.ReadBytes();
        }

        public void WriteToStream(RawStream stream)
        {
            stream.WriteBytes(this.body);
        }
    }
}
