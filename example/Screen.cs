/*
 * Prints a text snapshot of the scene. Show writes a header with the current time, walks every
 * root using Pointer.Shown as the filter, and calls Draw on each object that passes. Draw writes
 * one line per matching component, prefixed with the object's path from its root. Write formats
 * everything with the invariant culture.
 */
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sollaren.Example
{
    /// <summary>
    /// A plain stand-in renderer: one line for each active object that shows something, in
    /// hierarchy order: animator parameters, images, texts (rich-text tags removed) and renderer
    /// colours.
    /// </summary>
    public static class Screen
    {
        public static void Show()
        {
            // F2 keeps two decimals, so 1.5 seconds prints as 1.50s.
            Write("-- screen at {0:F2}s --", Time.time);
            foreach (GameObject root in Engine.Roots())
            {
                Engine.Walk(root, Pointer.Shown, Draw);
            }
            Write("--");
        }

        static void Draw(GameObject go)
        {
            string path = Path(go.transform);
            // Each component prints at most one line, from the first case in this order that
            // matches it.
            foreach (Component c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case Animator a when a.enabled && a.parameters.Length > 0:
                        // Float parameters print with two decimals, and every other parameter type
                        // is read through GetBool.
                        Write("{0} [animator] {1}", path, string.Join(" ", a.parameters.Select(p => p.type == AnimatorControllerParameterType.Float
                            ? string.Format(CultureInfo.InvariantCulture, "{0}={1:F2}", p.name, a.GetFloat(p.name))
                            : $"{p.name}={a.GetBool(p.name)}")));
                        break;
                    // Texts that are disabled, at zero alpha or empty are skipped. Line breaks in
                    // the parsed text print as " / ".
                    case TMP_Text t when t.enabled && t.alpha > 0 && t.text.Length > 0:
                        Write("{0} [text] {1}", path, t.GetParsedText().Replace("\n", " / "));
                        break;
                    case TMP_InputField f when f.enabled:
                        Write("{0} [input] {1}", path, f.text);
                        break;
                    case Image i when i.enabled:
                        // An image with no sprite prints none, followed by its world position.
                        Write("{0} [image] {1} at {2}", path, i.sprite != null ? i.sprite.name : "none", i.transform.position);
                        break;
                    case Renderer r when r.enabled:
                        // A renderer with no shared material prints white.
                        Write("{0} [renderer] colour {1}", path, r.sharedMaterial != null ? r.sharedMaterial.color : Color.white);
                        break;
                }
            }
        }

        /// <summary>
        /// Recurses up to the root. For example, Aria's left pupil gives Aria/Left Eye/Pupil.
        /// </summary>
        static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

        static void Write(string format, params object[] args) => System.Console.WriteLine(string.Format(CultureInfo.InvariantCulture, format, args));
    }
}
