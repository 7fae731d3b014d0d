/*
 * Slider whose pointer down and pointer up events pass on the current value; on release it also
 * reports the value to analytics as a rounded percentage of its range.
 */
using Analytics;
using UnityEngine;
using UnityEngine.UI;

public class BrushSizeSlider : Slider
{
    public void Initialise(float min, float max, float current)
    {
        // The range is set before the value because Slider clamps value to the current min and
        // max.
        minValue = min;
        maxValue = max;
        value = current;
    }

    public SliderEvent OnPointerDownEvent = new SliderEvent();
    public SliderEvent OnPointerUpEvent = new SliderEvent();


    public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Execute handle method
        base.OnPointerDown(eventData);

        OnPointerDownEvent.Invoke(value);
    }

    public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Execute handle method
        base.OnPointerUp(eventData);

        OnPointerUpEvent.Invoke(value);

        int value100 = ScaleFloatToPrecentage(value,minValue,maxValue);
        AnalyticsTrackerProxy.instance.RegisterButtonClick("PenStrokeSize", value100, value100.ToString(), false);
    }

    int ScaleFloatToPrecentage(float value, float minValue, float maxValue)
    {
        // E.g. min 1, max 21, value 6 gives (5 / 20) * 100 = 25.
        return Mathf.RoundToInt((value - minValue) / (maxValue - minValue) * 100f);
    }
}
