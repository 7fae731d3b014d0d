/*
 * Full-screen overlay that shows book spread images from a PrintPageReference, with page
 * navigation, zoom and a teacher drawing toolset. OnShowStart sets up the page buttons and, after
 * a short delay, DisableLayout loads the first spread. LoadPage decodes that spread's image, fits
 * it to the container and derives the zoom range. The image's localScale is the zoom level. Every
 * zoom input (slider, buttons, scroll wheel, double-click, pinch) goes through ZoomAndEnhance,
 * which clamps the scale and keeps the focus point in place. Drawing tools can only be switched on
 * at fit scale. A flag makes the next Update re-lay out the annotation container after each
 * toggle.
 */
using System.Collections;
using TORLAVAN.Model;
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.RCF;
using System;
using TORLAVAN.Model.Data.Content;
using System.Linq;
using TORLAVAN.Classroom.Model;
using UnityEngine.UI.Extensions;
using Analytics;
using TORLAVAN.Content;
using UView;

namespace TORLAVAN.View
{
    public class OverlayBookSpreadView : AbstractTORLAVANView
    {
        /// <summary>
        /// Prefix put before the page-number list in the header text.
        /// </summary>
        public const string PAGE_ABBREVIATION = "p. ";

		[SerializeField] private RawImage image = default;
		[SerializeField] private Text text = default;
		[SerializeField] private RectTransform imageRectTrans = default;
		[SerializeField] private RectTransform mainContainer = default;

		[SerializeField] private Button NextButton = default;
		[SerializeField] private Button PreviousButton = default;
		[SerializeField] private Button[] PageButtons = default;
		[SerializeField] private RectTransform PageButtonsContainer = default;
		[SerializeField] private Button CloseButton = default;

		[SerializeField] private UnityEngine.Texture2D dragCursor = default;
		[SerializeField] private UnityEngine.Texture2D zoomInCursor = default;
		[SerializeField] private UnityEngine.Texture2D zoomOutCursor = default;

		[SerializeField] private Slider slider = default;

		[SerializeField] private Button zoomIn = default;
		[SerializeField] private Button zoomOut = default;
		[SerializeField] private Button zoomReset = default;

		[SerializeField] private Button toolToggleButton = default;
		[SerializeField] private Button toolToggleButtonDisabled = default;
		[SerializeField] private Image toolToggleImageEnabled = default;
		[SerializeField] private Image toolToggleImageDisabled = default;

		[SerializeField] private GameObject drawingToolsPrefab = default;

		[SerializeField] private GameObject ToolTipPopup = default;
		[SerializeField] private Button ToolTipPopupOK = default;
		[SerializeField] private Button ToolTipPopupClose = default;

		/// <summary>
		/// Set from the show data; its Spreads list drives navigation, so it must be a
		/// PrintPageReference.
		/// </summary>
		public PrintPageReference PrintPageRef;

		private enum CursorImageType
        {
			Normal,
			Drag,
			ZoomIn,
			ZoomOut
        }
		/// <summary>
		/// CheckDrag and CheckDragEnd set this, and UpdateCursorMode reads it each frame on
		/// desktop.
		/// </summary>
		private CursorImageType currentCursorImageType;
		private Camera cam;
		/// <summary>
		/// Index into PrintPageRef.Spreads of the shown spread. Only LoadPage sets it, and only
		/// after its bounds check.
		/// </summary>
		private int currentIndex;

		private enum ZoomInOut
		{
			ZoomedIn,
			ZoomedOut
		}
		/// <summary>
		/// Becomes ZoomedIn only when the scale reaches MaxZoomIn and ZoomedOut when it drops to
		/// MaxZoomOut. Between the two it keeps its last value.
		/// </summary>
		private ZoomInOut zoomInOut = ZoomInOut.ZoomedOut;
		/// <summary>
		/// These are static, so all instances share them; this class only ever sets them to false.
		/// </summary>
		public static bool HasDragCursor = false;
		public static bool HasZoomCursor = false;
		/// <summary>
		/// Zoom limits in localScale units, set by LoadPage from the fit scale. For example, a fit
		/// scale of 0.5 gives a range of 0.5 to 1.5.
		/// </summary>
		float MaxZoomIn;
		float MaxZoomOut;
		float imageNativeAspect;
		/// <summary>
		/// How many screen pixels the pointer must move with the button held before it counts as a
		/// drag.
		/// </summary>
		float dragOffset = 5f;
		private RCFInputBlocker inputBlocker;
		/// <summary>
		/// Finger distance from the previous pinch frame, so each frame's scale change is relative
		/// to the last frame.
		/// </summary>
		private float initialDistance;
		private bool isDragging;
		private Vector2 lastClickPosition;
		private TeacherToolset teacherToolset;
		private GameObject drawingTools;
		private RectTransform originalToolsetTransform;
		private RectTransform newToolsetTransform;
		private const float ZOOM_STEP = 0.25f;
		private const float DOUBLE_TAP_SECONDS = 0.25f;
		private System.DateTime lastMouseDown;
		/// <summary>
		/// Captured in Awake and restored whenever the zoom falls back to MaxZoomOut.
		/// </summary>
		private Vector3 imageStartPosition;
		/// <summary>
		/// One-shot request that the next Update consumes to re-anchor and re-scale the annotation
		/// container.
		/// </summary>
		private bool initializeDrawingTools;
		private bool teacherToolsEnabled;
		/// <summary>
		/// The key includes the user ID, so the zoom tooltip appears once per user on this device.
		/// </summary>
		private string hasEverZoomedKey => $"{UserProxy.instance.authedUserID}_HasEverZoomed";

		#region Lifecycle
		protected void Awake()
		{
			// Previous is hidden at index 0 by UpdateButtons, and LoadPage rejects indexes past
			// the last spread.
			NextButton.onClick.AddListener(delegate () { LoadPage(currentIndex + 1); });
			PreviousButton.onClick.AddListener(delegate () { LoadPage(currentIndex - 1); });
			foreach (var item in PageButtons)
			{
				// Each button maps to a spread. Once currentIndex reaches the button count, the
				// buttons show a shifted window ending at the current spread. With 4 buttons and
				// currentIndex 5, button 0 loads 5-(4-0)+1 = 2 and button 3 loads 5.
				item.onClick.AddListener(delegate() 
				{ 
					if (currentIndex >= PageButtons.Length)
                    {
						LoadPage((currentIndex - (PageButtons.Length - Array.IndexOf(PageButtons, item)) + 1));
					}
					else
                    {
						LoadPage(Array.IndexOf(PageButtons, item));
                    }
				});
			}

			CloseButton.onClick.AddListener(delegate () { CloseOverlay(this); });

			teacherToolsEnabled = false;
			imageStartPosition = imageRectTrans.localPosition;
			toolToggleButton.onClick.AddListener(() => ToggleDrawingTools(true));
			toolToggleButtonDisabled.onClick.AddListener(() => ToolTipPopup.SetActive(true));

			// One toolset instance per view, destroyed in OnDestroy. Its drawing-mode event also
			// routes into ToggleDrawingTools.
			drawingTools = Instantiate(drawingToolsPrefab);
			teacherToolset = drawingTools.GetComponentInChildren<TeacherToolset>();
			teacherToolset.OnDrawingModeChangedEvent += ToggleDrawingTools;
			// Unity renders higher-depth cameras later, so the drawing camera draws over
			// lower-depth cameras.
			teacherToolset.drawingCam.depth = 101f;

			newToolsetTransform = (RectTransform)teacherToolset.annotationContainer;
			originalToolsetTransform = teacherToolset.AnnotationOriginalContainer;

			// While drawing is off, the annotation container sits under the image, so it moves and
			// scales with the zoom.
			newToolsetTransform.transform.SetParent(imageRectTrans, false);

			ToolTipPopupOK.onClick.AddListener(OnPopupOKClicked);
			ToolTipPopupClose.onClick.AddListener(OnPopupCloseClicked);

			hasEverZoomed = PlayerPrefs.GetInt(hasEverZoomedKey, 0) != 0;

			// No RCFLoader means no input blocker; later calls use ?. to skip it.
			RCFLoader loader = FindFirstObjectByType<RCFLoader>();
			if (loader != null)
			{
				inputBlocker = new RCFInputBlocker(loader, this);
			}
			HasZoomCursor = false;
			HasDragCursor = false;
		}

		/// <summary>
		/// The canvas's world camera is used by every screen-to-rect conversion below.
		/// </summary>
		protected void Start()
        {
			var canvas = GetComponentInParent<UnityEngine.Canvas>();
			cam = canvas.worldCamera;

			OverlayAndroidProxy.instance.AddCameraToOverlayIfAvailable(cam, true);

			slider.onValueChanged.AddListener((a) =>
			{
				// The slider value 0..1 maps linearly onto the zoom range, e.g. 0.5 over 0.5..1.5
				// gives 1.0. setSlider is false so the slider is not written back while it is
				// being dragged.
				ZoomAndEnhance(Mathf.Lerp(MaxZoomOut, MaxZoomIn, a), new Vector2(Screen.width, Screen.height) / 2f, false);
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Book Spread ZoomSlider");
			});
			// Buttons step the scale by ZOOM_STEP around the screen centre; ZoomAndEnhance clamps
			// the result.
			zoomIn.onClick.AddListener(() => { ZoomAndEnhance(imageRectTrans.localScale.x + ZOOM_STEP, new Vector2(Screen.width / 2, Screen.height / 2)); AnalyticsTrackerProxy.instance.RegisterButtonClick("Book Spread ZoomIn"); });
			zoomOut.onClick.AddListener(() => { ZoomAndEnhance(imageRectTrans.localScale.x - ZOOM_STEP, new Vector2(Screen.width / 2, Screen.height / 2)); AnalyticsTrackerProxy.instance.RegisterButtonClick("Book Spread ZoomOut"); });
			zoomReset.onClick.AddListener(() => { ZoomAndEnhance(MaxZoomOut, new Vector2(Screen.width / 2, Screen.height / 2)); AnalyticsTrackerProxy.instance.RegisterButtonClick("Book Spread ZoomReset"); });
		}

        protected void OnDestroy()
		{
			// Frees the toolset and the texture that LoadPage created or instantiated, then
			// restores the default cursor.
			Destroy(drawingTools);
			Destroy(image.texture);
			HasZoomCursor = false;

			NextButton.onClick.RemoveAllListeners();
			PreviousButton.onClick.RemoveAllListeners();
			foreach (var item in PageButtons)
			{
				item.onClick.RemoveAllListeners();
			}
			CloseButton.onClick.RemoveAllListeners();
			UnityEngine.Cursor.SetCursor(null, UnityEngine.Vector2.zero, CursorMode.Auto);

			inputBlocker?.Dispose();

			OverlayAndroidProxy.instance?.RemoveCamera(cam);
		}

		protected override void OnShowStart(object data = null)
        {
			PrintPageRef = data as PrintPageReference;
			AnalyticsTrackerProxy.instance.RegisterScreenView("Book Spread View");

			// A list longer than 4 is only logged. Buttons whose index is beyond the spread count
			// are hidden.
			if (PrintPageRef.Spreads.Count > 4)
            {
				Debug.LogError("Maximum 4 spreads per book are supported");
			}
			for (int i = 0; i < PageButtons.Length; i++)
            {
				PageButtons[i].gameObject.SetActive(i < PrintPageRef.Spreads.Count);
            }

			// The HorizontalLayoutGroup gets 0.05 s to arrange the visible buttons. Then
			// DisableLayout switches it off, loads the first spread, blocks input and requests a
			// toolset layout.
			Invoke("DisableLayout",0.05f);
			base.OnShowStart(data);
		}

		private void DisableLayout()
        {
			PageButtonsContainer.GetComponent<UnityEngine.UI.HorizontalLayoutGroup>().enabled = false;
			LoadPage(0);

			inputBlocker?.BlockInput();
			initializeDrawingTools = true;
		}

		private void ToggleDrawingTools(bool value)  => StartCoroutine(ToggleDrawingToolsCo(value));

		/// <summary>
		/// Turning drawing on moves the annotation container under the toolset and hides Close;
		/// turning it off moves the container back under the image.
		/// </summary>
		IEnumerator ToggleDrawingToolsCo(bool value)
        {
			teacherToolsEnabled = value;
			CloseButton.gameObject.SetActive(!value);
			if (value)
            {
                newToolsetTransform.transform.SetParent(teacherToolset.transform, false);
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Book Spread Enable Tools");
			}
			else
			{
				newToolsetTransform.transform.SetParent(imageRectTrans, false);
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Book Spread Close Tools");
			}
			teacherToolset.gameObject.SetActive(true);
			teacherToolset.DrawingModeEnabled = value;
			var canvas = GetComponentInParent<UnityEngine.Canvas>();
			// The canvas is toggled and force-updated, then drawingTools is cycled off and on
			// across two end-of-frame waits. Only after that is the layout flag set for Update.
			canvas.enabled = false;
			canvas.enabled = true;

			UnityEngine.Canvas.ForceUpdateCanvases();
			yield return new WaitForEndOfFrame();
			drawingTools.SetActive(false);
			drawingTools.SetActive(true);
			yield return new WaitForEndOfFrame();

			initializeDrawingTools = true;
		}

		protected override void OnHideComplete()
        {
            base.OnHideComplete();
			inputBlocker?.UnblockInput();
			AnalyticsTrackerProxy.instance.CloseOverlayScreen("Book Spread View");
		}
        #endregion

		private void LoadPage(int index)
		{
			// Only the upper bound is checked here, so callers must pass a non-negative index.
			if (PrintPageRef.Spreads.Count <= index)
			{
				Debug.LogError("Book does not contain " + (index + 1) + " spreads");
				return;
			}

			PageSpreadVO page = PrintPageRef.Spreads[index];
			string assetPath = page.LocalPath;
			if (!string.IsNullOrEmpty(assetPath))
			{
				Debug.Log("Loading: " + assetPath);
				// An empty result leaves the previous texture and scale unchanged.
				byte[] imageData = FileSystemProxy.instance.ReadAllBytes(assetPath, FileSystemProxy.ErrorResponse.LogErrorAndIgnore);
				if (imageData.Length != 0)
				{
					// LoadImage resizes the 0x0 texture to the decoded image. The old texture is
					// destroyed first so it is not leaked.
					Texture2D texture = new Texture2D(0, 0);
                    texture.LoadImage(imageData);
					Destroy(image.texture);
					image.texture = texture;
					image.SetNativeSize();
					imageRectTrans.sizeDelta = new Vector2(texture.width, texture.height);

					// Scale to fit screen
					float newScale = mainContainer.rect.height / texture.height;
					imageRectTrans.localScale = new Vector3(newScale, newScale, newScale);
				}
			}
			else
			{
				Destroy(image.texture);
				// The placeholder is instantiated so the later Destroy calls hit this copy, not
				// the loaded resource. The scale is not refitted in this branch.
				image.texture = Instantiate(Resources.Load<UnityEngine.Texture2D>("BookSpreadNotFound"));
				image.SetNativeSize();
			}

			// Page numbers [12, 13] become "p. 12, 13  ". If the lesson is null, its slot between
			// the commas is empty.
			var pageNumberText = (page.PageNumbers.Count == 0) ? "" : PAGE_ABBREVIATION;
			for (int i = 0; i < page.PageNumbers.Count; i++)
			{
				pageNumberText += page.PageNumbers[i];
				pageNumberText += (i < (page.PageNumbers.Count - 1)) ? ", " : "  ";
			}

			text.text = PrintPageRef.Book.BookName+", " + ClassLessonProxy.instance.currentLesson?.title +", " + pageNumberText;

			// The zoom range is 1x to 3x of the fit scale. The final ZoomAndEnhance resets to fit
			// and restores the start position.
			MaxZoomOut = 1 * imageRectTrans.localScale.x;
			MaxZoomIn = 3 * imageRectTrans.localScale.x;

			currentIndex = index;
			UpdateButtons();
			ZoomAndEnhance(MaxZoomOut, Input.mousePosition);
		}

		private void UpdateButtons()
		{
			var doShowPrevious = currentIndex > 0;
			var doShowNext = currentIndex < PrintPageRef.Spreads.Count - 1;
			PreviousButton.gameObject.SetActive(doShowPrevious);
			NextButton.gameObject.SetActive(doShowNext);
			for (int i = 0; i < PageButtons.Length; i++)
            {
				// A button's child images, not its own, act as the highlight. Past the last
				// button, the last button stays highlighted.
				Image[] images = PageButtons[i].GetComponentsInChildren<Image>(true);
                for (int j = 0; j < images.Length; j++)
                {
					if (images[j].transform != PageButtons[i].transform)
					{
						if (currentIndex>PageButtons.Length-1)
                        {
							images[j].gameObject.SetActive(i == PageButtons.Length-1);
						}
						else
						{
							images[j].gameObject.SetActive(i == currentIndex);
						}
					}
                }
				Text text = PageButtons[i].GetComponentInChildren<Text>(true);
				if (text!=null)
                {
					if (currentIndex<0)
                    {
						throw new Exception("Incorret Index: " + currentIndex);
                    }
					if (currentIndex>PageButtons.Length-1)
                    {
						// With 4 buttons and currentIndex 5, the labels read 3, 4, 5, 6, matching
						// the spreads those buttons load.
						text.text = (currentIndex - (PageButtons.Length-1) + i + 1).ToString();
					}
					else
                    {
						text.text = (i + 1).ToString();
					}
				}
			}
		}

		public static void SetGlobalScale(Transform transform, Vector3 globalScale)
		{
			// Resetting to one first makes lossyScale equal the parent's scale. For example, a
			// parent scale of 0.5 and a target of 1 give a local scale of 2.
			transform.localScale = Vector3.one;
			transform.localScale = new Vector3(globalScale.x / transform.lossyScale.x,
				globalScale.y / transform.lossyScale.y,
				globalScale.z / transform.lossyScale.z);
		}

		protected override void Update()
		{
			base.Update();
			// Zoom and pointer input are ignored while drawing. Double-click and drag start only
			// inside the container, but a drag can end anywhere.
			if (!teacherToolsEnabled)
			{
				if (Application.platform == RuntimePlatform.Android)
				{
					if (Input.GetKeyDown(KeyCode.Escape))
					{
						CloseOverlay(this);
					}
				}

				if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
				{
					PinchZooming();
				}
				else
				{
					if (IsInsideRect(Input.mousePosition))
					{
						CheckDoubleClick();
						CheckDrag();
					}
					CheckDragEnd();

					ScrollZooming();
					UpdateCursorMode();
				}
				// Reset is only clickable while the image is away from the fit scale.
				zoomReset.interactable = imageRectTrans.localScale.x != MaxZoomOut;
			}

			if(initializeDrawingTools)
            {
                initializeDrawingTools = false;
				// With drawing on, the container is anchored top-left at scale 1 with the original
				// size. With drawing off, it is centred with the original world scale and shifted
				// half a screen left and up times its local scale, e.g. 1920x1080 at scale 2 gives
				// (-1920, 1080).
				if (teacherToolsEnabled)
				{
					newToolsetTransform.anchorMin = new Vector2(0f, 1f);
					newToolsetTransform.anchorMax = new Vector2(0f, 1f);
					newToolsetTransform.transform.localScale = Vector3.one;
					newToolsetTransform.sizeDelta = originalToolsetTransform.sizeDelta;

					newToolsetTransform.anchoredPosition = Vector3.zero;
				}
				else
				{
					newToolsetTransform.anchorMin = new Vector2(0.5f, 0.5f);
					newToolsetTransform.anchorMax = new Vector2(0.5f, 0.5f);
					SetGlobalScale(newToolsetTransform, originalToolsetTransform.transform.lossyScale);
					newToolsetTransform.anchoredPosition = new Vector2(-Screen.width * 0.5f * newToolsetTransform.transform.localScale.x, Screen.height * 0.5f * newToolsetTransform.transform.localScale.y);
				}
			}
		}
		private void ScrollZooming()
		{
			var mouseScrollDelta = Input.mouseScrollDelta;
			if (mouseScrollDelta.x != 0 || mouseScrollDelta.y != 0)
			{
				// Each wheel notch adds half a unit of scale at the pointer.
				ZoomAndEnhance(imageRectTrans.localScale.x + mouseScrollDelta.y/2f, Input.mousePosition);
			}
		}

		private void CheckDoubleClick()
		{
			if (Input.GetMouseButtonDown(0))
			{
				// Two presses less than 0.25 s apart zoom in one step at the pointer.
				if ((System.DateTime.Now - lastMouseDown).TotalSeconds < DOUBLE_TAP_SECONDS)
				{
					ZoomAndEnhance(imageRectTrans.localScale.x + ZOOM_STEP, Input.mousePosition);
					AnalyticsTrackerProxy.instance.RegisterButtonClick("Book Spread DoubleTap");
				}
				lastMouseDown = System.DateTime.Now;
			}
		}

		private void CheckDrag()
        {
			if(Input.GetMouseButtonDown(0))
            {
				lastClickPosition = Input.mousePosition;
			}

			// Holding the button and moving more than dragOffset pixels from the press point only
			// switches to the drag state and cursor.
			if (Input.GetMouseButton(0) && Vector2.Distance(lastClickPosition, Input.mousePosition) >dragOffset)
			{
				isDragging = true;
				currentCursorImageType = CursorImageType.Drag;
			}
		}

		void OnPopupOKClicked() => ToolTipPopup.SetActive(false);

		void OnPopupCloseClicked() => ToolTipPopup.SetActive(false);

        private void ClickZooming()
        {
			if (IsInsideRect(Input.mousePosition) && !isDragging && Input.GetMouseButtonUp(0))
			{
				if (zoomInOut == ZoomInOut.ZoomedOut)
				{
					ZoomAndEnhance(imageRectTrans.localScale.x + ZOOM_STEP, Input.mousePosition);
				}
				else
				{
					ZoomAndEnhance(imageRectTrans.localScale.x - ZOOM_STEP, Input.mousePosition);
				}
				currentCursorImageType = zoomInOut == ZoomInOut.ZoomedOut ? CursorImageType.ZoomIn : CursorImageType.ZoomOut;
			}
		}
		private void CheckDragEnd()
        {
			if (Input.GetMouseButtonUp(0) && isDragging)
			{
				isDragging = false;
				currentCursorImageType = CursorImageType.Normal;
			}
		}
		private void UpdateCursorMode()
        {
			UnityEngine.Texture2D textureToSet = null;
			var hotspot = UnityEngine.Vector2.zero;
			// Outside the container, or in Normal state, the texture stays null, so DrawCursor
			// restores the system cursor.
			if (IsInsideRect(Input.mousePosition))
			{
				switch (currentCursorImageType)
				{
					case CursorImageType.Normal:
						break;
					case CursorImageType.Drag:
						textureToSet = dragCursor;
						// The drag cursor's hotspot is the centre of its texture.
						hotspot = new UnityEngine.Vector2(textureToSet.width / 2, textureToSet.height / 2);
						break;
					case CursorImageType.ZoomIn:
						textureToSet = zoomInCursor;
						hotspot = new UnityEngine.Vector2(21, 21);
						break;
					case CursorImageType.ZoomOut:
						textureToSet = zoomOutCursor;
						hotspot = new UnityEngine.Vector2(21, 21);
						break;
					default:
						break;
				}
			}
			DrawCursor(textureToSet, hotspot);
		}

		private void PinchZooming()
        {
			if (Input.touchCount == 2)
			{
				Touch touchZero = Input.GetTouch(0);
				Touch touchOne = Input.GetTouch(1);

				float currentDistance = Vector2.Distance(touchZero.position, touchOne.position);

				// A new touch resets the reference distance. Later frames scale by the ratio, e.g.
				// 200 px to 220 px multiplies the scale by 1.1.
				if (touchZero.phase == TouchPhase.Began || touchOne.phase == TouchPhase.Began)
				{
					initialDistance = currentDistance;
				}
				else
				{
					float scaleDelta = currentDistance / initialDistance;
					ZoomAndEnhance(imageRectTrans.localScale.y * scaleDelta, new Vector2(Screen.width, Screen.height) / 2f);

					initialDistance = currentDistance;
				}
			}
		}
		private bool hasEverZoomed;
		/// <summary>
		/// newHeight is a target scale. The focus point is converted to the image's local space
		/// before and after rescaling, and localPosition is shifted by the difference. For example,
		/// with a range of 0.5..1.5, a request of 2 clamps to 1.5, sets the slider to 1 and marks
		/// the image ZoomedIn.
		/// </summary>
		private void ZoomAndEnhance(float newHeight, Vector2 focusPoint, bool setSlider = true)
		{
			Vector2 beforePos = GetLocalPoint(focusPoint);
			float clampedHeight = Mathf.Clamp(newHeight, MaxZoomOut, MaxZoomIn);

			if (setSlider)
			{
				slider.SetValueWithoutNotify(Mathf.InverseLerp(MaxZoomOut, MaxZoomIn, clampedHeight));
			}
			imageRectTrans.localScale = new Vector3(clampedHeight, clampedHeight, clampedHeight);

			Vector2 afterPos = GetLocalPoint(focusPoint);
			Vector2 correction = afterPos - beforePos;

			imageRectTrans.localPosition += (Vector3)(correction);
			HasZoomCursor = false;
			// The tooltip appears the first time a user zooms past the fit scale, and that fact is
			// saved in PlayerPrefs.
			if(!hasEverZoomed && clampedHeight > MaxZoomOut)
            {
				hasEverZoomed = true;
				PlayerPrefs.SetInt(hasEverZoomedKey, 1);
				ToolTipPopup.SetActive(true);
			}
			// The drawing toggle is disabled at any zoom above fit and re-enabled only in the
			// MaxZoomOut branch below, which also recentres the image.
			toolToggleButton.enabled = false;
			toolToggleButtonDisabled.gameObject.SetActive(true);
			toolToggleImageEnabled.enabled = false;
			toolToggleImageDisabled.enabled = true;
			if (clampedHeight >= MaxZoomIn)
			{
				zoomInOut = ZoomInOut.ZoomedIn;
			}
			else if (clampedHeight <= MaxZoomOut)
			{
				toolToggleButton.enabled = true;
				toolToggleButtonDisabled.gameObject.SetActive(false);
				toolToggleImageEnabled.enabled = true;
				toolToggleImageDisabled.enabled = false;
				zoomInOut = ZoomInOut.ZoomedOut;
				imageRectTrans.localPosition = imageStartPosition;
			}
		}

		private bool IsInsideRect(Vector2 screenPoint)
        {
			// The hit test is against mainContainer through the canvas camera.
			return RectTransformUtility.RectangleContainsScreenPoint(mainContainer, screenPoint, cam);
		}

		private bool IsInsideRect(Vector3 screenPoint) => IsInsideRect(new Vector2(screenPoint.x, screenPoint.y));

		private Vector2 GetLocalPoint(Vector2 screenPoint)
		{
			RectTransformUtility.ScreenPointToLocalPointInRectangle(imageRectTrans, screenPoint, cam, out var result);

			return result;
		}
		/// <summary>
		/// The Vector3 overloads accept Input.mousePosition and drop its z.
		/// </summary>
		private Vector2 GetLocalPoint(Vector3 screenPoint) => GetLocalPoint(new Vector2(screenPoint.x, screenPoint.y));

		private void DrawCursor(UnityEngine.Texture2D texture2D, UnityEngine.Vector2 hotspot)
		{
			UnityEngine.Cursor.SetCursor(texture2D, hotspot, UnityEngine.CursorMode.Auto);
		}
	}
}
