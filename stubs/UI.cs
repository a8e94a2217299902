// Stand-in for the Unity engine (UnityEngine.UI and UnityEngine.EventSystems): not part of the
// project's own code. UI parts hold their values; the host reads them to draw its text screen.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Camera : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_BlocksRaycasts = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        [SerializeField] Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        /// <summary>
        /// The graphic's own material, made on first use.
        /// </summary>
        public Material material { get => m_Material ??= new Material(); set => m_Material = value; }
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }

        /// <summary>
        /// The RectTransform takes the sprite's size.
        /// </summary>
        public void SetNativeSize()
        {
            // This stub copies the sprite's rect size unchanged; Unity's Image divides it by its
            // pixels-per-unit ratio and sets the anchors' max to their min first.
            if (m_Sprite != null && rectTransform != null) rectTransform.sizeDelta = m_Sprite.rect.size;
        }
    }

    public class Button : Behaviour, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the button and the enabled state are checked; Unity's Button also requires
            // interactable and its CanvasGroups' permission.
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled) m_OnClick.Invoke();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; set; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler => (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler => (h, d) => h.OnPointerExit((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick((PointerEventData)d);

        /// <summary>
        /// Sends the event to the nearest object, from root up its parents, with an enabled handler
        /// of it; returns that object, or null.
        /// </summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                List<T> handlers = t.gameObject.GetComponents<T>().Where(h => (h as Behaviour)?.isActiveAndEnabled ?? true).ToList();
                if (handlers.Count == 0) continue;
                // A throwing handler stops the loop and reaches the caller; Unity's ExecuteEvents
                // logs each handler's exception and goes on.
                foreach (T h in handlers) functor(h, eventData);
                return t.gameObject;
            }
            return null;
        }
    }
}
