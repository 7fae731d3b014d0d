/*
 * Forwards Unity's begin, drag and end-drag callbacks on a corner handle to events that also pass
 * the handle, which AnnotationMovementHandler subscribes to.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AnnotationSelectionCorner : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Corner sign pair such as (-1, 1), assigned by AnnotationMovementHandler rather than by this
    /// class.
    /// </summary>
    public Vector2 NormalisedCoordinate { get; set; }

    private RectTransform rectTransform;
    public RectTransform RectTransform
    {
        get {
            if(rectTransform == null)
            {
                // Looked up on first access and cached.
                rectTransform = GetComponent<RectTransform>();
            }

            return rectTransform;
        }
    }

    public delegate void AnnotationSelectionEvent(PointerEventData pointerData, AnnotationSelectionCorner handle);
    /// <summary>
    /// Empty default handlers let the callbacks invoke without subscribers.
    /// </summary>
    public event AnnotationSelectionEvent OnBeginDragEvent = (pointerData, handle) => { };
    public event AnnotationSelectionEvent OnDragEvent = (pointerData, handle) => { };
    public event AnnotationSelectionEvent OnEndDragEvent = (pointerData, handle) => { };

    public void OnBeginDrag(PointerEventData eventData)
    {
        OnBeginDragEvent.Invoke(eventData, this);
    }

    public void OnDrag(PointerEventData eventData)
    {
        OnDragEvent.Invoke(eventData, this);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        OnEndDragEvent.Invoke(eventData, this);
    }
}
