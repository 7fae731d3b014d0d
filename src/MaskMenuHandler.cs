/*
 * Reflects the mask tool's settings in its menu: SetType gives one of the square and circle icons
 * selectedColor and the other maskColor, and SetInverted turns the inverted icon upside down by
 * rotating it 180 degrees.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaskMenuHandler : MenuHandler
{
    [SerializeField] private Image squareImage;
    [SerializeField] private Image circleImage;
    [SerializeField] private Image invertedImage;

    [SerializeField] private Color selectedColor;
    [SerializeField] private Color maskColor;

    public void SetType(bool square)
    {
        squareImage.color = square ? selectedColor : maskColor;
        circleImage.color = square ? maskColor : selectedColor;
    }

    public void SetInverted(bool inverted)
    {
        invertedImage.rectTransform.rotation = inverted ? Quaternion.Euler(0, 0, 180f) : Quaternion.identity;
    }
}
