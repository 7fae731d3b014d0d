/*
 * Holds one mask annotation as a rect, a shape and an inverted flag, copies the drawn mask out of
 * the render texture into Image, and turns those values into JSON and back. Initialise has to run
 * before Inverted is assigned, because the Inverted setter passes the value to
 * invertedMaskHandler, which Initialise creates. After a drag, and after SetData, the annotation
 * raises RequireRedraw. The tool that listens to that event redraws the mask and then calls
 * Initialise again with the stored values.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using static BaseDrawingTool;

/// <summary>
/// Handles the visual representation of the mask annotation as well as storing it into memory.
/// </summary>
public class TeacherMaskAnnotation : BaseAnnotation
{

    private bool inverted;
    private InvertedMaskHandler invertedMaskHandler;

    public bool Inverted
    {
        get { return inverted; }
        // Besides storing the flag, the setter updates the inverted overlay, so it throws a null
        // reference if Initialise has not created the handler yet.
        set { inverted = value; invertedMaskHandler.SetInverted(inverted); }
    }
    public TeacherMaskTool.MaskShape CurrentShape { get; set; }
    public Rect MaskRect { get; set; }

    public void Initialise(bool isInverted, Color maskColor, TeacherMaskTool.MaskShape currentShape, RenderTexture source, UndoRedoTool undoRedo, Rect? maskRect = null)
    {
        UndoRedo = undoRedo;
        if (invertedMaskHandler == null)
        {
            invertedMaskHandler = new InvertedMaskHandler(rectTrans, maskColor);
        }

        if(maskRect == null)
        {
            // When no rect is given, this builds a square whose side equals DrawingRect.center.y,
            // centred on DrawingRect.center. With a center of (960, 540), the result is x 690, y
            // 270, 540 by 540.
            MaskRect = new Rect(DrawingRect.center.x - (DrawingRect.center.y / 2f), DrawingRect.center.y - (DrawingRect.center.y / 2f), DrawingRect.center.y, DrawingRect.center.y);
        }
        else
        {
            MaskRect = maskRect.Value;
        }
        Inverted = isInverted;
        CurrentShape = currentShape;

        // Turns MaskRect into the crop area for the texture. It flips the vertical axis against
        // Screen.height and subtracts DrawingRect's minimum corner, so the crop is measured
        // relative to the drawing surface.
        annotationTextureRect = new Rect(MaskRect.x - DrawingRect.xMin, Screen.height - MaskRect.yMax - DrawingRect.yMin, MaskRect.width, MaskRect.height);

        Image = CropImage(source);
        ReinitialiseVisual = true;
    }

    /// <summary>
    /// Copies the other annotations data into this one
    /// </summary>
    /// <param name="baseAnno"></param>
    public override void CopySettings(BaseAnnotation baseAnno)
    {
        base.CopySettings(baseAnno);
        TeacherMaskAnnotation teacherAnno = baseAnno as TeacherMaskAnnotation;
        Inverted = teacherAnno.inverted;
        CurrentShape = teacherAnno.CurrentShape;
        MaskRect = teacherAnno.MaskRect;
    }

    protected override void PostDragActions(Vector2 preDragPosition, Vector2 preDragSizeDelta)
    {
        base.PostDragActions(preDragPosition, preDragSizeDelta);
        Rect r = rectTrans.rect;
        // Rebuilds MaskRect from the resized RectTransform by adding the local rect offset to the
        // anchored position, with the vertical value negated.
        MaskRect = new Rect(r.position.x + rectTrans.anchoredPosition.x, -(rectTrans.anchoredPosition.y - r.position.y), r.size.x, r.size.y);
        RequireRedraw.Invoke(this);
    }

    /// <summary>
    /// Crops the mask from the render texture/drawing surface to keep the masked drawing in memory
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    private Texture2D CropImage(RenderTexture source)
    {
        RenderTexture.active = source;
        return GenerateAnnotationRectTexture(source);
    }

    public override JToken GetData()
    {
        // Every value is written as a string. Inverted uses bool.ToString, which bool.Parse in
        // SetData reads back, and CurrentShape is stored as its enum integer.
        return JObject.Parse("{ \"annotationUndoRedo\" : \"" + annotationUndoRedoID.ToString() + "\" ," +
        JsonifyVector2(this.PositionPreCanvasTeleport, "PositionPreCanvasTeleport") + "," +
        "\"Inverted\" : \"" + this.Inverted.ToString() + "\" ," +
        "\"CurrentShape\" : \"" + ((int)this.CurrentShape).ToString() + "\" ," +
        "\"MaskRectX\" : \"" + this.MaskRect.x.ToString() + "\" ," +
        "\"MaskRectY\" : \"" + this.MaskRect.y.ToString() + "\" ," +
        "\"MaskRectW\" : \"" + this.MaskRect.width.ToString() + "\" ," +
        "\"MaskRectH\" : \"" + this.MaskRect.height.ToString() + "\" " +
        "}");
    }

    public override void SetData(JToken data, bool includeUndoRedoNumber = false)
    {
        if (includeUndoRedoNumber)
        {
            this.annotationUndoRedoID = int.Parse((data.SelectToken("$.annotationUndoRedo")).ToString());
        }
        this.importedPosition = VectorifyJson(data.SelectToken("$.PositionPreCanvasTeleport"));
        // This assigns the field directly rather than going through the Inverted setter, so the
        // overlay handler is not touched until the redraw runs.
        inverted = bool.Parse((data.SelectToken("$.Inverted")).ToString());
        CurrentShape = (TeacherMaskTool.MaskShape)int.Parse((data.SelectToken("$.CurrentShape")).ToString());
        MaskRect = new Rect(
            float.Parse((data.SelectToken("$.MaskRectX")).ToString()),
            float.Parse((data.SelectToken("$.MaskRectY")).ToString()),
            float.Parse((data.SelectToken("$.MaskRectW")).ToString()),
            float.Parse((data.SelectToken("$.MaskRectH")).ToString()));
        // Raising RequireRedraw makes the listening tool draw the loaded rect and shape, then call
        // Initialise to refresh Image.
        RequireRedraw.Invoke(this);



    }


}
