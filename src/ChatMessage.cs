/*
 * Wraps one chat line: Awake caches the text component, and Setup writes the message into it and
 * returns this component so the caller can chain the call.
 */
using TMPro;
using UnityEngine;

namespace Sollaren
{
    [RequireComponent(typeof (TextMeshProUGUI))]
    [System.Serializable]
    public class ChatMessage : MonoBehaviour
    {
        [HideInInspector]
        public TextMeshProUGUI logField;

        private void Awake()
        {
            logField = GetComponent<TextMeshProUGUI>();
        }

        public ChatMessage Setup(string message)
        {
            logField.SetText(message);
            return this;
        }
    }
}
