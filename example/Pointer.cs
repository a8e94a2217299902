using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sollaren.Example
{
    /// <summary>
    /// The host's pointer and keyboard for the text screen: a click on a visible text, typing into
    /// the visible input field.
    /// </summary>
    public static class Pointer
    {
        /// <summary>
        /// The last visible text that contains what was given gets the mouse on its first matching
        /// character and receives pointer enter, down, click and exit, each sent to the nearest
        /// handler up the hierarchy.
        /// </summary>
        public static void Click(string what, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            TMP_Text target = null;
            int index = -1;
            foreach (TMP_Text text in Visible<TMP_Text>(t => t.alpha > 0))
            {
                int found = text.GetParsedText().IndexOf(what, StringComparison.Ordinal);
                if (found < 0) continue;
                target = text;
                index = found;
            }
            if (target == null) throw new ArgumentException($"no visible text holds '{what}'");
            Vector3 origin = target.transform.position;
            Engine.SetMousePosition(new Vector3(origin.x + (index + 0.5f) * TMP_Text.CharacterWidth, origin.y, 0));
            var data = new PointerEventData(EventSystem.current) { button = button, position = Input.mousePosition };
            ExecuteEvents.ExecuteHierarchy(target.gameObject, data, ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.ExecuteHierarchy(target.gameObject, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(target.gameObject, data, ExecuteEvents.pointerClickHandler);
            ExecuteEvents.ExecuteHierarchy(target.gameObject, data, ExecuteEvents.pointerExitHandler);
        }

        /// <summary>
        /// The visible input field gets the text.
        /// </summary>
        public static void Type(string text)
        {
            List<TMP_InputField> fields = Visible<TMP_InputField>(f => true);
            if (fields.Count == 0) throw new ArgumentException("no input field is visible");
            fields[fields.Count - 1].text = text;
        }

        /// <summary>
        /// Enabled parts of the given kind on objects active in the hierarchy and under no
        /// CanvasGroup at alpha 0, in hierarchy order.
        /// </summary>
        public static List<T> Visible<T>(Func<T, bool> shown) where T : UnityEngine.Behaviour
        {
            var found = new List<T>();
            foreach (GameObject root in Engine.Roots())
            {
                Engine.Walk(root, Shown, go => found.AddRange(Array.FindAll(go.GetComponents<T>(), c => c.enabled && shown(c))));
            }
            return found;
        }

        /// <summary>
        /// Active in the hierarchy and not faded out by a CanvasGroup at alpha 0.
        /// </summary>
        public static bool Shown(GameObject go) => go.activeInHierarchy && !(go.TryGetComponent(out CanvasGroup group) && group.alpha <= 0);
    }
}
