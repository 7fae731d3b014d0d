/*
 * Rotates the object by rotationIncrement degrees every frame in local space; the default turns -1
 * degree about z per frame.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour {
  public Vector3 rotationIncrement = new Vector3(0f, 0f, -1f);
  
  void Update () 
  {
    transform.Rotate(rotationIncrement);    
  }
}
