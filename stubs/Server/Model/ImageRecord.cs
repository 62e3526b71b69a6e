// Stands in for the IxvoNo server: part of the replacement server's stored data.
using System;

namespace IxvoNo.Server.Model
{
    /// <summary>
    /// An image's description; its bytes are the file blobs/images/&lt;id&gt;.bin beside the data file.
    /// </summary>
    public class ImageRecord
    {
        public Guid Id;
        public string Name;
        public string Description;
    }
}
