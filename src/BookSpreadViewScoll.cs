/*
 * Passes the vertical scroll-wheel delta of each UI scroll event to OnScrolling, which does
 * nothing by default.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class BookSpreadViewScoll : MonoBehaviour, IScrollHandler
{
    public Action<float> OnScrolling = (a) => { };
    public void OnScroll(PointerEventData eventData)
    {
        OnScrolling(eventData.scrollDelta.y);
    }
}
