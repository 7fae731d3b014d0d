using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollRectDragEvents : MonoBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
  /// <summary>
  /// Handlers start as empty lambdas, so the invoke calls below never hit null even when nothing
  /// has subscribed.
  /// </summary>
  public event Action<PointerEventData> onBeginDrag = (_)=> {};
  public event Action<PointerEventData> onDrag = (_)=>{};
  public event Action<PointerEventData> onEndDrag = (_)=>{};

  //  Use threshold before dragging to prevent vertical drag bubbling up on horizontally oriented scroll rect
  public void OnInitializePotentialDrag(PointerEventData eventData)
  {
    eventData.useDragThreshold = true;
  }

  //  Drag bubbling, inform listeners on drag event
  public void OnBeginDrag(PointerEventData eventData)
  {
    onBeginDrag(eventData);
  }

  public void OnDrag(PointerEventData eventData)
  {
    onDrag(eventData);
  }

  public void OnEndDrag(PointerEventData eventData)
  {
    onEndDrag(eventData);
  }
}
