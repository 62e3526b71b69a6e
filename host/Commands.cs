/*
 * Parses one typed line into a verb and its arguments, acts on the live UI through UiQuery and the
 * one Pointer, and reports on standard output, mostly as one line starting "ok" or "error".
 * Execute is called once per line; it clears WaitSeconds on every call and sets QuitRequested on
 * "quit", and the caller reads both afterwards. The Pointer instance keeps a press open across
 * separate down, drag and up lines. Exceptions thrown while a command runs are printed as an error
 * line, so one bad command does not end the loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxvoNo.Host
{
    // The typed commands: screen, click, type, key, down/drag/up, scroll, file, wait, quit.
    public sealed class Commands
    {
        /// <summary>
        /// The single shared instance is what lets a "down" on one line and an "up" on a later line
        /// act as one press.
        /// </summary>
        private readonly Pointer pointer = new Pointer();

        /// <summary>
        /// Nothing in this class resets it once "quit" has set it.
        /// </summary>
        public bool QuitRequested { get; private set; }

        // Seconds to let frames run before the next command.
        public double WaitSeconds { get; private set; }

        /// <summary>
        /// Empty lines and lines starting with "#" do nothing and leave WaitSeconds at 0.
        /// </summary>
        public void Execute(string line)
        {
            // Cleared first so only a "wait" on this very line leaves a pause; any other command
            // clears the one before.
            WaitSeconds = 0;
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            // For example, "type Login/Name Ann Lee" gives the verb "type" and rest "Login/Name
            // Ann Lee".
            string verb = FirstWord(line, out string rest);
            try
            {
                // Verbs match in any case, so "CLICK" works like "click".
                switch (verb.ToLowerInvariant())
                {
                    case "screen": Console.WriteLine(UiQuery.Screen()); break;
                    case "scene": Console.WriteLine(SceneQuery.Scene()); break;
                    case "click": Click(rest); break;
                    case "type": TypeText(rest); break;
                    case "key": Key(rest); break;
                    case "down": PointerCommand(rest, pointer.Down, "down"); break;
                    case "drag": PointerCommand(rest, pointer.Drag, "drag"); break;
                    case "up": PointerCommand(rest, pointer.Up, "up"); break;
                    case "scroll": Scroll(rest); break;
                    case "file": File(rest); break;
                    case "wait": Wait(rest); break;
                    case "quit": QuitRequested = true; Console.WriteLine("ok quit"); break;
                    case "help": Help(); break;
                    default: Console.WriteLine("error: unknown command '" + verb + "' (help lists them)"); break;
                }
            }
            catch (Exception e)
            {
                // Exceptions from UiQuery, Pointer or the event handlers they reach become one
                // line naming the verb.
                Console.WriteLine("error: " + verb + ": " + e.Message);
            }
        }

        /// <summary>
        /// Splits at the first space only; with no space the whole string is the word and rest is
        /// "". Extra spaces after the first one stay at the start of rest.
        /// </summary>
        private static string FirstWord(string s, out string rest)
        {
            s = s.TrimStart();
            int i = s.IndexOf(' ');
            if (i < 0) { rest = ""; return s; }
            rest = s.Substring(i + 1);
            return s.Substring(0, i);
        }

        /// <summary>
        /// Prints Find's message and returns null when the suffix matches no object or more than
        /// one; callers then just return.
        /// </summary>
        private static GameObject Target(string suffix)
        {
            var go = UiQuery.Find(suffix, out string error);
            if (go == null) Console.WriteLine("error: " + error);
            return go;
        }

        private void Click(string rest)
        {
            var go = Target(rest.Trim());
            if (go == null) return;
            pointer.Click(go, UiQuery.ScreenCenter(go));
            // "ok" is printed in every case; the note only flags a click that no handler received
            // or that reached a Selectable that is not interactable.
            var handler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            var selectable = handler != null ? handler.GetComponent<Selectable>() : null;
            string note = handler == null ? " (nothing handles the click)"
                : selectable != null && !selectable.IsInteractable() ? " (not interactable)" : "";
            Console.WriteLine("ok click " + UiQuery.PathOf(go.transform) + note);
        }

        private void TypeText(string rest)
        {
            // The first word is the path suffix and everything after the first space is the text,
            // spaces included.
            string suffix = FirstWord(rest, out string text);
            var go = Target(suffix);
            if (go == null) return;
            // The InputField may sit on the object itself or anywhere below it.
            var field = go.GetComponent<InputField>() ?? go.GetComponentInChildren<InputField>();
            if (field == null)
            {
                Console.WriteLine("error: no InputField at " + UiQuery.PathOf(go.transform));
                return;
            }
            if (!field.isActiveAndEnabled || !field.IsInteractable() || field.readOnly)
            {
                Console.WriteLine("error: " + UiQuery.PathOf(field.transform) + " is not interactable");
                return;
            }
            // Like a user: select the field, type, then leave it (onValueChanged, then onEndEdit).
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(field.gameObject);
            field.ActivateInputField();
            // Assigns the whole string at once, replacing what was there; no per-character key
            // events are sent.
            field.text = text;
            // When the field did not take focus, onEndEdit is raised by hand, so either branch
            // ends the edit once.
            if (field.isFocused) field.DeactivateInputField();
            else field.onEndEdit.Invoke(field.text);
            Console.WriteLine("ok type " + UiQuery.PathOf(field.transform));
        }

        // One key, or keys pressed together: "LeftControl+Z".
        private static void Key(string rest)
        {
            var keys = new List<KeyCode>();
            foreach (var name in rest.Trim().Split('+'))
            {
                // Enum.TryParse also accepts plain numbers such as "999"; IsDefined rejects those
                // that are not KeyCode members.
                if (!Enum.TryParse(name.Trim(), true, out KeyCode key) || !Enum.IsDefined(typeof(KeyCode), key))
                {
                    Console.WriteLine("error: unknown KeyCode '" + name.Trim() + "'");
                    // Every name is checked before any key is tapped, so "LeftControl+Foo" taps
                    // nothing.
                    return;
                }
                keys.Add(key);
            }
            foreach (var key in keys) HostInput.TapKey(key);
            // Prints the enum names, so "leftcontrol+z" comes back as "LeftControl+Z".
            Console.WriteLine("ok key " + string.Join("+", keys));
        }

        /// <summary>
        /// Needs exactly three parts: "Canvas/Map 120 340" gives suffix "Canvas/Map" and point
        /// (120, 340). Numbers are read in invariant culture, so "1.5" parses and "1,5" fails; on
        /// failure suffix still holds the first part.
        /// </summary>
        private static bool ParsePoint(string rest, out string suffix, out Vector2 point)
        {
            point = Vector2.zero;
            var parts = rest.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            suffix = parts.Length > 0 ? parts[0] : "";
            if (parts.Length != 3
                || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                || !float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                return false;
            point = new Vector2(x, y);
            return true;
        }

        /// <summary>
        /// Unlike click and scroll, the point is taken as typed in screen pixels rather than from
        /// the object's centre.
        /// </summary>
        private static void PointerCommand(string rest, Action<GameObject, Vector2> action, string name)
        {
            if (!ParsePoint(rest, out string suffix, out Vector2 point))
            {
                Console.WriteLine("error: usage: " + name + " <path-suffix> <x> <y>");
                return;
            }
            var go = Target(suffix);
            if (go == null) return;
            action(go, point);
            Console.WriteLine("ok " + name + " " + UiQuery.PathOf(go.transform));
        }

        private void Scroll(string rest)
        {
            // "scroll List -3" gives suffix "List" and delta -3; with no amount the empty string
            // fails to parse.
            string suffix = FirstWord(rest, out string amount);
            if (!float.TryParse(amount.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float delta))
            {
                Console.WriteLine("error: usage: scroll <path-suffix> <delta>");
                return;
            }
            var go = Target(suffix);
            if (go == null) return;
            pointer.Scroll(go, UiQuery.ScreenCenter(go), delta);
            Console.WriteLine("ok scroll " + UiQuery.PathOf(go.transform));
        }

        private static void File(string rest)
        {
            string path = rest.Trim();
            if (path.Length == 0)
            {
                Console.WriteLine("error: usage: file <path>");
                return;
            }
            // Only stores the path; nothing opens a dialog here.
            FileDialogAnswers.Enqueue(path);
            Console.WriteLine("ok file " + path);
        }

        private void Wait(string rest)
        {
            // Negative and non-numeric values are rejected; "wait 0" is accepted but, with
            // WaitSeconds still 0, causes no pause.
            if (!double.TryParse(rest.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) || seconds < 0)
            {
                Console.WriteLine("error: usage: wait <seconds>");
                return;
            }
            WaitSeconds = seconds;
            Console.WriteLine("ok wait " + rest.Trim());
        }

        private static void Help()
        {
            Console.WriteLine("commands: screen | scene | click <path> | type <path> <text> | key <KeyCode>[+<KeyCode>...] | down|drag|up <path> <x> <y> | scroll <path> <delta> | file <path> | wait <seconds> | quit");
            Console.WriteLine("<path> is a unique suffix of an active object's path, e.g. LoginFull/Ok for Canvas/LoginFull/Ok");
        }
    }
}
