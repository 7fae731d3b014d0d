/*
 * Keeps the camera turned toward a target on the horizontal plane, and lets the mouse wheel move
 * it along the flat line to the target.
 */
using UnityEngine;

public class CameraTrack : MonoBehaviour {

  public Transform target;

  void Update () {
    if (target != null && Input.GetAxis("Mouse ScrollWheel") != 0 && enabled) 
    {
      var diff = target.transform.position - transform.position;
      diff.y = 0;
      // Each scroll frame moves a tenth of the horizontal gap, e.g. 20 units away becomes 18 after
      // one step with the wheel negative, which moves closer.
      diff = diff / 10.0f;
      if (Input.GetAxis("Mouse ScrollWheel") < 0)
      {
        transform.position = transform.position + diff;
      }
      if (Input.GetAxis("Mouse ScrollWheel") > 0)
      {
        transform.position = transform.position - diff;
      }
    }
  }

  void LateUpdate() {
    if (target != null && enabled)
    {
      var localTarget = transform.InverseTransformPoint(target.position);
      var angle = Mathf.Atan2(localTarget.x, localTarget.z) * Mathf.Rad2Deg;
      // Yaw only: the angle is the target's bearing in the camera's local frame, so one rotation
      // aims straight at it horizontally.
      transform.Rotate(0, angle, 0);
    }
  }
}
