using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Watches what the teacher is doing with the drawing surface and tracks to see if the user is currently using it
/// </summary>
public class TeacherBrushSurface : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        // Tools poll this each frame. It stays true from the press on this object's graphic until
        // the matching pointer-up.
        PointerIsDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        PointerIsDown = false;
    }

    /// <summary>
    /// Is the teacher clicking on the drawing surface or not
    /// </summary>
    public bool PointerIsDown { get; private set; } = false;

}
