using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the drawing of the basic line tool the teacher can use
/// </summary>
public class TeacherBrushTool : BaseDrawingTool
{
    private Color brushColor;
    private float brushSize;

    private Texture2D brushStencil;

    private Vector2 lastMousePosition;

    private bool isMouseDown = false;

    private RectTransform mouseAreaRect;

    private List<Vector2> currentPath;

    private Camera renderCamera;
    /// <summary>
    /// Pixel spacing between stencil dots along each drawn segment.
    /// </summary>
    private float brushDrawStep = 3f;

    private float pathPointCaptureDistance = 10f;

    private GameObject brushMenuRoot;
    private ColorPalette colorPallete;
    private BrushSizeSlider sizeSlider;

    //The current brush colour
    public Color BrushColor
    {
        get
        {
            return brushColor;
        }
        set
        {
            brushColor = value;
            // The brush colour at zero alpha. It is the colour Fill uses to clear the drawing
            // surface.
            transparant = new Color(brushColor.r, brushColor.g, brushColor.b, 0);
            Clear();
            TeacherBrushAnnotation teacherAnno = annotationCollectionManager.SelectedAnnotation as TeacherBrushAnnotation;
            if (teacherAnno != null && teacherAnno.Color != brushColor)
            {
                // The old colour is saved for undo first. This only happens when a brush
                // annotation is selected and its colour actually differs, so no empty undo steps
                // are made.
                undoRedo.RegisterCurrentState();
                teacherAnno.Color = brushColor;
                Redraw(teacherAnno);
            }

        }
    }
    //The brushes current size
    public float BrushSize
    {
        get
        {
            return brushSize;
        }
        set
        {
            brushSize = value;
            TeacherBrushAnnotation teacherAnno = annotationCollectionManager.SelectedAnnotation as TeacherBrushAnnotation;
            // No undo state is registered here; PressedSlider registers one when the slider is
            // pressed, so one slider drag makes one undo step.
            if (teacherAnno != null && teacherAnno.Width != brushSize)
            {
                teacherAnno.Width = brushSize;
                Redraw(teacherAnno);
            }

        }
    }


    /// <summary>
    /// Creates and initialises the class
    /// </summary>
    /// <param name="initialDrawingSurface"></param>
    /// <param name="toolsRootTransform"></param>
    /// <param name="annotationCollectionManager"></param>
    /// <param name="mouseArea"></param>
    /// <param name="undoRedoTool"></param>
    public TeacherBrushTool(RawImage initialDrawingSurface, Transform toolsRootTransform, AnnotationCollectionManager annotationCollectionManager, RectTransform mouseArea, UndoRedoTool undoRedoTool, CustomCursorIcons customCursors, GameObject brushMenuRoot,
                            ColorPalette colorPallete, BrushSizeSlider sizeSlider) : base(initialDrawingSurface, toolsRootTransform, annotationCollectionManager, undoRedoTool, customCursors)
    {
        this.colorPallete = colorPallete;
        this.sizeSlider = sizeSlider;
        this.brushMenuRoot = brushMenuRoot;
        brushStencil = (Resources.Load("Textures/brushStencil") as Texture2D);

        mouseAreaRect = mouseArea;
        // worldCamera is null on an overlay canvas; Update picks the containment check that needs
        // no camera in that case.
        renderCamera = mouseAreaRect.GetComponentInParent<Canvas>().worldCamera;
    }
    /// <summary>
    /// Registers a pre-edit state when the user clicks on the size slider
    /// </summary>
    public void PressedSlider(float value)
    {
        undoRedo.RegisterCurrentState();
    }
    public override void Open()
    {
        base.Open();
        Reset();
    }

    public override void Reactivate()
    {
        base.Reactivate();
        colorPallete.ForceColor(BrushColor);
        sizeSlider.value = BrushSize;
    }
    public override void Close()
    {
        base.Close();
        Reset();
    }

    public override void Update()
    {
        base.Update();
        if (surfaceHandler.PointerIsDown)
        {
            Vector2 mousePosition = Input.mousePosition;
            Vector2 textureRectSpaceMousePoint = mousePosition;
            // Path points are stored as 0..1 fractions of the screen; DrawLine and CropImage
            // multiply them back by the screen size.
            textureRectSpaceMousePoint.Scale(new Vector2(1 / (float)Screen.width, 1 / (float)Screen.height));
            // A press outside the mouse area never starts or extends a stroke, and a fresh click
            // there clears the selection.
            if (!(((renderCamera != null) && RectTransformUtility.RectangleContainsScreenPoint(mouseAreaRect, mousePosition, renderCamera))))
            {
                if (!((renderCamera == null) && RectTransformUtility.RectangleContainsScreenPoint(mouseAreaRect, mousePosition)))
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        annotationCollectionManager.Select(null);
                    }
                    return;
                }
                
            }

            // The first frame of a press starts a new path and hides the brush menu.
            if (!isMouseDown)
            {
                isMouseDown = true;
                currentPath = new List<Vector2>();
                currentPath.Add(textureRectSpaceMousePoint);
                lastMousePosition = textureRectSpaceMousePoint;
                Cursor.SetCursor(cursorIcons.CurrentDrawCursor, cursorIcons.drawOffset, CursorMode.Auto);
                brushMenuRoot.gameObject.SetActive(false);
            }
            if (Vector2.Distance(mousePosition, Vector2.Scale(lastMousePosition, new Vector2(Screen.width, Screen.height))) >= pathPointCaptureDistance)
            {
                currentPath.Add(textureRectSpaceMousePoint);
                RenderLine(lastMousePosition, textureRectSpaceMousePoint);
                lastMousePosition = textureRectSpaceMousePoint;
            }
        }
        else
        {
            if (isMouseDown)
            {
                Cursor.SetCursor(cursorIcons.SelectCursor, cursorIcons.selectOffset, CursorMode.Auto);
                isMouseDown = false;
                
                // A press that recorded only one point creates no annotation and just clears the
                // selection.
                if (currentPath.Count > 1)
                {
                    currentPath.Add(lastMousePosition);
                    // The state is registered before the annotation exists, so undo removes the
                    // new stroke.
                    undoRedo.RegisterCurrentState();
                    TeacherBrushAnnotation anno = annotationCollectionManager.CreateAnnotation<TeacherBrushAnnotation>();
                    anno.Initialise(currentPath, BrushColor, BrushSize, renderTarget, undoRedo);
                    anno.RequireRedraw.AddListener(Redraw);
                    // Initialise has already cropped the stroke into the annotation, so the
                    // surface can be cleared.
                    Fill(transparant);
                }
                else
                {
                    annotationCollectionManager.Select(null);
                }

            }else
            {
                // When no stroke is in progress, a press on any click surface clears the
                // selection.
                foreach (TeacherClickSurface item in clickSurfaceHandlers)
                {
                    if (item.PointerIsDown)
                    {
                        annotationCollectionManager.Select(null);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Erases the current path you are drawing
    /// </summary>
    private void Reset()
    {
        // currentPath is null until the first stroke, so it is only cleared while a stroke is in
        // progress.
        if (isMouseDown)
        {
            currentPath.Clear();
            isMouseDown = false;
        }
    }

    /// <summary>
    /// Renderes a line to the surface that the user has drawn on. Called every frame the mouse button is down
    /// </summary>
    /// <param name="p1">Point 1</param>
    /// <param name="p2">Point 2</param>
    private void RenderLine(Vector2 p1, Vector2 p2)
    {
        RenderTexture.active = renderTarget;

        GL.PushMatrix();
        // The drawing surface is going to be target of our modification, let's tell OpenGL about its dimensions
        GL.LoadPixelMatrix(DrawingRect.xMin, DrawingRect.xMax, DrawingRect.yMax, DrawingRect.yMin);

        // We are going to draw a series of points to create the illusion of a line being painted
        DrawLine(p1, p2);

        GL.PopMatrix();
        //We are done rendering our texture, reset the active render target
        RenderTexture.active = null;


    }

    /// <summary>
    /// Draws a line to the render texture
    /// </summary>
    /// <param name="p1"></param>
    /// <param name="p2"></param>
    private void DrawLine(Vector2 p1, Vector2 p2)
    {
        //Translate to pixel screen space for the draw texture function
        p1.Scale(new Vector2(Screen.width, Screen.height));
        p2.Scale(new Vector2(Screen.width, Screen.height));

        brushMaterial.color = BrushColor;
        //The distance between the two points 
        float dst = Vector2.Distance(p1, p2);
        //How far we should step each pass of the loop
        float dot = brushDrawStep / dst;
        //How far along the line we are drawing at this point 
        float currentPlace = 0;

        while (currentPlace <= 1)
        {
            //Finds the bewteen point on the line we have travelled so far
            Vector2 newPoint = Vector2.Lerp(p1, p2, currentPlace);

            //Draws a dot to match 
            Graphics.DrawTexture(new Rect(newPoint.x - BrushSize, Screen.height - (newPoint.y + BrushSize), BrushSize * 2, BrushSize * 2), brushStencil, brushMaterial);
            currentPlace += dot;
        }
    }

    /// <summary>
    /// Cancels out annotations and then redraws the annotations based on the annotation sent in
    /// </summary>
    /// <param name="annotation"></param>
    private void Redraw(BaseAnnotation annotation)
    {
        // The brushColor and brushSize fields are swapped directly rather than through the
        // properties, whose setters would register undo states and call Redraw again.
        TeacherBrushAnnotation teacherAnno = annotation as TeacherBrushAnnotation;
        //redraws just with information from annotation
        RenderTexture.active = renderTarget;

        GL.PushMatrix();
        // The drawing surface is going to be target of our modification, let's tell OpenGL about its dimensions
        GL.LoadPixelMatrix(DrawingRect.xMin, DrawingRect.xMax, DrawingRect.yMax, DrawingRect.yMin);

        //Remembers current settings
        Color pColor = BrushColor;
        float pSize = BrushSize;
        //Sets settings for the line drawer to the annotation
        brushColor = teacherAnno.Color;
        brushSize = teacherAnno.Width;

        //line drawing loop
        for (int i = 0, n = teacherAnno.Path.Count - 1; i < n; i++)
        {
            // We are going to draw a series of points to create the illusion of a line being drawn
            DrawLine(teacherAnno.Path[i], teacherAnno.Path[i + 1]);
        }

        // The image must be cropped while the render target still holds the stroke, before Fill
        // clears it.
        teacherAnno.Initialise(teacherAnno.Path, BrushColor, BrushSize, renderTarget, undoRedo);
        Fill(transparant);
        GL.PopMatrix();
        //We are done rendering our texture, reset the active render target
        RenderTexture.active = null;

        //reset brush settings
        brushColor = pColor;
        brushSize = pSize;
    }

    /// <summary>
    /// Registers an imported annotation
    /// </summary>
    /// <param name="annotation"></param>
    public override void RegisterImported(BaseAnnotation annotation)
    {
        TeacherBrushAnnotation teacherAnnotation = annotation as TeacherBrushAnnotation;
        //redraws the image on
        Redraw(annotation);

        // An imported stroke is drawn and cropped at once, then hooked up like a new stroke so
        // later drags redraw it.
        teacherAnnotation.RequireRedraw.AddListener(Redraw);
    }
}
