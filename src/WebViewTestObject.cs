/*
 * Takes a web-view style setup, keeping only the width and height and ignoring the callbacks and
 * flags. It logs positioning calls and draws a labelled box of that size in OnGUI.
 */
using UnityEngine;

public class WebViewTestObject
{
    private Rect rect;
    private int Width;
    private int Height;

    public void Init(
        int width,
        int height,
        System.Action<string> cb = null,
        bool transparent = false,
        string ua = "",
        System.Action<string> err = null,
        System.Action<string> ld = null,
        bool enableWKWebView = false)
    {
        this.Width = width;
        this.Height = height;
        this.rect = new Rect(0.0f, 0.0f, this.Width, this.Height);
    }

    public void SetCenterPositionWithScale(Vector2 center, Vector2 scale)
    {
        Debug.Log("Center: " + ((int) center.x).ToString() + " " + ((int) center.y).ToString() + " " + ((int) scale.x).ToString() + " " + ((int) scale.y).ToString());
    }

    public void SetMargins(int left, int top, int right, int bottom)
    {
        Debug.Log("Center: " + left.ToString() + " " + top.ToString() + " " + right.ToString() + " " + bottom.ToString());
    }

    public void SetInteractionRect(int left, int top, int right, int bottom)
    {
        // Right and bottom are logged as far edges: a width of 800 with right 100 logs 700.
        Debug.Log("Interaction Rect " + left.ToString() + " " + top.ToString() + " " + (this.Width - right).ToString() + " " + (this.Height - bottom).ToString());
    }

    public void OnGUI()
    {
        Vector3 mousePosition = Input.mousePosition;
        Matrix4x4 matrix = GUI.matrix;
        // Flips the y axis about the box height and restores the previous matrix afterwards. With
        // height 600, a point at y 0 maps to 600, so the box covers the same area but is drawn
        // upside down.
        GUI.matrix = Matrix4x4.TRS(new Vector3(0.0f, this.Height, 0.0f), Quaternion.identity, new Vector3(1f, -1f, 1f));
        GUI.Box(this.rect, "HALLO");
        GUI.matrix = matrix;
    }
}
