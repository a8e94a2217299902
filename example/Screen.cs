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
            Write("-- screen at {0:F2}s --", Time.time);
            foreach (GameObject root in Engine.Roots())
            {
                Engine.Walk(root, go => go.activeInHierarchy, Draw);
            }
            Write("--");
        }

        static void Draw(GameObject go)
        {
            string path = Path(go.transform);
            foreach (Component c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case Animator a when a.isActiveAndEnabled && a.parameters.Length > 0:
                        Write("{0} [animator] {1}", path, string.Join(" ", a.parameters.Select(p => p.type == AnimatorControllerParameterType.Float
                            ? string.Format(CultureInfo.InvariantCulture, "{0}={1:F2}", p.name, a.GetFloat(p.name))
                            : $"{p.name}={a.GetBool(p.name)}")));
                        break;
                    case TMP_Text t when t.isActiveAndEnabled && t.alpha > 0 && t.text.Length > 0 && !Faded(go):
                        Write("{0} [text] {1}", path, Debug.StripTags(t.text).Replace("\n", " / "));
                        break;
                    case Image i when i.isActiveAndEnabled && !Faded(go):
                        Write("{0} [image] {1} at {2}", path, i.sprite != null ? i.sprite.name : "none", i.transform.position);
                        break;
                    case Renderer r when r.isVisible:
                        Write("{0} [renderer] colour {1}", path, r.sharedMaterial != null ? r.sharedMaterial.color : Color.white);
                        break;
                }
            }
        }

        /// <summary>
        /// Under a CanvasGroup at alpha 0.
        /// </summary>
        static bool Faded(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (t.TryGetComponent(out CanvasGroup group) && group.alpha <= 0) return true;
            }
            return false;
        }

        static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

        static void Write(string format, params object[] args) => System.Console.WriteLine(string.Format(CultureInfo.InvariantCulture, format, args));
    }
}
