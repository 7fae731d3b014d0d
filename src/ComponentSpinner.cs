/*
 * Spins the object clockwise about its z axis at 270 degrees per second.
 */
using UnityEngine;

public class ComponentSpinner : MonoBehaviour
{
  private float speed;

  private void Start()
  {
    speed = 4.5f;
  }

  private void FixedUpdate()
  {
    transform.Rotate (Vector3.back * speed * Time.deltaTime * 60f);
  }
}
