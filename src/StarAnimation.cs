/*
 * Cycles each renderer's _TintColor through a gradient. Each starts at a random point and wraps to
 * the start after passing 1.
 */
using UnityEngine;

public class StarAnimation : MonoBehaviour
{
  [SerializeField]
  private MeshRenderer[] meshRenderers;
  [SerializeField]
  private Gradient gradient;
  [SerializeField]
  private float speed = 2.0f;

  private float[] durations;

  protected void Awake()
  {
    durations = new float[meshRenderers.Length];
    for (int i = 0; i < durations.Length; i++)
    {
      durations[i] = UnityEngine.Random.Range(0f, 1f);
    }
  } 

  protected void Update()
  {
    for (var i = 0; i < meshRenderers.Length; i++)
    {
      // Renderer.material gives each renderer its own material instance, so each one is tinted on
      // its own.
      meshRenderers[i].material.SetColor("_TintColor", gradient.Evaluate(durations[i]));
      durations[i] += speed * Time.deltaTime;

      // With a speed of 2, a cycle lasts about half a second; the value resets to 0 without
      // carrying over the excess.
      if (durations[i] > 1.0f)
      {
        durations[i] = 0.0f;
      }
    }
  }
}
