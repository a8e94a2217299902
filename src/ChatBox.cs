/*
 * Shows or hides a chat panel by fading its CanvasGroup and toggling the children of content, and
 * switches the panel and its scroll bar between a short and a tall height. Awake caches both
 * components and then hides the panel, so it stays invisible until Enable is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Sollaren
{
    public class ChatBox : MonoBehaviour
    {
        private Image _boxImg;
        private CanvasGroup canvasGroup;
        public RectTransform scrollBar;
        public Transform content;

        private void Awake()
        {
            _boxImg     = GetComponent<Image>();
            canvasGroup = GetComponent<CanvasGroup>();

            Disable();
        }

        public void NormalSize()
        {
            scrollBar.sizeDelta = new Vector2(20, 400);
            _boxImg.rectTransform.sizeDelta = new Vector2(800, 400);
        }

        public void ExpandSize()
        {
            _boxImg.rectTransform.sizeDelta = new Vector2(800, 1100);
            scrollBar.sizeDelta = new Vector2(20, 1100);
        }

        public void Disable()
        {
            // The loop starts at 1, so the first child of content stays active whatever state the
            // panel is in.
            for (int i = 1; i < content.childCount; i++)
            {
                content.GetChild(i).gameObject.SetActive(false);
            }

            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
        }

        public void Enable()
        {
            for (int i = 1; i < content.childCount; i++)
            {
                content.GetChild(i).gameObject.SetActive(true);
            }

            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
        }
    }
}
