using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static BaseDrawingTool;


/// <summary>
/// This class represents a single brush annotation which would draw a line after the user releases the mouse button
/// </summary>
public class TeacherBrushAnnotation : BaseAnnotation
{
    /// <summary>
    /// Extra pixels added on each side of the crop beyond the brush width, so dots at the outermost
    /// path points are not clipped.
    /// </summary>
    private const float margin = 3f;
    private Material lineMaterial;

    private float scale = 1f;
    public Color Color { get; set; }
    public float Width { get; set; }
    public RenderTexture Source { get; set; }
    public float Scale { get => scale; set => scale = value; }

    public List<Vector2> Path { get; set; }
    private List<Vector2> ogPath;
    private Vector2 ogPosition;
    private Vector2 ogSize;
    
    /// <summary>
    /// Alters the behaviour and appearence of the brush tool
    /// </summary>
    /// <param name="path">The path the user has drawn with the brush tool</param>
    /// <param name="color">The color of the brush</param>
    /// <param name="width">The width of the brush</param>
    /// <param name="source">The render texture to crop the og image from</param>
    public void Initialise(List<Vector2> path, Color color, float width, RenderTexture source, UndoRedoTool undoRedo)
    {
        UndoRedo = undoRedo;
        if (lineMaterial == null)
        {
            // The material is loaded once and kept when Initialise runs again on a redraw.
            lineMaterial = (Resources.Load("Materials/BrushLineMaterial") as Material);
        }
        LockAspectRatio = true;
        Path = path;
        Color = color;
        Width = width;
        Source = source;
        Scale = 1f;
        ReinitialiseVisual = true;
        // TeacherBrushTool.Redraw calls Initialise again after every redraw, so the cropped image
        // always follows the current Path and Width.
        Image = CropImage(Source, Path, Width);
    }
    /// <summary>
    /// Copies the other annotations data into this one
    /// </summary>
    /// <param name="baseAnno"></param>
    public override void CopySettings(BaseAnnotation baseAnno)
    {
        base.CopySettings(baseAnno);
        TeacherBrushAnnotation brushAnnotation = baseAnno as TeacherBrushAnnotation;
        Color = brushAnnotation.Color;
        Path = brushAnnotation.Path;
        ogPath = brushAnnotation.ogPath;
        ogPosition = brushAnnotation.ogPosition;
        ogSize = brushAnnotation.ogSize;

    }

    protected override void PostReinitialiseVisual()
    {
        base.PostReinitialiseVisual();
        if(ogPath == null)
        {
            // Captured only on the first visual reinitialisation, so these keep the first-drawn
            // state afterwards. The new list keeps later ScalePath edits to Path from changing
            // ogPath.
            ogPath = Path.Select(item => new Vector2(item.x, item.y)).ToList();
            ogPosition = rectTrans.anchoredPosition;
            ogSize = rectTrans.sizeDelta;
        }
    }

    protected override void OnExpensiveDragTickActions(Vector2 preDragPosition, Vector2 preDragSizeDelta)
    {
        base.OnExpensiveDragTickActions(preDragPosition, preDragSizeDelta);
        float preDragWidth = Width;
        //Adjust the line width based on how much the user resized the texture
        Width = Mathf.Clamp(Width * (rectTrans.sizeDelta.magnitude / preDragSizeDelta.magnitude), 4, 40);
        // The width from before the drag is passed on so ScalePath can tell whether clamping kept
        // Width from following the resize.
        ScalePath(preDragPosition, preDragSizeDelta, preDragWidth);
        UpdateSettingsPanel.Invoke(this);
    }

    protected override void PostDragActions(Vector2 preDragPosition, Vector2 preDragSizeDelta)
    {
        base.PostDragActions(preDragPosition, preDragSizeDelta);

        // Once the drag ends, the tool redraws the stroke and crops a fresh image from it.
        RequireRedraw.Invoke(this);
    }



    /// <summary>
    /// Crops the line from the render texture/drawing surface to keep the line stored in memory
    /// </summary>
    /// <param name="source"></param>
    /// <param name="path"></param>
    /// <param name="width"></param>
    /// <returns></returns>
    private Texture2D CropImage(RenderTexture source, List<Vector2> path, float width)
    {
        //Gets the drawing surface compensated bounds of the line 
        float left = path[0].x * Screen.width;
        // Bounds start from the first point, so the path must hold at least one point or this
        // throws.
        float right = path[0].x * Screen.width;
        float bottom = path[0].y * Screen.height;
        float top = path[0].y * Screen.height;
        foreach (Vector2 item in path)
        {
            left = Mathf.Min(left, item.x * Screen.width);
            bottom = Mathf.Min(bottom, item.y * Screen.height);
            right = Mathf.Max(right, item.x * Screen.width);
            top = Mathf.Max(top, item.y * Screen.height);
        }

        //Gets a crop rect from the bounds of the line
        annotationTextureRect = new Rect(left - (width + margin) - DrawingRect.xMin, bottom - (width + margin) - DrawingRect.yMin, right - left + ((width + margin) * 2), top - bottom + ((width + margin) * 2));
        return GenerateAnnotationRectTexture(source);
    }
    /// <summary>
    /// Scales the lines path based on how much the annotation has been resized
    /// </summary>
    /// <param name="preDragPosition"></param>
    /// <param name="preDragSizeDelta"></param>
    /// <param name="preDragBrushSize"></param>
    private void ScalePath(Vector2 preDragPosition, Vector2 preDragSizeDelta, float preDragBrushSize)
    {
        float xAxisChange = rectTrans.sizeDelta.x / preDragSizeDelta.x;
        float yAxisChange = rectTrans.sizeDelta.y / preDragSizeDelta.y;

        // A resize that changes the two axes by different ratios is undone: position and size are
        // restored and the path is left as it was.
        if(Mathf.Abs(xAxisChange - yAxisChange) > 0.001f)
        {
            rectTrans.anchoredPosition = preDragPosition;
            rectTrans.sizeDelta = preDragSizeDelta;
            return;
        }

        int pathItems = Path.Count;

        // When the clamped Width did not change by the same ratio as the rect, the factors are
        // recomputed with twice the current Width removed from each size.
        if (Mathf.Abs((xAxisChange + xAxisChange) / 2f - Width / preDragBrushSize) > 0.00001f)
        {
            xAxisChange = (rectTrans.sizeDelta.x - Width * 2) / (preDragSizeDelta.x - Width * 2);
            yAxisChange = (rectTrans.sizeDelta.y - Width * 2) / (preDragSizeDelta.y - Width * 2);
        }

        Vector2 screenSize = new Vector2(Screen.width, Screen.height);
        // Multiplying by this turns pixel coordinates back into 0..1 screen fractions.
        Vector2 scaleVector = new Vector2(1f / Screen.width, 1f / Screen.height);

        for (int i = 0; i < pathItems; i++)
        {
            //The (0-1) is UV coordinates by default, this sets them to screen pixel coordinates
            Vector2 pathPoint = Path[i];
            pathPoint.Scale(screenSize);
            //The location of the point away from the center of the object
            Vector2 pointChange = pathPoint + rectTrans.anchoredPosition - preDragPosition - rectTrans.anchoredPosition;
            Vector2 v = pointChange;
            // x scales about the anchor, while y is flipped before and after scaling so it scales
            // about a line Screen.height away.
            v.y = Screen.height - v.y;
            v.x *= xAxisChange;
            v.y *= yAxisChange;
            pointChange.x = v.x;
            pointChange.y = Screen.height - v.y;

            //Adds back in the movement of the anchor
            Vector2 postChange = rectTrans.anchoredPosition + pointChange;
            //Scales the points so it can be used to draw again. 
            postChange.Scale(scaleVector);
            Path[i] = postChange;
        }
    }

    public override JToken GetData()
    {
        return JToken.Parse("{ \"annotationUndoRedo\" : \"" + annotationUndoRedoID.ToString() + "\" ," +
        "\"ColorR\" : \"" + this.Color.r.ToString() + "\" ," +
        "\"ColorG\" : \"" + this.Color.g.ToString() + "\" ," +
        "\"ColorB\" : \"" + this.Color.b.ToString() + "\" ," +
        "\"ColorA\" : \"" + this.Color.a.ToString() + "\" ," +
        "\"Width\" : \"" + this.Width.ToString() + "\" ," +
        JsonifyVector2(this.PositionPreCanvasTeleport, "PositionPreCanvasTeleport") + "," +
        JsonifyVector2(this.ogPosition, "ogPosition") + "," +
        JsonifyVector2(this.ogSize, "ogSize") + "," +
        JsonifyVector2List(this.Path, "Path") + "," +
        JsonifyVector2List(this.ogPath, "ogPath") + "}");
    }

    public override void SetData(JToken data, bool includeUndoRedoNumber = false)
    {
        // The undo ID is overwritten only when asked, so a load can keep this annotation's own ID.
        if (includeUndoRedoNumber)
        {
            this.annotationUndoRedoID = int.Parse((data.SelectToken("$.annotationUndoRedo")).ToString());
        }
        // Every value is read back as a string written by GetData, so key names here and in
        // GetData must match.
        Color = new Color(
        float.Parse((data.SelectToken("$.ColorR")).ToString()),
        float.Parse((data.SelectToken("$.ColorG")).ToString()),
        float.Parse((data.SelectToken("$.ColorB")).ToString()),
        float.Parse((data.SelectToken("$.ColorA")).ToString()));

        Width = float.Parse((data.SelectToken("$.Width")).ToString());
        this.importedPosition = VectorifyJson(data.SelectToken("$.PositionPreCanvasTeleport"));
        this.ogPosition = VectorifyJson(data.SelectToken("$.ogPosition"));
        this.ogSize = VectorifyJson(data.SelectToken("$.ogSize"));

        Path = VectorListifyJson(data.SelectToken("$.Path"));
        // When this restores a list, PostReinitialiseVisual keeps it instead of capturing the
        // loaded Path as the original.
        ogPath = VectorListifyJson(data.SelectToken("$.ogPath"));

    }
}
