/*
 * Maps a point in a RectTransform's local space to screen pixels through a given camera, going via
 * world space.
 */
using UnityEngine;
using UnityEngine.UI;

public static class RectTransformExtensions 
{
  public static Vector3 TransformPointFromRectTransformToScreenSpace( this RectTransform transform, Camera cameraToTransformTo, Vector3 point)
  {
      Vector3 localSpacePoint = transform.TransformPoint( point );
      return cameraToTransformTo.WorldToScreenPoint( localSpacePoint );
  }
}
