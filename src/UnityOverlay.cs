/*
 * Exposes IsInitalised and IsShowing flags that only this class can set. Every method body here is
 * empty, so calling them changes nothing and both flags stay false.
 */
using UnityEngine;

public class UnityOverlay : MonoBehaviour
{
    public bool IsInitalised { get; private set; }

    public bool IsShowing { get; private set; }

    protected void Awake()
    {
    }

    protected void Start()
    {
    }

    protected void OnDestroy()
    {
    }

    public void Clear()
    {
    }

    public void Show()
    {
    }

    public void Hide()
    {
    }

    public void AddCamera(Camera camera)
    {
    }

    public void RemoveCamera(Camera camera)
    {
    }

    private void UpdateCameras()
    {
    }

    private void HandleInitComplete()
    {
    }
}
