using System;
using UnityEngine;

/// <summary>
/// Handles the repositioning of a menu based on a given point
/// </summary>
public class MenuHandler : MonoBehaviour
{
    [SerializeField]
    private RectTransform buttonAnchor;

    /// <summary>
    /// Updates the menus position
    /// </summary>
    protected void Start()
    {
        // The menu is snapped onto the anchor before RepositionedEvent fires, so listeners see the
        // final position.
        GetComponent<RectTransform>().position = buttonAnchor.position;
        RepositionedEvent();
    }

    /// <summary>
    /// Is called when the menu is opened
    /// </summary>
    public event Action RepositionedEvent = delegate { };
}
