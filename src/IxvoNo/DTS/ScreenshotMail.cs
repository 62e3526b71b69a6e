/*
 * Fields of a mail carrying one screenshot. It holds sender, subject, body, document name, the
 * image with its format and JPEG quality, and a keep-copy flag.
 */
using System;
using IxvoNo.Common;
using UnityEngine;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct ScreenshotMail
    {
        public string sender;
        public string subject;
        public string bodyText;
        public string documentName;
        public Texture2D image;
        public ImageFormat imageFormat;
        public int jpegCompressionQuality;
        public bool saveScreenshotCopyToAppFolder;
    }
}
