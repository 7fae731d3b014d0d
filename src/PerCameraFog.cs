using UnityEngine;

//  By default, fog applies to every camera
//  If we want to override fog only for a specific camera (TextFont.CensoredBar)
//  we'll need to keep track of the value across the rendering pipeline
public class PerCameraFog : MonoBehaviour
{
  //  Cache values for camera override right before camera rendering
  private bool fog;
  private Color fogColor;
  private float fogStart;
  private float fogEnd;

  //  Cache values for global result after camera rendering
  private bool previousFog;
  private Color previousFogColor;
  private float previousFogStart;
  private float previousFogEnd;

  /// <summary>
  /// The values take effect the next time this camera renders.
  /// </summary>
  public void SetValues(bool fog, Color fogColor, float fogStart, float fogEnd)
  {
    this.fog = fog;
    this.fogColor = fogColor;
    this.fogStart = fogStart;
    this.fogEnd = fogEnd;
  }

  /// <summary>
  /// Unity only calls OnPreRender and OnPostRender on scripts attached to a camera. Here the global
  /// fog is saved, then this camera's values are applied.
  /// </summary>
  void OnPreRender()
  {
    previousFog = RenderSettings.fog;
    previousFogColor = RenderSettings.fogColor;
    previousFogStart = RenderSettings.fogStartDistance;
    previousFogEnd = RenderSettings.fogEndDistance;

    RenderSettings.fog = fog;
    RenderSettings.fogColor = fogColor;
    RenderSettings.fogStartDistance = fogStart;
    RenderSettings.fogEndDistance = fogEnd;
  }

  /// <summary>
  /// Restores the saved fog so cameras that render afterwards see the global values again.
  /// </summary>
  void OnPostRender()
  {
    RenderSettings.fog = previousFog;
    RenderSettings.fogColor = previousFogColor;
    RenderSettings.fogStartDistance = previousFogStart;
    RenderSettings.fogEndDistance = previousFogEnd;
  }
}
