/*
 * Sizes two bars as fractions of totalDuration: red marks the final 10 seconds, capped at 1, and
 * white marks the time remaining. For example, 30 s total with 15 s left gives red 0.33 and white
 * 0.5.
 */
using UnityEngine;

public class TimerVisual : MonoBehaviour
{
    [Header("Visual colors")]
    [SerializeField]
    RectTransform visualRed = null;
    [SerializeField]
    RectTransform visualWhite = null;

    public void UpdateVisualTimer(float totalDuration, System.TimeSpan remaining)
    {
        // Display the white timebar
        float seconds = (float) remaining.TotalSeconds;

        //Get percentage of 10s remaining scaled [0..1]
        float visualRedAmount = Mathf.Clamp(10.0f / totalDuration, 0f, 1f);
        visualRed.localScale = new Vector2(visualRedAmount, 1);

        float visualWhiteAmount = seconds / totalDuration;
        visualWhite.localScale = new Vector2(visualWhiteAmount, 1);
    }
}
