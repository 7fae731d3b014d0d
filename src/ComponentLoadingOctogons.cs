/*
 * Animates each child RectTransform as a spinning shape whose size pulses between 5 and 35, each
 * with its own random phase. Time advances by a fixed step per frame rather than by real elapsed
 * time.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComponentLoadingOctogons : MonoBehaviour
{
  private float maxSize = 35.0f;
  private float minSize = 5.0f;

  private Dictionary<RectTransform, float> octagonCollection;
  private Vector3 rotation;
  private float lockedFrameDelta;
  private float t;

  protected void Start()
  {
    // A target frame rate of zero or below falls back to 60, so each frame adds 6 degrees and 1/60
    // to t: one turn and one grow or shrink per second at that rate.
    var maxFrame = (Application.targetFrameRate <= 0) ? 60 : Application.targetFrameRate;

    octagonCollection = new Dictionary<RectTransform, float>();
    rotation = new Vector3(0f, 0f, 360f / maxFrame);
    lockedFrameDelta = 1f / maxFrame;

    //  Get all the octagons of this component
    var components = new List<RectTransform>(gameObject.GetComponentsInChildren<RectTransform>());
    // GetComponentsInChildren includes this object itself; removing it leaves only the children.
    components.Remove(GetComponent<RectTransform>());

    foreach (var component in components)
    {
      octagonCollection.Add(component, Random.Range(0f, 1f));
    }
  }

  protected void Update()
  {
    t += lockedFrameDelta;

    foreach (var octogonKeyValue in octagonCollection)
    {
      var octogon = octogonKeyValue.Key; 
      octogon.Rotate(rotation);
      // PingPong folds t plus the phase into 0 to 1 and back, and SmoothStep eases that into 5 to
      // 35, e.g. 0.7 gives about 28.5.
      var s = Mathf.SmoothStep(minSize, maxSize, Mathf.PingPong(t + octogonKeyValue.Value, 1f));
      octogon.sizeDelta = new Vector2(s, s);
    }
  }
}
