/*
 * Turns left clicks on links in a text into character selection. It finds the link under the
 * mouse, looks up that link's ID as a character, and passes any match to the UI's SelectCharacter.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sollaren
{
    [RequireComponent(typeof (TextMeshProUGUI))]
    public class Link : MonoBehaviour, IPointerClickHandler
    {
        private TextMeshProUGUI textMesh;

        private void Awake()
        {
            textMesh = GetComponent<TextMeshProUGUI>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            int linkIndex = TMP_TextUtilities.FindIntersectingLink(textMesh, Input.mousePosition, null);
            // FindIntersectingLink returns -1 when the pointer is not over any link.
            if (linkIndex <= -1)
            {
                return;
            }

            TMP_LinkInfo linkInfo = textMesh.textInfo.linkInfo[linkIndex];

            if (TCharacter.TryGetCharacter(linkInfo.GetLinkID(), out var current))
            {
                TRIOUI.Instance.SelectCharacter(current);
            }
        }
    }
}
