using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main logic for the mask drawing tool
/// </summary>
public class TeacherMaskTool : BaseDrawingTool
{
    /// <summary>
    /// The possible shapes for the mask
    /// </summary>
    public enum MaskShape
    {
        /// <summary>
        /// Saved data stores these as ints, so reordering them changes what loaded masks become.
        /// </summary>
        Square, Circle
    };

    private MaskShape currentShape = MaskShape.Square;
    private bool inverted = false;
    private Color maskColor;
    private Texture2D squareStencil;
    private Texture2D circleStencil;

    //Current shape of the mask
    public MaskShape CurrentShape
    {
        get { return currentShape; }
        set
        {
            currentShape = value;
            if (maskAnnotation != null && maskAnnotation.CurrentShape != currentShape)
            {
                // The old shape is saved for undo only when a mask exists and its shape actually
                // changes.
                undoRedo.RegisterCurrentState();
                maskAnnotation.CurrentShape = currentShape;
                Redraw(maskAnnotation);
            }
            
            // The menu is updated even when there is no mask annotation.
            menuMaskHandler.SetType(currentShape == MaskShape.Square);
        }
    }
    //If the image being masked is inverted or not
    public bool Inverted
    {
        get
        {
            return inverted;
        }
        set
        {
            inverted = value;
            if (maskAnnotation != null && maskAnnotation.Inverted != inverted)
            {
                undoRedo.RegisterCurrentState();
                // No Redraw is needed, because the annotation's own setter updates its inverted
                // handler.
                maskAnnotation.Inverted = inverted;
            }
            
            menuMaskHandler.SetInverted(inverted);
        }
    }

    private MaskMenuHandler menuMaskHandler;
    private TeacherMaskAnnotation maskAnnotation;


    /// <summary>
    /// Initialises the class
    /// </summary>
    /// <param name="initialDrawingSurface"></param>
    /// <param name="toolsRootTransform"></param>
    /// <param name="annotationCollectionManager"></param>
    /// <param name="undoRedoTool"></param>
    public TeacherMaskTool(RawImage initialDrawingSurface, Transform toolsRootTransform, AnnotationCollectionManager annotationCollectionManager, UndoRedoTool undoRedoTool, MaskMenuHandler menuMaskHandler, CustomCursorIcons cursorIcons) : base(initialDrawingSurface, toolsRootTransform, annotationCollectionManager, undoRedoTool, cursorIcons)
    {
        this.menuMaskHandler = menuMaskHandler;
        // A 1x1 white texture, stretched to the mask rect, draws the square shape.
        squareStencil = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        squareStencil.SetPixel(0, 0, Color.white);
        squareStencil.Apply();
        maskColor = new Color(0.2f, 0.2f, 0.2f, 1);
        circleStencil = Resources.Load("Textures/maskStencil") as Texture2D;
    }
    /// <summary>
    /// Enables the mask drawing surface
    /// </summary>
    public override void Open()
    {
        Startup();
        base.Open();
    }

    public override void Update()
    {
        base.Update();
    }

    public override void Reactivate()
    {
        base.Reactivate();
        // A mask is only set up on reactivation when this tool does not hold one yet.
        if(maskAnnotation == null)
        {
            Startup();
        }
    }

    private void Startup()
    {
        // The state is registered even when an existing mask is reused; at most one mask is
        // created.
        undoRedo.RegisterCurrentState();

        maskAnnotation = annotationCollectionManager.GetAnnotation<TeacherMaskAnnotation>();
        if (maskAnnotation == null)
        {
            maskAnnotation = annotationCollectionManager.CreateAnnotation<TeacherMaskAnnotation>();
            maskAnnotation.Initialise(Inverted, maskColor, CurrentShape, renderTarget, undoRedo);
            Redraw(maskAnnotation);
            maskAnnotation.RequireRedraw.AddListener(Redraw);
        }
    }

    /// <summary>
    /// Cancels out annotations and then redraws the annotations based on the annotation sent in
    /// </summary>
    /// <param name="annotation"></param>
    private void Redraw(BaseAnnotation annotation)
    {
        // The fields are swapped rather than the properties, whose setters would register undo,
        // redraw again and update the menu.
        TeacherMaskAnnotation maskAnnotation = annotation as TeacherMaskAnnotation;
        //Saves current properties for this class
        MaskShape previousShape = CurrentShape;
        bool previousInverted = Inverted;
        //sets the properties of the class to redraw
        inverted = maskAnnotation.Inverted;
        currentShape = maskAnnotation.CurrentShape;
        DrawMask(maskAnnotation.MaskRect);
        // The image is cropped from the freshly drawn mask before Fill clears the surface.
        maskAnnotation.Initialise(maskAnnotation.Inverted, maskColor, maskAnnotation.CurrentShape, renderTarget, undoRedo, maskAnnotation.MaskRect);
        //Sets the properties back to normal
        currentShape = previousShape;
        inverted = previousInverted;
        Fill(transparant);
    }

    /// <summary>
    /// Redraws the mask onto the render texture
    /// </summary>
    /// <param name="maskRect">The rect to render the mask within</param>
    private void DrawMask(Rect maskRect)
    {
        //Preperations to start drawing to the render texture/texture
        RenderTexture.active = renderTarget;
        GL.PushMatrix();
        GL.LoadPixelMatrix(DrawingRect.xMin, DrawingRect.xMax, DrawingRect.yMax, DrawingRect.yMin);

        //Fill the texture with the colour
        Fill(transparant);
        brushMaterial.color = maskColor;
        //Instead of drawing a 1*1 for the mask, one is used as it fills in the bottom right hand corner
        Graphics.DrawTexture(new Rect(maskRect.x - 1, maskRect.y - 1, maskRect.width+2, maskRect.height+2), CurrentShape == MaskShape.Circle ? circleStencil : squareStencil, brushMaterial);

        //Stop drawing to the render texture 
        GL.PopMatrix();
        RenderTexture.active = null;
    }

    /// <summary>
    /// Registers the imported annotation
    /// </summary>
    public override void RegisterImported(BaseAnnotation annotation)
    {
        maskAnnotation = annotation as TeacherMaskAnnotation;
        // Initialise must run before Redraw so the annotation has its inverted handler.
        maskAnnotation.Initialise(maskAnnotation.Inverted, maskColor, maskAnnotation.CurrentShape, renderTarget, undoRedo, maskAnnotation.MaskRect);

        Redraw(annotation);
        annotation.RequireRedraw.AddListener(Redraw);
    }
}
