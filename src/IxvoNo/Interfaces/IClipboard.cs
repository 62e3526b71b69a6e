using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// the program's own clipboard for copied scene and artboard content
    /// </summary>
    public interface IClipboard
    {
        /// <summary>
        /// Whatever is set here is what both TryGet forms read back.
        /// </summary>
        void Set(ClipboardContent content);
        bool TryGet(ref ClipboardContent content);
        /// <summary>
        /// Reads the copied content as type T; false when it can't be had as one.
        /// </summary>
        bool TryGet<T>(out T content);
        void Clear();
    }
}
