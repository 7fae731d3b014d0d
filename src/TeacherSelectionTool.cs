using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles any actions needed for the selection tool (Tool for selecting existing annotations on the canvas)
/// </summary>
public class TeacherSelectionTool : ITeacherTool
{
    //References to needed components, passed in during initialisation
    private AnnotationCollectionManager annotationCollectionManager;
    private TeacherBrushSurface surfaceHandler;
    private GameObject brushMenuRoot;

    public TeacherSelectionTool(AnnotationCollectionManager annotationCollectionManager, RawImage initialDrawingSurface, GameObject brushMenuRoot)
    {
        this.brushMenuRoot = brushMenuRoot;
        this.annotationCollectionManager = annotationCollectionManager;
        surfaceHandler = initialDrawingSurface.GetComponent<TeacherBrushSurface>();
    }

    public void Open()
    {
        //Do nothing; the master update will handle selecting existing annotations
    }
    //Do nothing
    public void Resize() { }


    public void Update()
    {
        // GetMouseButtonDown limits this to the first frame of a press, so holding does not keep
        // clearing the selection.
        if (surfaceHandler.PointerIsDown)
        {
            if (Input.GetMouseButtonDown(0))
            {
                annotationCollectionManager.Select(null);
                brushMenuRoot.gameObject.SetActive(false);
            }
        }
    }

    //Do nothing
    public void Close() { }
    //Do nothing
    public void Reactivate() { }
}
