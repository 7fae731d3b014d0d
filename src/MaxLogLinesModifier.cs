using Opencoding.LogHistory;
using UnityEngine;

/// <summary>
/// Sets the console log history's item limit once, at Start, from MaxLines.
/// </summary>
public class MaxLogLinesModifier : MonoBehaviour
{
    public int MaxLines;

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("Changing max console log lines to " + MaxLines.ToString());
        LogHistory.Instance.ItemLimit = MaxLines;
    }
}
