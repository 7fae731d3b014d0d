/*
 * Moves a UI element under the portrait or landscape reference parent and places it at a set
 * position among that parent's children.
 */
using System;
using UnityEngine;

namespace Product_Student
{
    public class ScreenOrientationChangeParentUpdater : ScreenOrientationChangeHandlerBase
    {
        [SerializeField] private SiblingIndexInfo siblingInfoPortraitRef;
        [SerializeField] private SiblingIndexInfo siblingInfoLandscapeRef;

        protected override void HandleOrientationChange(RectTransform referenceRect, ScreenOrientation screenOrientation)
        {
            // Reparents first with worldPositionStays false. Local layout values are kept, and
            // childCount below already includes this element.
            thisRect.SetParent(referenceRect, false);

            if (Equals(screenOrientation, ScreenOrientation.Portrait) ||
                 Equals(screenOrientation, ScreenOrientation.PortraitUpsideDown))
            {
                siblingInfoPortraitRef.SetSiblingIndex(thisRect, referenceRect);
                return;
            }

            if (Equals(screenOrientation, ScreenOrientation.LandscapeLeft) ||
                 Equals(screenOrientation, ScreenOrientation.LandscapeRight))
            {
                siblingInfoLandscapeRef.SetSiblingIndex(thisRect, referenceRect);
            }
        }

    }

    [Serializable]
    public class SiblingIndexInfo
    {
        [Tooltip("True if sibling index needs to be set from last, False if sibling index needs to be set from first")]
        [SerializeField] private bool isSetSiblingIndexFromLast;
        [SerializeField] private int preferableIndex;

        public void SetSiblingIndex(RectTransform rectTransform, RectTransform parentRect)
        {
            // Counts from the end when set: with 6 children and preferableIndex 1 the element goes
            // to index 4. Otherwise preferableIndex is used as is.
            if (isSetSiblingIndexFromLast)
            {
                rectTransform.SetSiblingIndex(parentRect.childCount - 1 - preferableIndex);
            }
            else
            {
                rectTransform.SetSiblingIndex(preferableIndex);
            }
        }
    }
}
