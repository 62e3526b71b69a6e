/*
 * Keeps one clipboard value and a flag saying whether it is set; Set fills both, TryGet reads
 * them, Clear resets them.
 */
using UnityEngine;
using IxvoNo.DTS;

namespace IxvoNo.Clipboard
{
    public partial class Clipboard : MonoBehaviour
    {
        public void Set(ClipboardContent content)
        {
            hasContent = true;
            this.content = content;
        }

        /// <summary>
        /// The ref argument is overwritten even when false is returned, so after Clear it receives
        /// default.
        /// </summary>
        public bool TryGet(ref ClipboardContent content)
        {
            content = this.content;
            return hasContent;
        }

        public void Clear()
        {
            hasContent = false;
            content = default;
        }
    }
}
