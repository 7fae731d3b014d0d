using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This serves as a base class for different drawing tools, it will facilitate the drawing surface, 
/// </summary>
public abstract class BaseDrawingTool : ITeacherTool
{
    protected RawImage surface;
    protected Color transparant;

    protected Texture2D fillBrush;

    protected Material brushMaterial;
    protected Material fillMaterial;

    protected TeacherBrushSurface surfaceHandler;
    protected TeacherClickSurface[] clickSurfaceHandlers;

    protected RenderTexture renderTarget;
    protected Transform annotationParent;
    protected AnnotationCollectionManager annotationCollectionManager;

    protected CustomCursorIcons cursorIcons;
    protected UndoRedoTool undoRedo;

    protected bool isActivated;

    /// <summary>
    /// Gets the drawable rect inside the canvas (canvas - toolbar).
    /// </summary>
    public static Rect DrawingRect { get; private set; }

    /// <summary>
    /// DrawingRect is static, so every tool and annotation sees the rect set by the latest
    /// constructor or Resize.
    /// </summary>
    public BaseDrawingTool(RawImage initialDrawingSurface, Transform toolsRootTransform, AnnotationCollectionManager annotationCollectionManager, UndoRedoTool undoRedoTool, CustomCursorIcons cursorIcons)
    {
        this.annotationCollectionManager = annotationCollectionManager;
        this.annotationParent = toolsRootTransform;
        this.cursorIcons = cursorIcons;
        annotationCollectionManager.CustomCursors = cursorIcons;

        undoRedo = undoRedoTool;

        surface = initialDrawingSurface;

        // Make it the same size as annotationparent
        DrawingRect = toolsRootTransform.GetComponent<RectTransform>().rect;
        RectTransform surfaceRectTrans = surface.GetComponent<RectTransform>();

        // Shifts the pivot-relative rect into screen pixels; on 1920 wide with x -960, x becomes
        // 0.
        DrawingRect = new Rect(Screen.width / 2 + DrawingRect.x, Screen.height / 2 + DrawingRect.y, Screen.width, surfaceRectTrans.rect.height);


        transparant = new Color(0, 0, 0, 0);

        // Materials are used to replace shaders and create certain effects
        brushMaterial = Resources.Load("Materials/BrushMaterial") as Material;
        fillMaterial = Resources.Load("Materials/FillMaterial") as Material;

        fillBrush = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        fillBrush.SetPixel(0, 0, Color.white);
        fillBrush.Apply();

        // A render target represents a texture object on which you can draw to during runtime.
        Debug.Log("SupportRenderTextureFromat   " + (int) RenderTextureFormat.Depth + " : " + SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32));
        // The render target takes DrawingRect's size, so DrawingRect must be set first.
        renderTarget = new RenderTexture((int)DrawingRect.width, (int)DrawingRect.height, 16, RenderTextureFormat.ARGB32);
        renderTarget.isPowerOfTwo = false;
        renderTarget.useMipMap = false;
        renderTarget.Create();
       
        // Make drawing surface listen to brush strokes
        surfaceHandler = surface.GetComponent<TeacherBrushSurface>();

        // Now the image doesn't interfere with individually drawn annotations
        clickSurfaceHandlers = surface.transform.root.GetComponentsInChildren<TeacherClickSurface>(true).ToArray();

    }

    public virtual void Open()
    {
       
        // The target is made active and cleared to transparent before it is shown on the surface.
        RenderTexture.active = renderTarget;
        Fill(transparant);

        // #solidtool #toolagnostic -> color of surface is white now, so invisible at start
        surface.color = Color.white;
        surface.texture = renderTarget;

        Cursor.SetCursor(cursorIcons.SelectCursor, cursorIcons.selectOffset, CursorMode.Auto);
        isActivated = true;
    }

    public virtual void Resize()
    {
        // Make it the same size as annotationparent
        DrawingRect = annotationParent.GetComponent<RectTransform>().rect;
        RectTransform surfaceRectTrans = surface.GetComponent<RectTransform>();
        // Unlike the constructor, width here comes from the surface rather than the screen.
        DrawingRect = new Rect(Screen.width / 2 + DrawingRect.x, Screen.height / 2 + DrawingRect.y, surfaceRectTrans.rect.width, surfaceRectTrans.rect.height);

        // A new render texture is created each time the toolbar changes and the screen resizes.
        RenderTexture previousTarget = renderTarget;
        renderTarget = new RenderTexture((int)DrawingRect.width, (int)DrawingRect.height, 16, RenderTextureFormat.ARGB32);
        renderTarget.isPowerOfTwo = false;
        renderTarget.useMipMap = false;
        renderTarget.Create();

        // Close then Open binds the new target to the surface; Reactivate lets a subclass restore
        // its own state.
        if (isActivated)
        {
            Close();
            Open();
            Reactivate();
        }

        if (previousTarget != null)
        {
            previousTarget.Release();
            Object.Destroy(previousTarget);
        }
    }

    public virtual void Update()
    {

    }

    /// <summary>
    /// Close this object
    /// </summary>
    public virtual void Close()
    {
        // Cleared before being detached, so a later Open starts blank.
        Fill(transparant);

        // #solidtool #toolagnostic: Invisible the drawable surface.
        surface.color = transparant;
        surface.texture = null;

        RenderTexture.active = null;

        // Closing a tool also deselects any annotation.
        annotationCollectionManager.Select(null);

        isActivated = false;
    }

    public virtual void Reactivate()
    {

    }

    /// <summary>
    /// Clear the written pixel.
    /// </summary>
    public void Clear()
    {
        Fill(transparant);
    }

    /// <summary>
    /// Fill a rendertexture with a specific color
    /// </summary>
    protected void Fill(Color color)
    {
        // 'Blit' simply means 'writing a color in a texture' and in this case it involves the rendertexture
        // in this blit process it blits a texture with the 'color' parameter, then draws it with the 'fillMaterial'

        fillMaterial.color = color;
        // fillBrush is one white pixel tinted by the material colour, so the whole target takes
        // that colour.
        Graphics.Blit(fillBrush, renderTarget, fillMaterial);
    }

    public abstract void RegisterImported(BaseAnnotation annotation);
}
