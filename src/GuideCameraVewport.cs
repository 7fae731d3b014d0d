/*
 * Sets this camera's viewport to a left-hand strip and registers it with the overlay object found
 * by name, removing it on destroy.
 */
using UnityEngine;

public class GuideCameraVewport : MonoBehaviour
{
    private Camera viewportCamera;

    [SerializeField]
    private float widthPercentageOniPad = 0.3f;

    //Gets the camera component on the gameobject.
    void Start()
    {
        viewportCamera = GetComponent<Camera>();

        float aspect = (viewportCamera.aspect);
        // Width scales from a 4:3 base: 0.3 at 4:3 and about 0.4 at 16:9.
        float width = widthPercentageOniPad * aspect / (1.333333f);

        Rect r = new Rect(0f, 0f, width, 1f);
        viewportCamera.rect = r;

        GameObject.Find("UnityOverlay").GetComponent<UnityOverlay>().AddCamera(viewportCamera);
    }

    void OnDestroy()
    {
        GameObject unityOverlay = GameObject.Find("UnityOverlay");

        // Both checks let destruction finish when the overlay object or its component no longer
        // exists.
        if (unityOverlay)
        {
            UnityOverlay overlay = unityOverlay.GetComponent<UnityOverlay>();

            if (overlay)
            {
                overlay.RemoveCamera(viewportCamera);
            }
        }

    }
}
