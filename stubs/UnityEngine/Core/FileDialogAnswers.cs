// Stand-in for the user's answers to file dialogs (Unity engine host side): the typed `file <path>` command queues a path, the next open or save dialog takes it.
using System.Collections.Concurrent;

namespace UnityEngine
{
    public static class FileDialogAnswers
    {
        private static readonly ConcurrentQueue<string> s_Answers = new ConcurrentQueue<string>();

        public static void Enqueue(string path) => s_Answers.Enqueue(path);

        // The oldest answer not yet taken; false when none waits (the dialog is then cancelled).
        public static bool TryTake(out string path) => s_Answers.TryDequeue(out path);

        public static void Clear()
        {
            while (s_Answers.TryDequeue(out _)) { }
        }
    }
}
