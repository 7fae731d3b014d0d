/*
 * Base for UI elements that switch layout between a portrait and a landscape reference rect. Init
 * caches this RectTransform and must run before any orientation change is applied.
 * ChangeUiWithOrientation picks the reference that matches the orientation, lets the subclass
 * apply it, and forces the rect to update.
 */
using Product_Student;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public abstract class ScreenOrientationChangeHandlerBase : MonoBehaviour
{
    [SerializeField] RectTransform portraitRectRef;
    [SerializeField] RectTransform landscapeRectRef;

    protected RectTransform thisRect;

    public void Init()
    {
        thisRect = GetComponent<RectTransform>();
        InitialUiChange();
    }

    private void InitialUiChange()
    {
        // Only when the screen reports LandscapeLeft is the device's physical orientation mapped
        // to the matching screen orientation. Face-up, face-down and unknown device orientations
        // leave the layout alone.
        if (Equals(UtilsGeneric.GetCurrentScreenOrientation(), ScreenOrientation.LandscapeLeft))
        {
            switch (Input.deviceOrientation)
            {
                case DeviceOrientation.Portrait:
                    ChangeUiWithOrientation(ScreenOrientation.Portrait);
                    break;
                case DeviceOrientation.PortraitUpsideDown:
                    ChangeUiWithOrientation(ScreenOrientation.PortraitUpsideDown);
                    break;
                case DeviceOrientation.LandscapeLeft:
                    ChangeUiWithOrientation(ScreenOrientation.LandscapeLeft);
                    break;
                case DeviceOrientation.LandscapeRight:
                    ChangeUiWithOrientation(ScreenOrientation.LandscapeRight);
                    break;
                default:
                    break;
            }
        }
    }

    public void ChangeUiWithOrientation(ScreenOrientation screenOrientation)
    {
        if (Equals(screenOrientation, ScreenOrientation.Portrait) ||
            Equals(screenOrientation, ScreenOrientation.PortraitUpsideDown))
        {
            HandleOrientationChange(portraitRectRef, screenOrientation);
        }
        else if (Equals(screenOrientation, ScreenOrientation.LandscapeLeft) ||
            Equals(screenOrientation, ScreenOrientation.LandscapeRight))
        {
            HandleOrientationChange(landscapeRectRef, screenOrientation);
        }

        // Orientations other than the four handled skip the subclass but still force the update.
        thisRect.ForceUpdateRectTransforms();
    }

    protected abstract void HandleOrientationChange(RectTransform referenceRect, ScreenOrientation screenOrientation);
}
