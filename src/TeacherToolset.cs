/*
 * Runs the teacher's annotation overlay. Start builds one AnnotationCollectionManager that the
 * undo/redo, brush, mask, selection and slide managers all share, then binds every toolbar button
 * to them. DrawingModeEnabled turns the whole overlay on or off, moves the annotations between the
 * live container and AnnotationsContainerCopy, and returns to no active tool. ActivateTool is the
 * one path for switching tools: it closes the old tool and keeps button tints and sub-menus in
 * step. Update drives the active tool, RCF input blocking and a delayed re-parent after slide
 * changes, while resolution and activity events save and reload slides.
 */
using System;
using System.IO;
using Analytics;
using Opencoding.Console;
using TORLAVAN.Classroom.Model;
using TORLAVAN.Model;
using TORLAVAN.Model.Services;
using TORLAVAN.RCF;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class TeacherToolset : MonoBehaviour
{
  /// <summary>
  /// Static backing flag for DrawingModeEnabled, so other code can read it without a reference to
  /// this component; OnDestroy sets it back to false.
  /// </summary>
  public static bool ToolsActiveHackForOldUiPlugin { get; private set; }

  #region Serialized Members

  [SerializeField] public TeacherClickSurface mainClickSurface;
  [SerializeField] GameObject maskedCloseButton;

  [SerializeField]
  public Camera drawingCam;

  [Header("Drawing core")]
  [SerializeField]
  public RawImage surface;

  [SerializeField]
  public Transform annotationContainer;

  [SerializeField] RectTransform mouseArea;

  [SerializeField]
  GameObject activeToolsParent;

  [SerializeField]
  public RectTransform bottomBarRect;

  [SerializeField]
  public RectTransform AnnotationOriginalContainer;

  [Header("Buttons")]
  [SerializeField]
  Button deleteButton;

  [SerializeField]
  Button undoButton;

  [SerializeField]
  Button redoButton;

  [SerializeField]
  Button maskButton;

  [SerializeField]
  Button penButton;

  [SerializeField]
  Button selectButton;

  [SerializeField]
  Button closeButton;

  [SerializeField]
  Color selectedToolColor;


  [Header("MaskMenu")]
  [SerializeField]
  GameObject maskMenuRoot;

  [SerializeField]
  Button maskSquareButton;

  [SerializeField]
  Button maskCircleButton;

  [SerializeField]
  Button maskInvertButton;

  [SerializeField]
  private MaskMenuHandler maskMenuHandler;

  [Header("BrushMenu")]
  [SerializeField]
  GameObject brushMenuRoot;

  [SerializeField]
  ColorPalette colorPallete;

  [SerializeField]
  BrushSizeSlider sizeSlider;

  [Header("Cursors")]
  [SerializeField]
  Texture2D cursorSelect;
  [SerializeField]
  Texture2D cursorMove;
  [SerializeField]
  Texture2D cursorScale;
#endregion

  /// <summary>
  /// The setter re-applies every visual and input state even when the value is unchanged; only the
  /// change event depends on an actual change.
  /// </summary>
  public bool DrawingModeEnabled
  {
    get => ToolsActiveHackForOldUiPlugin;
    set
    {
      // Computed before the assignment below, otherwise it would always be false.
      bool change = ToolsActiveHackForOldUiPlugin != value;
      ToolsActiveHackForOldUiPlugin = value;
      mainClickSurface.gameObject.SetActive( value );
      surface.raycastTarget = value;
      surface.enabled = value;
      activeToolsParent.gameObject.SetActive( value );

      // The selection is cleared before re-parenting so no annotation stays selected across the
      // mode switch.
      annotationCollectionManager.Select( null );
      ChangeAnnotations( value );

      if ( change )
        OnDrawingModeChangedEvent( value );

      if ( !value )
        Cursor.SetCursor( null, Vector2.zero, CursorMode.Auto );

      // Closes whatever tool was open and resets the tints and menus to plain, because
      // ActivateTool(null) passes null through both toggles.
      ActivateTool( null ); //so UI is always in default state
    }
  }

  private RCFInputBlocker RCFInputBlocker { get; set; }

  public Transform AnnotationsContainerCopy { get; set; }

  public ITeacherTool CurrentlyActiveTeacherTool
  {
    get => currentTeacherTool;
  }

  const float TimeBetweenResolutionDetection = 1f;
  ITeacherTool currentTeacherTool;

  TeacherBrushTool teacherBrushTool;
  TeacherMaskTool teacherMaskTool;
  UndoRedoTool undoRedoTool;
  TeacherSelectionTool teacherSelectionTool;

  AnnotationCollectionManager annotationCollectionManager;
  AnnotationSlideManager annotationSlideManager;
  string tempFolder;
  /// <summary>
  /// Frame countdown set by LoadNewSlide; with 3 it drops to 2, 1 and then 0 on the third Update,
  /// which then re-parents the newly loaded annotations.
  /// </summary>
  int annotationsSlideFrames = 0;

  protected void Awake()
  {
    OverlayAndroidProxy.instance.AddCameraToOverlayIfAvailable( drawingCam, false );

    // Trailing separator included, so the undo/redo tool and slide manager can append file names
    // directly.
    tempFolder = ApplicationProxy.instance.CacheDataPath + Path.DirectorySeparatorChar + "TempData" + Path.DirectorySeparatorChar;
    FileSystemProxy.instance.EnsureFolder( tempFolder );
  }

  /// <summary>
  /// Everything Update touches is created before the yield; the tools built after it see canvas
  /// layout that was forced and settled at the end of the first frame.
  /// </summary>
  protected System.Collections.IEnumerator Start()
  {
    RCFLoader loader = FindFirstObjectByType<RCFLoader>();
    RCFInputBlocker = new RCFInputBlocker( loader, this );

    // Drawing mode reads as on from here until the DrawingModeEnabled = false near the end of
    // Start, so that line counts as a change and fires the event.
    ToolsActiveHackForOldUiPlugin = true;

    annotationCollectionManager = new AnnotationCollectionManager( annotationContainer, sizeSlider, this );
    annotationCollectionManager.SelectedNewAnnotationEvent += OnSelectedNewAnnotation;

    // Built before the tools because the brush and mask tools take it in their constructors.
    undoRedoTool = new UndoRedoTool( annotationCollectionManager, tempFolder, undoButton, redoButton );

    Canvas.ForceUpdateCanvases();
    yield return new WaitForEndOfFrame();

    CustomCursorIcons iconPack = new CustomCursorIcons( cursorSelect, cursorMove, cursorScale );

    teacherBrushTool = new TeacherBrushTool( surface, transform, annotationCollectionManager, mouseArea, undoRedoTool, iconPack, brushMenuRoot, colorPallete, sizeSlider );
    // Brush sizes scale with screen height; at 840 px the scale is 2 and the slider is initialised
    // with 2, 14 and 7.
    float scale = Screen.height / 420f;
    sizeSlider.Initialise( scale, 7 * scale, 3.5f * scale );
    teacherBrushTool.BrushSize = sizeSlider.value;

    teacherSelectionTool = new TeacherSelectionTool( annotationCollectionManager, surface, brushMenuRoot );
    teacherBrushTool.BrushSize = sizeSlider.value;

    teacherMaskTool = new TeacherMaskTool( surface, transform, annotationCollectionManager, undoRedoTool, maskMenuHandler, iconPack );
    // The mask tool starts as an inverted circle until a mask button or a selected mask annotation
    // changes it.
    teacherMaskTool.Inverted = true;
    teacherMaskTool.CurrentShape = TeacherMaskTool.MaskShape.Circle;

    // Injected only after both tools exist, since each of them already holds the undo/redo tool.
    undoRedoTool.InjectTools( teacherBrushTool, teacherMaskTool );

    annotationSlideManager = new AnnotationSlideManager( annotationCollectionManager, undoRedoTool, tempFolder, teacherBrushTool, teacherMaskTool );

    deleteButton.onClick.AddListener(
      () =>
      {
        AnalyticsTrackerProxy.instance.RegisterButtonClick( "Draw Tool Delete" );
        annotationCollectionManager.ClearCollection( true );
      }
    );

    undoButton.onClick.AddListener(
      () =>
      {
        AnalyticsTrackerProxy.instance.RegisterButtonClick( "Draw Tool Undo" );
        undoRedoTool.Undo();
      }
    );

    redoButton.onClick.AddListener(
      () =>
      {
        AnalyticsTrackerProxy.instance.RegisterButtonClick( "Draw Tool Redo" );
        undoRedoTool.Redo();
      }
    );

    maskButton.onClick.AddListener(
      () =>
      {
        AnalyticsTrackerProxy.instance.RegisterButtonClick( "Draw Tool Mask" );
        ActivateTool( teacherMaskTool );
      }
    );

    penButton.onClick.AddListener(
      () =>
      {
        AnalyticsTrackerProxy.instance.RegisterButtonClick( "Draw Tool Brush" );
        ActivateTool( teacherBrushTool );
      }
    );

    selectButton.onClick.AddListener(
      () =>
      {
        AnalyticsTrackerProxy.instance.RegisterButtonClick( "Draw Tool Selection" );
        ActivateTool( teacherSelectionTool );
      }
    );

    closeButton.onClick.AddListener(
      () =>
      {
        AnalyticsTrackerProxy.instance.RegisterButtonClick( "Draw Tool Save" );
        AnalyticsTrackerProxy.instance.SendStopAnnotationsTiming();
        // The slide is saved before leaving drawing mode, because that setter moves the
        // annotations to the copy container.
        annotationSlideManager.SaveCurrent();
        DrawingModeEnabled = false;
      }
    );

    maskSquareButton.onClick.AddListener(
      () =>
      {
        AnalyticsTrackerProxy.instance.RegisterButtonClick( "Draw Tool Square Mask" );
        ActivateTool( teacherMaskTool );
        teacherMaskTool.CurrentShape = TeacherMaskTool.MaskShape.Square;
      }
    );

    maskCircleButton.onClick.AddListener(
      () =>
      {
        AnalyticsTrackerProxy.instance.RegisterButtonClick( "Draw Tool Circular Mask" );
        ActivateTool( teacherMaskTool );
        teacherMaskTool.CurrentShape = TeacherMaskTool.MaskShape.Circle;
      }
    );

    maskInvertButton.onClick.AddListener(
      () =>
      {
        // Analytics records the value the toggle is about to switch to, hence the negation before
        // the flip below.
        AnalyticsTrackerProxy.instance.RegisterButtonClick( "Draw Tool Inverted Mask", AnalyticsTrackerProxy.instance.BoolToInt( !teacherMaskTool.Inverted ), AnalyticsTrackerProxy.instance.BoolToString( !teacherMaskTool.Inverted ) );
        ActivateTool( teacherMaskTool );
        teacherMaskTool.Inverted = !teacherMaskTool.Inverted;
      }
    );

    colorPallete.OnSelectedColor.AddListener( ( arg0 ) => teacherBrushTool.BrushColor = arg0 );
    sizeSlider.OnPointerDownEvent.AddListener( teacherBrushTool.PressedSlider );
    sizeSlider.onValueChanged.AddListener( ( float arg0 ) => teacherBrushTool.BrushSize = arg0 );

    // Starts hidden; since the flag was true, this also raises OnDrawingModeChangedEvent(false).
    DrawingModeEnabled = false;
    ToggleMenu( null );
    ToggleToolButtonColor( null );

    // The first slide loads after the mode is set, so the re-parent below places its annotations
    // in the container for the current mode.
    annotationSlideManager.LoadFirstSlide();
    ChangeAnnotations( DrawingModeEnabled );

    // Subscribed last, once the tools and slide manager these handlers use have been created.
    TORLAVAN.Model.DisplayProxy.instance.EventResolutionChanged += OnResolutionChange;
    ClassLessonProxy.instance.EventActivityChanged += LoadNewSlide;
  }

  public bool IsUIActive()
  {
    return activeToolsParent.activeSelf;
  }

  protected void OnDestroy()
  {
    // The null-conditional covers the overlay proxy being gone already during teardown.
    OverlayAndroidProxy.instance?.RemoveCamera( drawingCam );

    // Clears the shared collection before the undo/redo tool is disposed below.
    annotationCollectionManager.ClearCollection( false, true );
    annotationCollectionManager.SelectedNewAnnotationEvent -= OnSelectedNewAnnotation;

    ToolsActiveHackForOldUiPlugin = false;
    maskButton.onClick.RemoveAllListeners();
    penButton.onClick.RemoveAllListeners();
    deleteButton.onClick.RemoveAllListeners();
    selectButton.onClick.RemoveAllListeners();
    closeButton.onClick.RemoveAllListeners();
    maskSquareButton.onClick.RemoveAllListeners();
    maskCircleButton.onClick.RemoveAllListeners();
    maskInvertButton.onClick.RemoveAllListeners();
    colorPallete.OnSelectedColor.RemoveAllListeners();
    sizeSlider.onValueChanged.RemoveAllListeners();

    undoRedoTool.Dispose();

    if ( DisplayProxy.instance != null )
      DisplayProxy.instance.EventResolutionChanged -= OnResolutionChange;

    if ( ClassLessonProxy.instance != null )
      ClassLessonProxy.instance.EventActivityChanged -= LoadNewSlide;

    Cursor.SetCursor( null, Vector2.zero, CursorMode.Auto );

    RCFInputBlocker.Dispose();
  }

  protected void Update()
  {
    HandleDeleteButtonState();

    if ( annotationsSlideFrames > 0 )
    {
      annotationsSlideFrames--;
      if ( annotationsSlideFrames == 0 )
      {
        ChangeAnnotations( DrawingModeEnabled );
      }
    }

    if ( currentTeacherTool != null )
      currentTeacherTool.Update();

    ManageRCFInput();

    // The masked close button shows only while the collection holds an inverted mask annotation.
    TeacherMaskAnnotation viewMask = annotationCollectionManager.GetAnnotation<TeacherMaskAnnotation>();
    maskedCloseButton.SetActive( viewMask != null && viewMask.Inverted );

    // Android back key inside drawing mode: the first press clears a selection, and a press with
    // nothing selected leaves drawing mode.
    if ( Application.platform == RuntimePlatform.Android )
    {
      if ( DrawingModeEnabled && Input.GetKeyDown( KeyCode.Escape ) )
      {
        if ( annotationCollectionManager.SelectedAnnotation != null )
        {
          annotationCollectionManager.Select( null );
        }
        else
        {
          DrawingModeEnabled = false;
        }
      }
    }
  }

  /// <summary>
  /// Runs every frame, so RCF input stays blocked for exactly as long as drawing mode is on.
  /// </summary>
  void ManageRCFInput()
  {
    if ( DrawingModeEnabled )
    {
      RCFInputBlocker.BlockInput();
    }
    else
    {
      RCFInputBlocker.UnblockInput();
    }
  }

  /// <summary>
  /// Tints and menus are forced on before the tool check, so choosing the current tool again keeps
  /// its button and menu shown instead of flipping them off.
  /// </summary>
  public void ActivateTool( ITeacherTool tool )
  {
    ToggleToolButtonColor( tool, true );
    ToggleMenu( tool, true );

    // Also true when both are null; that case returns without calling PostToolActivation.
    if ( tool == currentTeacherTool )
    {
      tool?.Reactivate();
      return;
    }

    if ( currentTeacherTool != null )
      currentTeacherTool.Close();

    currentTeacherTool = tool;

    if ( currentTeacherTool != null )
    {
      currentTeacherTool.Open();
      // The brush surface becomes the last sibling, which Unity UI draws above its siblings; for
      // any other tool it drops to first.
      if ( tool is TeacherBrushTool )
      {
        surface.transform.SetAsLastSibling();
      }
      else
      {
        surface.transform.SetAsFirstSibling();
      }
    }

    annotationCollectionManager.PostToolActivation( tool );
  }

  void HandleDeleteButtonState()
  {
    // Before Start has built the manager, null > 0 is false, so the button stays disabled.
    bool interactable = annotationCollectionManager?.Count > 0;
    deleteButton.interactable = interactable;
  }

  /// <summary>
  /// Without forceActive this toggles: the tool's button takes selectedToolColor if it was white
  /// and goes back to white otherwise; the other two buttons always go white.
  /// </summary>
  void ToggleToolButtonColor( ITeacherTool tool, bool forceActive = false )
  {
    Image penImage = penButton.GetComponent<Image>();
    Image maskImage = maskButton.GetComponent<Image>();
    Image selectImage = selectButton.GetComponent<Image>();

    if ( tool == null )
    {
      penImage.color = Color.white;
      maskImage.color = Color.white;
      selectImage.color = Color.white;
    }
    else if ( tool is TeacherBrushTool )
    {
      penImage.color = penImage.color == Color.white || forceActive ? selectedToolColor : Color.white;
      maskImage.color = Color.white;
      selectImage.color = Color.white;
    }
    else if ( tool is TeacherMaskTool )
    {
      penImage.color = Color.white;
      maskImage.color = maskImage.color == Color.white || forceActive ? selectedToolColor : Color.white;
      selectImage.color = Color.white;
    }
    else if ( tool is TeacherSelectionTool )
    {
      penImage.color = Color.white;
      maskImage.color = Color.white;
      selectImage.color = selectImage.color == Color.white || forceActive ? selectedToolColor : Color.white;
    }
  }

  /// <summary>
  /// Same toggle rule as the tints: a tool's menu flips unless forceActive, a null or selection
  /// tool closes both, and opening one menu closes the other.
  /// </summary>
  void ToggleMenu( ITeacherTool tool, bool forceActive = false )
  {
    if ( tool == null )
    {
      brushMenuRoot.SetActive( false );
      maskMenuRoot.SetActive( false );
    }
    else if ( tool is TeacherMaskTool )
    {
      maskMenuRoot.SetActive( !maskMenuRoot.gameObject.activeSelf || forceActive );
      brushMenuRoot.SetActive( false );
    }
    else if ( tool is TeacherBrushTool )
    {
      brushMenuRoot.SetActive( !brushMenuRoot.gameObject.activeSelf || forceActive );
      maskMenuRoot.SetActive( false );
    }
    else if ( tool is TeacherSelectionTool )
    {
      brushMenuRoot.SetActive( false );
      maskMenuRoot.SetActive( false );
    }
  }

  /// <summary>
  /// Raised when the lesson activity changes; the re-parent waits for the countdown so the new
  /// slide's annotations settle first.
  /// </summary>
  void LoadNewSlide()
  {
    annotationSlideManager.LoadNewSlide( false );
    annotationsSlideFrames = 3;
  }

  void ChangeAnnotations( bool enabled )
  {
    annotationCollectionManager.ReparentCollection( enabled ? annotationContainer : AnnotationsContainerCopy, enabled );
  }

  /// <summary>
  /// Keeps the tools and menus in step with whatever the user selects in the collection.
  /// </summary>
  void OnSelectedNewAnnotation( BaseAnnotation annotation )
  {
    if ( annotation != null )
    {
      if ( annotation is TeacherBrushAnnotation )
      {
        // With no tool active, selecting a stroke switches to the selection tool so the brush menu
        // has an owning tool.
        if ( currentTeacherTool == null )
        {
          ActivateTool( teacherSelectionTool );
        }

        ToggleMenu( teacherBrushTool, true );

        TeacherBrushAnnotation brushAnnotation = annotation as TeacherBrushAnnotation;
        // The stroke's colour and width are copied into the brush tool, then pushed to the palette
        // and slider so the controls show the selected stroke.
        teacherBrushTool.BrushColor = brushAnnotation.Color;
        teacherBrushTool.BrushSize = brushAnnotation.Width;

        colorPallete.ForceColor( teacherBrushTool.BrushColor );
        sizeSlider.value = teacherBrushTool.BrushSize;
      }
      else if ( annotation is TeacherMaskAnnotation )
      {
        // Toggles without forcing, so both flip on only because the menu was closed.
        if ( !maskMenuRoot.activeSelf )
        {
          ToggleToolButtonColor( teacherMaskTool );
          ToggleMenu( teacherMaskTool );
        }

        TeacherMaskAnnotation maskAnnotation = annotation as TeacherMaskAnnotation;
        teacherMaskTool.CurrentShape = maskAnnotation.CurrentShape;
        teacherMaskTool.Inverted = maskAnnotation.Inverted;
      }
    }
    else
    {
      // A null selection closes the menus unless the brush is the current tool, since its menu
      // belongs to that tool.
      if ( !( currentTeacherTool is TeacherBrushTool ) ) //we CAN be on default, but have the brush menu open
      {
        ToggleMenu( null );
      }
    }
  }

  /// <summary>
  /// Tools resize first; then the current slide is saved and force-reloaded so its annotations are
  /// rebuilt for the new resolution.
  /// </summary>
  void OnResolutionChange( DisplayProxy display )
  {
    teacherBrushTool.Resize();
    teacherMaskTool.Resize();
    teacherSelectionTool.Resize();

    annotationSlideManager.SaveCurrent();
    annotationSlideManager.LoadNewSlide( true ); //force load the current slide so it adjusts to the new resolution
  }

  protected void LateUpdate()
  {
    // Null-conditional because the slide manager is only created after Start's yield.
    annotationSlideManager?.LateUpdate();
  }

  /// <summary>
  /// The no-op default handler lets the setter raise the event without a null check.
  /// </summary>
  public event Action<bool> OnDrawingModeChangedEvent = ( a ) => { };
}
