/*
 * Makes a UI element take the anchors, pivot, position and size of the portrait or landscape
 * reference rect when the orientation changes.
 */
using TORLAVAN.Model;
using UnityEngine;

namespace Product_Student
{
    public class ScreenOrientationChangeRectUpdater : ScreenOrientationChangeHandlerBase
    {
        protected override void HandleOrientationChange(RectTransform referenceRect, ScreenOrientation screenOrientation)
        {
            thisRect.anchorMin = referenceRect.anchorMin;
            thisRect.anchorMax = referenceRect.anchorMax;
            thisRect.pivot = referenceRect.pivot;
            thisRect.anchoredPosition = referenceRect.anchoredPosition;
            thisRect.sizeDelta = referenceRect.sizeDelta;
        }
    }
}
