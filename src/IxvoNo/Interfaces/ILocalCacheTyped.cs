using System;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// one entry per type, as JSON
    /// </summary>
    public interface ILocalCacheTyped
    {
        bool TryLoad<T>(out T value);
        /// <summary>
        /// A type has one entry only, so a second Save&lt;T&gt; replaces the first.
        /// </summary>
        void Save<T>(T value);

        /// <summary>
        /// changes the saved entry; does nothing when there is none
        /// </summary>
        void Update<T>(Func<T, T> edit);

        void Delete<T>();
    }
}
