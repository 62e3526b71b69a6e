namespace IxvoNo.Interfaces
{
    /// <summary>
    /// bytes kept on disk by file name
    /// </summary>
    public interface ILocalCacheCustom
    {
        /// <summary>
        /// False when nothing is saved under fileName.
        /// </summary>
        bool TryLoad(string fileName, out byte[] bytes);
        void Save(string fileName, byte[] bytes);
        void Delete(string fileName);
    }
}
