using System.IO;

namespace IxvoNo.Common
{
    /// <summary>
    /// a file's name and body, as read from disk, a file dialog or the server
    /// </summary>
    public struct FileWrapper
    {
        public string FullPath;
        public string FileName;
        public byte[] Body;

        /// <summary>
        /// FileName is the last path segment, e.g. "C:/a/b.png" gives "b.png".
        /// </summary>
        public static FileWrapper FromFullPath(string fullPath, byte[] body) =>
            new FileWrapper { FullPath = fullPath, FileName = Path.GetFileName(fullPath), Body = body };

        /// <summary>
        /// For files with no disk path, FullPath holds just the name.
        /// </summary>
        public static FileWrapper FromFileName(string fileName, byte[] body) =>
            new FileWrapper { FullPath = fileName, FileName = fileName, Body = body };
    }
}
