// Stand-in for PygmyMonkey.FileBrowser (a Unity plug-in's native open/save dialogs): each dialog takes the next answer typed as `file <path>`, and is cancelled when none waits.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace PygmyMonkey.FileBrowser
{
    public static class FileBrowser
    {
        // onDone(canceled, path). A path without an extension the dialog accepts is refused as the native dialog would, by cancelling.
        public static void OpenFilePanel(string title, string startingDirectory, string[] extensions, string buttonName, Action<bool, string> onDone)
        {
            if (!FileDialogAnswers.TryDequeue(out string path) || !Accepts(path, extensions))
            {
                Debug.Log($"[FileBrowser] {title}: cancelled");
                onDone(true, null);
                return;
            }
            path = Resolve(path, startingDirectory);
            Debug.Log($"[FileBrowser] {title}: {path}");
            onDone(false, path);
        }

        // The answer names the file to write; without an extension the first one offered is added, as the native dialog does.
        public static void SaveFilePanel(string title, string message, string startingDirectory, string defaultName, string[] extensions, string buttonName, Action<bool, string> onDone)
        {
            if (!FileDialogAnswers.TryDequeue(out string path))
            {
                Debug.Log($"[FileBrowser] {title}: cancelled");
                onDone(true, null);
                return;
            }
            path = Resolve(path, startingDirectory);
            if (Directory.Exists(path))
                path = Path.Combine(path, defaultName);
            if (!Path.HasExtension(path) && extensions != null && extensions.Length > 0)
                path += "." + extensions[0].TrimStart('.');
            Debug.Log($"[FileBrowser] {title}: {path}");
            onDone(false, path);
        }

        private static bool Accepts(string path, string[] extensions)
        {
            if (extensions == null || extensions.Length == 0)
                return true;
            string extension = Path.GetExtension(path).TrimStart('.');
            return extensions.Any(e => string.Equals(e.TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase));
        }

        private static string Resolve(string path, string startingDirectory) =>
            Path.IsPathRooted(path) || string.IsNullOrEmpty(startingDirectory) ? path : Path.Combine(startingDirectory, path);
    }
}
