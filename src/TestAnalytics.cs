/*
 * A Unity MonoBehaviour component that defines an empty OnGUI callback.
 */
using UnityEngine;

public class TestAnalytics : MonoBehaviour
{
    void OnGUI()
    {
    }
}
