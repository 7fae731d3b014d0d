/*
 * Pairs a UI toggle with the screen resolution it stands for.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResolutionData
{
  public Toggle toggleButton;
  public Resolution resolution;

  public ResolutionData(Toggle toggleButton, Resolution resolution)
  {
    this.toggleButton = toggleButton;
    this.resolution = resolution;
  }
}
