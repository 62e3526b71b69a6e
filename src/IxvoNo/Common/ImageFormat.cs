/*
 * Lists the image encodings for an attachment, plus a value for none.
 */
namespace IxvoNo.Common
{
    public enum ImageFormat { png, jpg, NoAttachment }
}
