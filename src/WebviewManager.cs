/*
 * Holds a static auto-rotation flag and a helper that measures a RectTransform in pixels. The
 * interaction and keyboard methods have empty bodies, so Awake's call does nothing.
 */
using TORLAVAN.View;
using UnityEngine;

public class WebviewManager : MonoBehaviour
{
    public static bool IsAutoRotationEnabled { get; private set; }

    private void Awake()
    {
        MakeUIInteractable();
    }

    public static void MakeUIInteractable()
    {
    }

    public static void MakeWebviewInteractable()
    {
    }

    public static void MakeBothInteractable(int hudHeightBottom = 0, int hudHeightTop = 0)
    {
    }

    private void SetMask()
    {
    }

    /// <summary>
    /// Treats the world-corner bounds as screen pixels and flips y to a top-left origin, rounding
    /// outward. With screen height 1080 and bounds (10.4,100.2)-(210.6,300.7), the result is x 10,
    /// y 779, w 201, h 201.
    /// </summary>
    private void GetRect(RectTransform transform, out int x, out int y, out int w, out int h)
    {
        Bounds rectTransformBounds = GetRectTransformBounds(transform);
        x = Mathf.FloorToInt(rectTransformBounds.min.x);
        y = Screen.height - Mathf.CeilToInt(rectTransformBounds.max.y);
        w = Mathf.CeilToInt(rectTransformBounds.max.x) - Mathf.FloorToInt(rectTransformBounds.min.x);
        h = Mathf.CeilToInt(rectTransformBounds.max.y) - Mathf.FloorToInt(rectTransformBounds.min.y);
    }

    private Bounds GetRectTransformBounds(RectTransform transform)
    {
        Vector3[] corners = new Vector3[4];
        transform.GetWorldCorners(corners);
        Bounds bounds = new Bounds(corners[0], Vector3.zero);
        for (int index = 1; index < 4; ++index)
            bounds.Encapsulate(corners[index]);
        return bounds;
    }

    public static void SetAutoRotation(bool IsInteractable)
    {
        // The flag is set to false whatever the argument.
        WebviewManager.IsAutoRotationEnabled = false;
    }

    public static void SetKeyBoardDeactive()
    {
    }
}
