// Stand-in for the user at a file dialog (no Unity type): paths typed with the host's `file` command, read by the file-browser plug-in replacement; none queued means Cancel.
using System.Collections.Concurrent;

namespace UnityEngine
{
    public static class FileDialogAnswers
    {
        private static readonly ConcurrentQueue<string> s_Paths = new ConcurrentQueue<string>();

        public static int Count => s_Paths.Count;

        public static void Enqueue(string path) => s_Paths.Enqueue(path);

        // The answer for the dialog being opened now; false means the user cancelled.
        public static bool TryDequeue(out string path) => s_Paths.TryDequeue(out path);

        public static void Clear()
        {
            while (s_Paths.TryDequeue(out _)) { }
        }
    }
}
