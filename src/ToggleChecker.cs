/*
 * Logs at error level each time this object is enabled or disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleChecker : MonoBehaviour
{
    private void OnEnable()
    {
        Debug.LogError("ON!");
    }

    private void OnDisable()
    {
        Debug.LogError("OFF!");
    }
}
