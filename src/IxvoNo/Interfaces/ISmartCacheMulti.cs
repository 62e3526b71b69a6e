using System;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// values by key, kept in memory and one file each
    /// </summary>
    public interface ISmartCacheMulti<T>
    {
        /// <summary>
        /// Never touches the disk; false when the key isn't held in memory.
        /// </summary>
        bool TryLoadFromMemory(string key, out T value);

        /// <summary>
        /// the value in memory, else the one in the file (then kept in memory)
        /// </summary>
        bool TryLoadFromDisk(string key, out T value);

        /// <summary>
        /// Keeps the value in memory as well as in its file.
        /// </summary>
        void Save(string key, T value);

        /// <summary>
        /// changes the kept value and saves it; does nothing when there is none
        /// </summary>
        void Edit(string key, Func<T, T> edit);

        void Delete(string key);
        /// <summary>
        /// Asks about the file only, whatever memory holds.
        /// </summary>
        bool ExistsOnDisk(string key);

        /// <summary>
        /// keeps the value in memory without writing it
        /// </summary>
        void CacheInMemoryOnly(string key, T value);

        /// <summary>
        /// called for each value dropped from memory
        /// </summary>
        void SetObjectDestructor(Action<T> destructor);

        /// <summary>
        /// Drops every value from memory, calling the destructor for each; the files stay.
        /// </summary>
        void ClearMemoryCache();
    }
}
