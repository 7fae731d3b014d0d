/*
 * Registers this object as an input blocker with the input-blocker proxy while the pointer is over
 * its rect. It unregisters on pointer exit, on a click of the child button, on destroy, and on
 * mobile when a touch is released over it.
 */
using TORLAVAN.Model;
using UnityEngine;
using UnityEngine.UI;

public class RectInputBlocker :
    MonoBehaviour,
    UnityEngine.EventSystems.IPointerEnterHandler,
    UnityEngine.EventSystems.IEventSystemHandler,
    UnityEngine.EventSystems.IPointerExitHandler
{
    private Button button;

    private bool PointerIsDown { get; set; }

    private bool IsOver { get; set; }

    private void Start()
    {
        Image image = gameObject.AddComponent<Image>();
        // An alpha of 1 out of 255 keeps the added image nearly invisible while it still receives
        // pointer events.
        image.color = new Color32(0, 0, 0, 1);
        button = GetComponentInChildren<Button>();
        button?.onClick.AddListener(OnButtonClicked);
    }

    private void OnDestroy()
    {
        button?.onClick.RemoveListener(OnButtonClicked);
        if (InputBlockerProxy.instance != null)
            InputBlockerProxy.instance.UnregisterBlocker(this);
    }

    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        InputBlockerProxy.instance.RegisterBlocker(this);
        IsOver = true;
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        InputBlockerProxy.instance.UnregisterBlocker(this);
        IsOver = false;
    }

    public void OnButtonClicked()
    {
        InputBlockerProxy.instance.UnregisterBlocker(this);
    }

    private void Update()
    {
        // A release is detected as down last frame and up now; on mobile, that unregisters the
        // blocker while the pointer still counts as over the rect.
        if (Application.isMobilePlatform && IsOver && (PointerIsDown && !Input.GetMouseButton(0)))
            InputBlockerProxy.instance.UnregisterBlocker(this);
        PointerIsDown = Input.GetMouseButton(0);
    }
}
