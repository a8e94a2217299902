/*
 * Makes a UI element act as a button through pointer events. Hovering swaps its Image to
 * enterSprite and back. A press fires onClick, plays the attached AudioSource if there is one, and
 * fires onClickDelay clickDelay seconds later. With oneClick set, only the first press does
 * anything.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

public class CustomButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    [SerializeField] Sprite enterSprite;
    [SerializeField] bool oneClick;
    private AudioSource source;
    private Sprite defaultSprite;
    private Image img;

    public UnityEvent onClick;
    public UnityEvent onHover;
    public UnityEvent onExit;

    public float clickDelay;
    public UnityEvent onClickDelay;

    bool clicked;

    void Awake()
    {
        img = GetComponent<Image>();
        source = GetComponent<AudioSource>();
        if (img == null)
        {
            return;
        }
        // The sprite present at Awake is the one OnPointerExit restores. Without an Image the
        // sprite handling is skipped, but the events still fire.
        defaultSprite = img.sprite;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        onHover.Invoke();

        if (img == null)
        { return; }
        if (enterSprite) { img.sprite = enterSprite; }
        img.SetNativeSize();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        onExit.Invoke();

        if (img == null)
        { return; }
        // The sprite is restored only when an enterSprite exists, because without one
        // OnPointerEnter never changed it.
        if (defaultSprite && enterSprite) { img.sprite = defaultSprite; }
        img.SetNativeSize();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (oneClick && clicked)
        {
            return;
        }

        onClick.Invoke();
        // Each press starts its own timer, so two quick presses fire onClickDelay twice.
        StartCoroutine(RunDelay(clickDelay));
        if (oneClick) { clicked = true; }

        if (source == null)
        {
            return;
        }

        source.Play();
    }

    IEnumerator RunDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        onClickDelay.Invoke();
    }
}
