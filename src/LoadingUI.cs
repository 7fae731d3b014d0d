/*
 * Shows a loading bar and percentage that move toward a target progress by at most 50 normalised
 * units per second, so they catch up within a frame or two. The target is clamped to 0 to 1 and,
 * by default, never goes down.
 */
using TORLAVAN.Teacher;
using UnityEngine;
using UnityEngine.UI;

public class LoadingUI : MonoBehaviour
{
  [Header("Components")]
  [SerializeField]
  private RectTransform _containerProgress;
  [SerializeField]
  private Text _textProgress;

  public float Progress
  {
    get
    {
      return this.progress;
    }
    set
    {
      this.SetProgress(Mathf.Clamp(value, 0, 1f));
    }
  }

  private float progress;
  private float visualProgress;

  public void Awake()
  {
    this.SetProgress(0);
  }

  /// <summary>
  /// The target only rises unless allowLowerValues is true, e.g. 0.6 and then 0.4 keeps 0.6.
  /// </summary>
  public void SetProgress(float normalised, bool allowLowerValues = false)
  {
    normalised = Mathf.Clamp(normalised, 0f, 1f);
    if (normalised >= this.progress || allowLowerValues)
    {
      this.progress = normalised;
    }
  }

  private void Update()
  {
    this.visualProgress = Mathf.MoveTowards(this.visualProgress, this.progress, 50.0f * Time.deltaTime);

    // Rounds up, so 0.001 shows as 1%.
    this._textProgress.text = Mathf.CeilToInt(this.visualProgress * 100f).ToString() + "%";

    // The right anchor maps 0 to 1 onto 0.13 to 1, so an empty bar still shows a stub.
    this._containerProgress.anchorMax = new Vector2(Mathf.Lerp(0.13f, 1f, this.visualProgress), 1f);
  }
}
