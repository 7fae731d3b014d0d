using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each frame, sets cameraToChange's viewport to the screen area that rectTransformToUse covers as
/// seen through cameraUI.
/// </summary>
public class MatchCameraViewportToRectTransform : MonoBehaviour
{
  [SerializeField]
  private Camera cameraToChange;

  [SerializeField]
  private Camera cameraUI;

  [SerializeField]
  private RectTransform rectTransformToUse;

  void Update()
  {
    Rect rect = rectTransformToUse.rect;

    //Get the bounds of the rect ready to be transformed
    Vector3 minPoint = rect.min;
    Vector3 maxPoint = rect.max;

    //Transform the points
    Vector3 screenMin = rectTransformToUse.TransformPointFromRectTransformToScreenSpace( cameraUI, minPoint );
    Vector3 screenMax = rectTransformToUse.TransformPointFromRectTransformToScreenSpace(cameraUI, maxPoint);

    //Get the viewport points
    Vector3 viewportMin = cameraUI.ScreenToViewportPoint(screenMin);
    Vector3 viewportMax = cameraUI.ScreenToViewportPoint(screenMax);

    //Build the new rect
    Rect viewportRect = new Rect(viewportMin.x, viewportMin.y, viewportMax.x - viewportMin.x, viewportMax.y - viewportMin.y);

    //Assign the new rect
    cameraToChange.rect = viewportRect;
  }
}
