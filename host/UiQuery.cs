/*
 * Walks the live hierarchy from its root objects (each Transform without a parent) down through
 * active objects only, naming each by a slash path with "#n" added to repeated sibling names. Find
 * matches a typed suffix against those paths and accepts exactly one hit; Screen prints every
 * active object under each outermost active Canvas with its text, input, toggle and interactable
 * state; ScreenCenter turns an object into a screen point for Pointer. PathOf serves both Screen
 * and Find, so a path that Screen prints can be typed back as a suffix while the sibling order
 * stays the same.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.Host
{
    // Finds objects by a unique path suffix and describes what is on screen.
    public static class UiQuery
    {
        // Siblings of one name are told apart by their order: "TitledInput(Clone)", "TitledInput(Clone)#2", ...
        public static string PathOf(Transform t)
        {
            var sb = new StringBuilder(NameOf(t));
            // Built from the object upwards, each parent's name inserted at the front.
            for (var p = t.parent; p != null; p = p.parent) sb.Insert(0, NameOf(p) + "/");
            return sb.ToString();
        }

        private static string NameOf(Transform t)
        {
            // Root objects never get "#n", so two roots with one name give the same path and Find
            // then reports several matches.
            if (t.parent == null) return t.name;
            int same = 0;
            // Counts the earlier siblings with the same name: the third "Item" becomes "Item#3"
            // and the first stays "Item". Inactive siblings count too, so the numbers follow the
            // full child list.
            for (int i = 0; i < t.parent.childCount; i++)
            {
                var sibling = t.parent.GetChild(i);
                if (sibling == t) break;
                if (sibling.name == t.name) same++;
            }
            return same == 0 ? t.name : t.name + "#" + (same + 1);
        }

        private static IEnumerable<Transform> Active(Transform t)
        {
            // An inactive object hides its whole subtree, since its children cannot be active in
            // the hierarchy.
            if (!t.gameObject.activeInHierarchy) yield break;
            yield return t;
            for (int i = 0; i < t.childCount; i++)
                foreach (var c in Active(t.GetChild(i))) yield return c;
        }

        private static IEnumerable<Transform> AllActive()
        {
            foreach (var root in RootObjects())
                foreach (var t in Active(root.transform)) yield return t;
        }

        private static GameObject[] RootObjects()
        {
            var roots = new List<GameObject>();
            foreach (var t in Object.FindObjectsOfType<Transform>())
                if (t.parent == null) roots.Add(t.gameObject);
            return roots.ToArray();
        }

        // The one active object whose path is the suffix or ends with "/" + suffix; error names the problem.
        public static GameObject Find(string suffix, out string error)
        {
            error = null;
            // Outer slashes are dropped, so "/Login/Ok/" is the same as "Login/Ok".
            suffix = suffix.Trim('/');
            var matches = new List<Transform>();
            foreach (var t in AllActive())
            {
                string path = PathOf(t);
                // The "/" prefix matches whole names only: "Ok" finds "Canvas/Ok" but not
                // "Canvas/BookOk".
                if (path == suffix || path.EndsWith("/" + suffix)) matches.Add(t);
            }
            if (matches.Count == 1) return matches[0].gameObject;
            if (matches.Count == 0)
            {
                error = "no active object at '" + suffix + "'";
                return null;
            }
            // For example: 'Ok' matches 2 objects: Canvas/A/Ok; Canvas/B/Ok;
            var sb = new StringBuilder("'" + suffix + "' matches " + matches.Count + " objects:");
            foreach (var m in matches) sb.Append(" ").Append(PathOf(m)).Append(';');
            error = sb.ToString();
            return null;
        }

        // Each active object under a Canvas, by path, with its text, input text, toggle state and interactable state.
        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (var root in RootObjects()) DescribeCanvases(root.transform, sb);
            sb.Append("--- end of screen");
            return sb.ToString();
        }

        // Lists the subtree of each outermost active Canvas.
        private static void DescribeCanvases(Transform t, StringBuilder sb)
        {
            if (!t.gameObject.activeInHierarchy) return;
            if (t.GetComponent<Canvas>() != null)
            {
                // Once a Canvas is found its whole active subtree is printed, nested Canvases
                // included, so the walk stops there and no object prints twice.
                foreach (var c in Active(t)) sb.AppendLine(Describe(c.gameObject));
                return;
            }
            for (int i = 0; i < t.childCount; i++) DescribeCanvases(t.GetChild(i), sb);
        }

        private static string Describe(GameObject go)
        {
            var sb = new StringBuilder(PathOf(go.transform));
            // Objects under a fully transparent CanvasGroup are still listed, only tagged.
            if (IsHidden(go.transform)) sb.Append(" [hidden]");

            var text = go.GetComponent<Text>();
            if (text != null && text.enabled) sb.Append(" text=").Append(Quote(text.text));
            var tmp = go.GetComponent<TMP_Text>();
            // An object with both a Text and a TMP_Text gets two text= entries.
            if (tmp != null && tmp.enabled) sb.Append(" text=").Append(Quote(tmp.text));

            var input = go.GetComponent<InputField>();
            if (input != null)
            {
                // A password field prints one asterisk per character: "abc" shows as "***".
                sb.Append(" input=").Append(Quote(input.contentType == InputField.ContentType.Password ? new string('*', input.text.Length) : input.text));
                // The placeholder shows only while the field is empty, and only when it is a
                // legacy Text.
                if (input.placeholder is Text ph && string.IsNullOrEmpty(input.text)) sb.Append(" placeholder=").Append(Quote(ph.text));
            }

            var toggle = go.GetComponent<Toggle>();
            if (toggle != null) sb.Append(toggle.isOn ? " [on]" : " [off]");

            var slider = go.GetComponent<Slider>();
            if (slider != null) sb.Append(" value=").Append(slider.value.ToString(System.Globalization.CultureInfo.InvariantCulture));

            var selectable = go.GetComponent<Selectable>();
            if (selectable != null)
            {
                // Interactable needs the Selectable both active and enabled and IsInteractable,
                // which in Unity also looks at parent CanvasGroups.
                sb.Append(" [").Append(Kind(selectable)).Append(selectable.isActiveAndEnabled && selectable.IsInteractable() ? ", interactable]" : ", not interactable]");
            }
            else if (go.GetComponent<ScrollRect>() != null) sb.Append(" [scroll]");
            return sb.ToString();
        }

        private static string Kind(Selectable s)
        {
            // A subclass of one of these types takes the first branch it matches.
            if (s is Button) return "button";
            if (s is Toggle) return "toggle";
            if (s is InputField) return "input";
            if (s is Slider) return "slider";
            return "selectable";
        }

        // Hidden by a CanvasGroup with alpha 0 on the way up.
        private static bool IsHidden(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                // Alpha is checked before ignoreParentGroups on the same object, so a group with
                // alpha 0 hides even when it ignores its parents.
                if (g != null && g.enabled && g.alpha <= 0f) return true;
                // A group that ignores its parents ends the walk, so an alpha of 0 higher up does
                // not count.
                if (g != null && g.enabled && g.ignoreParentGroups) return false;
            }
            return false;
        }

        /// <summary>
        /// Backslashes are escaped first, so the backslashes added for quotes and line breaks are
        /// not doubled; a line break becomes the two characters \n and "\r" is dropped.
        /// </summary>
        private static string Quote(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "") + "\"";

        // Where the object is on screen: the centre of its rect (UI) or of its position seen by the main camera.
        public static Vector2 ScreenCenter(GameObject go)
        {
            if (go.transform is RectTransform rt)
            {
                // rect.center is in the rect's local space, so it is turned into world space
                // first.
                Vector3 world = rt.TransformPoint(rt.rect.center);
                var canvas = go.GetComponentInParent<Canvas>();
                // Overlay canvases use a null camera, as RectTransformUtility expects for them;
                // other modes use the root canvas's worldCamera.
                Camera cam = canvas != null && canvas.rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.worldCamera : null;
                return RectTransformUtility.WorldToScreenPoint(cam, world);
            }
            var main = Camera.main;
            // A non-UI object with no main camera gives (0, 0).
            return main != null ? (Vector2)main.WorldToScreenPoint(go.transform.position) : Vector2.zero;
        }
    }
}
