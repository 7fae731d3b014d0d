using TORLAVAN.Model;
using UnityEngine;

public class InitialiseMainSceneCamera : MonoBehaviour
{

    [SerializeField]
    private Canvas canvas;

    void Start()
    {
        // The canvas renders through DisplayProxy's screen camera at its scale.
        canvas.worldCamera = DisplayProxy.instance.ScreenCamera;
        canvas.scaleFactor = DisplayProxy.instance.Scale;


        PlayerPrefs.DeleteKey("LoggedInAsStudent"); //Clear LoggedInAsStudent to ensure we don't fast track to the counting out.
    }

}
