/*
 * Stores byte arrays as files in one folder, and creates the folder when it is constructed. A
 * failed read becomes a logged warning and a false result, while saves and deletes let their
 * exceptions through.
 */
using System;
using System.IO;
using IxvoNo.Common.LogHelper;
using IxvoNo.Interfaces;

namespace IxvoNo.LocalCache
{
    /// <summary>
    /// files in one folder, by name
    /// </summary>
    public class LocalCacheCustom : ILocalCacheCustom
    {
        private readonly string folder;

        public LocalCacheCustom(string folder)
        {
            this.folder = folder;
            // This call does nothing if the folder already exists.
            Directory.CreateDirectory(folder);
        }

        public bool TryLoad(string fileName, out byte[] bytes)
        {
            bytes = null;
            try
            {
                if (Exists(fileName))
                {
                    bytes = File.ReadAllBytes(GetPath(fileName));
                }
            }
            catch (Exception ex)
            {
                Collector.LogWarning(this, string.Format("can't read {0}: {1}", fileName, ex.Message));
            }
            // The result is false both for a missing file and for a read that threw.
            return bytes != null;
        }

        public void Save(string fileName, byte[] bytes)
        {
            // written aside first, so that a crash never leaves half a file
            string path = GetPath(fileName);
            // A .tmp file left behind by an earlier failed save is overwritten here.
            File.WriteAllBytes(path + ".tmp", bytes);
            // The overwrite flag lets the move replace an existing file of the same name.
            File.Move(path + ".tmp", path, true);
        }

        public void Delete(string fileName)
        {
            // File.Delete does not throw when the file is missing.
            File.Delete(GetPath(fileName));
        }

        internal bool Exists(string fileName)
        {
            return File.Exists(GetPath(fileName));
        }

        private string GetPath(string fileName)
        {
            // Example: fileName "a.json" in folder F gives the path F/a.json.
            return Path.Combine(folder, fileName);
        }
    }
}
