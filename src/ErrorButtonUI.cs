/*
 * Holds one button layout's labels and buttons; Cleanup strips every listener from those buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorButtonUI : MonoBehaviour
{
    public Text[] buttonTexts;
    public Button[] buttons;

    public void Cleanup()
    {
        foreach (Button button in buttons)
        {
            button.onClick.RemoveAllListeners();
        }
    }
}
