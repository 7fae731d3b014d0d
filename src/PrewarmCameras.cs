/*
 * Disables the listed cameras for the first frame and re-enables them on the next, because Start
 * is a coroutine that yields once.
 */
using System.Collections;
using UnityEngine;

public class PrewarmCameras : MonoBehaviour
{
  [SerializeField]
  private Camera[] cameras;

  private IEnumerator Start()
  {
    foreach(Camera camera in cameras)
    {
      camera.enabled = false;
    }

    yield return null;

    foreach(Camera camera in cameras)
    {
      camera.enabled = true;
    }
  }
}
