/*
 * Tracks whether the pointer is over or pressed on this object, and while checking is on, fades in
 * a dark overlay Image that is faded out and destroyed when checking stops.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MouseInfoComponent : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    public bool MouseInside { get; private set; }
    public bool MouseDown { get; private set; }

    private Image img;

    public void StartChecking() 
    {
        // Any earlier Image has its tweens killed and is destroyed at once, so a new Image can be
        // added to the same object.
        if(img != null)
        {
            DOTween.Kill(img);
            DestroyImmediate(img);
        }

        img = this.gameObject.AddComponent<Image>();
        img.color = new Color(0, 0, 0, 0);
        img.DOColor(new Color(0, 0, 0, 0.6f), 0.4f);
        this.gameObject.SetActive(true);
    }
    public void StopChecking()
    {
        // Completing the pending tween first snaps any unfinished fade-in to its end, so the
        // fade-out starts from full opacity.
        DOTween.Complete(img);
        img.DOColor(new Color(0, 0, 0, 0), 0.4f, true).OnComplete(() => { 
            if(img != null)
            {
                Destroy(img);
            }
        });
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        MouseDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        MouseDown = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseInside = true;
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        MouseInside = false;
    }
}
