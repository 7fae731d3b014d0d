/*
 * Shows one annotation as a RawImage with a selection border and close button, and passes clicks
 * and drags to an AnnotationMovementHandler that moves and resizes it. Subclasses set
 * ReinitialiseVisual after supplying Image and annotationTextureRect; the next Update applies the
 * texture, repositions the rect and runs PostReinitialiseVisual. GenerateAnnotationRectTexture
 * copies a region of a RenderTexture into one reused Texture2D. UnityEvents report clicks, redraw
 * needs, deletion requests and the texture size before allocation. Helpers build JSON fragments
 * and read vectors back.
 */
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Base object used to display annotations, holds interface methods to register user input and UnityEvents.
/// </summary>
public abstract class BaseAnnotation : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    #region Objects

    //References
    protected bool ReinitialiseVisual;
    protected Rect annotationTextureRect;
    protected RectTransform rectTrans;

    /// <summary>
    /// Nullable so that a missing imported value can be told apart from a zero vector;
    /// importedPosition is passed by ref to PostRedraw, which may change it.
    /// </summary>
    protected Vector2? importedPosition, importedSize;

    private Texture2D textureObject;

    private RawImage image;
    private GameObject border;

    private Button closeButton;

    private AnnotationMovementHandler annotationMovementHandler;

    private CanvasGroup canvasGroup;

    #endregion Objects

    #region Properties

    public RawImage RawImage => image;

    public RectTransform RectTrans => rectTrans;

    /// <summary>
    /// In the teleporting system, this value stores the position of the annotation before teleport.
    /// </summary>
    protected Vector2 PositionPreCanvasTeleport { get; private set; }

    /// <summary>
    /// Selection state is the border's active flag, so showing or hiding the border is the same as
    /// selecting or deselecting.
    /// </summary>
    public bool IsSelected
    {
        get => border.activeSelf;
        set => border.SetActive(value);
    }

    public CustomCursorIcons CustomCursors
    {
        get => annotationMovementHandler.CustomCursors;
        set => annotationMovementHandler.CustomCursors = value;
    }

    protected virtual Texture2D Image { get; set; }

    protected bool LockAspectRatio
    {
        get => annotationMovementHandler.LockAspectRatio;
        set => annotationMovementHandler.LockAspectRatio = value;
    }

    protected UndoRedoTool UndoRedo
    {
        get => annotationMovementHandler.UndoRedo;
        set => annotationMovementHandler.UndoRedo = value;
    }

    public long TextureMemorySize { get;  private set; }
    #endregion Properties


    #region EventListeners

    public void OnPointerClick(PointerEventData eventData)
    {
        IsClicked.Invoke(this);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {

        // Stores the state before any movement, so an undo returns the annotation to where the
        // drag began.
        UndoRedo.RegisterCurrentState();

        // A drag also raises IsClicked, so dragging an unselected annotation reports it the same
        // way a click does.
        IsClicked.Invoke(this);

        annotationMovementHandler.BeginDragCenter(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        annotationMovementHandler.DragCenter(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        annotationMovementHandler.EndDragCenter(eventData);
    }

    protected virtual void OnExpensiveDragTickActions(Vector2 preTickPosition, Vector2 preTickSizeDelta)
    {
        
    }

    protected virtual void PostDragActions(Vector2 preDragPosition, Vector2 preDragSizeDelta)
    {

    }


    protected virtual void PostReinitialiseVisual()
    {

    }

    public virtual void PostNewToolActivation(ITeacherTool newTool)
    {
        // With the brush tool or no tool, the image stops receiving pointer events, so clicks and
        // drags pass past it; any other tool makes it clickable again.
        if (newTool is TeacherBrushTool || newTool == null)
        {
            image.raycastTarget = false;
        }
        else
        {
            image.raycastTarget = true;
        }
        
    }

    public abstract JToken GetData();

    public abstract void SetData(JToken data, bool includeUndoRedoNumber = false);

    #endregion EventListeners

    public virtual void CopySettings(BaseAnnotation baseAnno)
    {
        Image = baseAnno.Image;
        LockAspectRatio = baseAnno.LockAspectRatio;
        ReinitialiseVisual = baseAnno.ReinitialiseVisual;
        annotationTextureRect = baseAnno.annotationTextureRect;
        rectTrans = baseAnno.rectTrans;
        importedPosition = baseAnno.importedPosition;
        importedSize = baseAnno.importedSize;
        textureObject = baseAnno.textureObject;
    }

    /// <summary>
    /// Stores the position as fractions of the screen, e.g. anchoredPosition (192, 108) on a
    /// 1920x1080 screen gives (0.1, 0.1).
    /// </summary>
    public void RegisterPreTeleportPosition()
    {
        // Register the position as a percentage of canvas.

        PositionPreCanvasTeleport = new Vector2(rectTrans.anchoredPosition.x / Screen.width, rectTrans.anchoredPosition.y / Screen.height);
    }

    public int AnnotationUndoRedoID => annotationUndoRedoID;
    /// <summary>
    /// Static counter shared by all annotations; each Awake takes the current value and increments
    /// it, so instances get distinct IDs in creation order.
    /// </summary>
    static int annotationUndoRedoNumber;
    protected int annotationUndoRedoID;

    protected virtual void Awake()
    {
        annotationUndoRedoID = annotationUndoRedoNumber++;

        rectTrans = GetComponent<RectTransform>();
        image = gameObject.AddComponent<RawImage>();
        border = Instantiate(Resources.Load<GameObject>("Prefabs/Annotations/Border"), transform);
        border.SetActive(false);

        canvasGroup = gameObject.AddComponent<CanvasGroup>();
        // Starts invisible; the first Update sets alpha to 1 and removes the group, so the
        // annotation stays hidden for its first frame.
        canvasGroup.alpha = 0;

        closeButton = border.GetComponentInChildren<Button>();
        closeButton.onClick.AddListener(Close);

        // Drag callbacks from the handler are routed to the virtual hooks, so subclasses react by
        // overriding PostDragActions and OnExpensiveDragTickActions.
        annotationMovementHandler = new AnnotationMovementHandler(rectTrans, 0);
        annotationMovementHandler.OnPostDrag += PostDragActions;
        annotationMovementHandler.OnExpensiveDragTick += OnExpensiveDragTickActions;
    }

    protected virtual void OnDestroy()
    {

        annotationMovementHandler.Dispose();
        closeButton.onClick.RemoveAllListeners();

        annotationMovementHandler.OnPostDrag -= PostDragActions;
        annotationMovementHandler.OnExpensiveDragTick -= OnExpensiveDragTickActions;
    }

    protected virtual void Update()
    {
        annotationMovementHandler.Update();

        // Once the destroyed group is gone, Unity's null comparison is true, so this block runs
        // only on the first frames.
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1;
            Destroy(canvasGroup);
        }

        if (ReinitialiseVisual)
        {
            image.texture = Image;
            annotationMovementHandler.PostRedraw(annotationTextureRect, ref importedPosition);

            RegisterPreTeleportPosition();

            // The flag is cleared before the hook runs, so a PostReinitialiseVisual override that
            // sets it again schedules another refresh on the next frame.
            ReinitialiseVisual = false;
            PostReinitialiseVisual();

        }
    }

    protected Texture2D GenerateAnnotationRectTexture(RenderTexture source)
    {
        // ReadPixels reads from the active RenderTexture, so the source must be made active first.
        RenderTexture.active = source;

        // Width times height times 8, as a long so large rects do not overflow int; e.g. a 100x50
        // rect gives 40000.
        TextureMemorySize = (long) annotationTextureRect.width * (long) annotationTextureRect.height * 8;

        // Listeners get the size before any texture is created or resized.
        PreGenerateTextureMemoryCheck.Invoke(this,TextureMemorySize);

        // Create object the first time, and reapply every update
        if (textureObject == null)
        {
            textureObject = new Texture2D((int)annotationTextureRect.width, (int)annotationTextureRect.height, TextureFormat.RGBA32, false);
        }
        else
        {
            // Later calls resize the same texture, so every call returns the same instance, and
            // earlier results change with it.
            textureObject.Reinitialize((int) annotationTextureRect.width, (int) annotationTextureRect.height);
        }
        

        // Flip y-axis on Windows platforms
        Rect flipRect = annotationTextureRect;
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            // Mirrors the rect about the centre of DrawingRect; e.g. y=100, height=50, DrawingRect
            // height 1000 gives medium -375 and a read at y 850, so rows 100 to 150 become 850 to
            // 900.
            float medium = annotationTextureRect.y + annotationTextureRect.height / 2 ;
            medium -= BaseDrawingTool.DrawingRect.height / 2;
            flipRect = new Rect(annotationTextureRect.x, annotationTextureRect.y - medium * 2, annotationTextureRect.width, annotationTextureRect.height);
        }
        textureObject.ReadPixels(flipRect, 0, 0);
        // Apply uploads the pixels read into CPU memory to the GPU so the texture can be
        // displayed.
        textureObject.Apply();

        return textureObject;
    }

    #region Interface
    private void Close()
    {
         // Triggered by the border's close button and always passes true as the second argument.
         RequireDeletion.Invoke(this, true);
    }

    #endregion Interface

    public AnnotationEvent RequireRedraw = new AnnotationEvent();

    public AnnotationEvent IsClicked = new AnnotationEvent();

    public AnnotationEvent UpdateSettingsPanel = new AnnotationEvent();

    public AnnotationPreTextureGeneratedEvent PreGenerateTextureMemoryCheck = new AnnotationPreTextureGeneratedEvent();

    public RequireDeletionEvent RequireDeletion = new RequireDeletionEvent();

    public class RequireDeletionEvent : UnityEvent<BaseAnnotation,bool> { };

    public class AnnotationPreTextureGeneratedEvent : UnityEvent<BaseAnnotation, long> { };

    public class AnnotationEvent : UnityEvent<BaseAnnotation> { };


    // Helpers
    #region JSON Parsing
    public string JsonifyVector2(Vector2 vector, string name)
    {
        // Invariant culture keeps '.' as the decimal separator; e.g. name "pos" and (1.5, 2) give
        // "pos" : [1.5, 2].
        return "\"" + name + "\" : [" + vector.x.ToString(CultureInfo.InvariantCulture) + ", " + vector.y.ToString(CultureInfo.InvariantCulture) + "]";
    }

    public Vector2 VectorifyJson(JToken json)
    {
        // Takes the items of a JSON array; the first two are read as x and y, extra items are
        // ignored, and fewer than two cause an index exception.
        var vectorValues = json.SelectTokens("$[*]").ToList();

        return new Vector2((float)vectorValues[0], (float)vectorValues[1]);
    }

    public string JsonifyVector2List(List<Vector2> vectorList, string name)
    {
        // Builds a named array of pairs, e.g. two points give "pts" : [ [1, 2], [3, 4]]; an empty
        // list gives "pts" : [].
        string json = "\"" + name + "\" : [";

        for (int i = 0; i < vectorList.Count; i++)
        {
            json += " [" + vectorList[i].x.ToString(CultureInfo.InvariantCulture) + ", " + vectorList[i].y.ToString(CultureInfo.InvariantCulture) + "]";
            if (i < vectorList.Count - 1)
            {
                json += ",";
            }
        }

        return json + "]";

    }

    public List<Vector2> VectorListifyJson(JToken json)
    {
        // Each array item must itself be a two-number array, as VectorifyJson requires.
        var goalPoints = json.SelectTokens("$[*]").ToList();

        var vectorsList = new List<Vector2>();

        for (int i = 0; i < goalPoints.Count; i++)
        {
            vectorsList.Add(VectorifyJson(goalPoints[i]));
        }

        return vectorsList;
    }
    #endregion
}
