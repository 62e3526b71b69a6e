/*
 * Failure to read an image. It keeps the image path, its raw bytes and the inner error, and its
 * message names the path.
 */
using System;

namespace IxvoNo.DTS.Exceptions
{
    public class FailToReadImageException : Exception
    {
        public readonly string imagePath;
        public readonly byte[] imageBody;

        public FailToReadImageException(string imagePath, byte[] imageBody, Exception inner)
            : base($"can't read image {imagePath}", inner)
        {
            this.imagePath = imagePath;
            this.imageBody = imageBody;
        }
    }
}
