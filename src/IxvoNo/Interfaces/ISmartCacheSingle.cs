using System;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// one value kept in memory and in a file
    /// </summary>
    public interface ISmartCacheSingle<T>
    {
        /// <summary>
        /// Never touches the disk; false when nothing is held in memory.
        /// </summary>
        bool TryLoadFromMemory(out T value);

        /// <summary>
        /// the value in memory, else the one in the file (then kept in memory)
        /// </summary>
        bool TryLoadFromDisk(out T value);

        void Save(T value);

        /// <summary>
        /// changes the kept value and saves it; does nothing when there is none
        /// </summary>
        void Edit(Func<T, T> edit);

        /// <summary>
        /// Asks about the file only, whatever memory holds.
        /// </summary>
        bool ExistsOnDisk();
    }
}
