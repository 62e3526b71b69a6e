using IxvoNo.DTS;
using IxvoNo.Interfaces;

namespace IxvoNo.Clipboard
{
    public partial class Clipboard : IClipboard
    {
        private bool hasContent;
        private ClipboardContent content;

        /// <summary>
        /// the content when it is a T: the form the artboard uses (`TryGet&lt;ClipboardContent&gt;(out var c)`)
        /// </summary>
        public bool TryGet<T>(out T content)
        {
            // Fails when the clipboard is empty or the stored content is not a T. The out value is
            // default in that case.
            if (hasContent && this.content is T typed)
            {
                content = typed;
                return true;
            }
            content = default;
            return false;
        }
    }
}
