/*
 * Drives the classroom lesson control bar. It shows where the current activity sits among the
 * filtered activities, the activity's page references and source icons, the arrows, and buttons
 * for the previous and next lesson. Activity and filter events from ClassLessonProxy feed
 * UpdateBarControls, which redraws the labels and rebuilds two sets of book buttons: an inline row
 * and a popup. Tool buttons are wired in OnShowStart and unwired in OnHideStart, and each one acts
 * according to its ToolMenu target. The drawing toolset is created in Awake and destroyed in
 * OnDestroy. Its drawing-mode event hides or shows this bar's children.
 */
using Analytics;
using TORLAVAN.Classroom.Model;
using TORLAVAN.Classroom.View.Components;
using TORLAVAN.Core;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Teacher.View.Dashboard;
using TORLAVAN.View;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using OverlayStudentManagement = TORLAVAN.Classroom.View.OverlayStudentManagement;
using UnityEngine.Events;

namespace TORLAVAN.Classroom.View {
    public class OverlayControlbar : UView.AbstractView {
        public RectTransform ContainerBottomRect => containerBottomRect;

		[SerializeField]
        Camera uiCamera;
		[SerializeField]
        ToolButton[] toolButtons;
		[SerializeField]
        RectTransform containerBottomRect;
		[SerializeField]
        Text textCurrentSlide;
		[SerializeField]
        Text textNumSlides;
		[SerializeField]
        Text textActivityName;
		[SerializeField]
        Image[] ActivityIcons;
		[SerializeField]
        Button buttonNextActivity;
		[SerializeField]
        Button buttonPreviousActivity;
		[SerializeField]
        ComponentControlBarDownloadLessonButton containerNextLesson;
		[SerializeField]
        ComponentControlBarDownloadLessonButton containerPreviousLesson;
		[SerializeField]
        ControlbarCarousel carousel;

		[SerializeField]
        private Button buttonCarouselToggle;

		[SerializeField]
        Button filterButton;
		[SerializeField]
        Image greenFilterIndicator;

		[SerializeField]
        GameObject drawingToolsPrefab;

		[SerializeField]
        GameObject annotationsCopy;

		[SerializeField]
        GameObject buttonContainer;

		[SerializeField]
        GameObject navigationContainer;

		[SerializeField]
		Button bookButtonPrefab;

		[SerializeField]
		RectTransform bookButtonsParent;

		[SerializeField]
		GameObject bookButtonsPopup;

		[SerializeField]
		Button bookButtonPopupPrefab;

		[SerializeField]
		RectTransform bookButtonsPopupParent;

		[SerializeField]
		Color activeButtonColor;

        [SerializeField]
        TimerSettings timerSettings;

		/// <summary>
		/// Buttons built by UpdateBooks under bookButtonsParent. They are rebuilt on every bar
		/// update and cleared on hide and on view destruction.
		/// </summary>
		List<Button> bookButtons;
		/// <summary>
		/// Buttons built under the popup parent. UnregisterBlockToolbar also counts them to decide
		/// whether the Books tool can be re-enabled.
		/// </summary>
		List<Button> bookPopupButtons;

        TeacherToolset teacherToolset;

        private RCFInputBlocker inputBlocker;

		/// <summary>
		/// Owned by this view: instantiated in Awake and destroyed in OnDestroy.
		/// </summary>
		GameObject drawingTools = null;

		Vector2 swipeStartPosition;

		protected void Awake()
		{
			bookButtons = new List<Button>();
			bookPopupButtons = new List<Button>();

			drawingTools = Instantiate(drawingToolsPrefab);
			teacherToolset = drawingTools.GetComponentInChildren<TeacherToolset>();
			teacherToolset.AnnotationsContainerCopy = annotationsCopy.transform;

			if (filterButton != null)
			{
				filterButton.onClick.AddListener(() =>
				{
					AnalyticsTrackerProxy.instance.RegisterButtonClick("Carousel Filter");
					// The carousel is hidden first, and the filter overlay opens only from the
					// hide-completion callback. The overlay receives the tool and navigation
					// containers.
					carousel.Hide(delegate ()
					{
						OpenOverlay<OverlayActivityFilter>(new GameObject[] { buttonContainer, navigationContainer });
					}, true);
				});
			}

            // Used by SetBookPopupEnabled to block input while the book popup is open, and
            // disposed in OnDestroy.
            inputBlocker = new RCFInputBlocker(FindFirstObjectByType<RCFLoader>(), this);
		}

		protected void Start()
		{
			teacherToolset.OnDrawingModeChangedEvent += ToggleDrawingTools;

			// Re-applies filters that are still stored on the proxy when the bar starts.
			if (ClassLessonProxy.instance.ActiveFilters.Count > 0)
			{
				OverlayActivityFilter.ApplyFiltersStatic();
			}
		}

		protected void OnDestroy()
		{
			teacherToolset.OnDrawingModeChangedEvent -= ToggleDrawingTools;

			if (filterButton != null)
			{
				filterButton.onClick.RemoveAllListeners();
			}

			Destroy(drawingTools);

			// The lesson events are unsubscribed only when the proxy instance still exists at
			// teardown.
			if (ClassLessonProxy.instance != null)
			{
				ClassLessonProxy.instance.EventActivityChanged -= OnActivityChangedEvent;
				ClassLessonProxy.instance.EventFilteredActivitiesChanged -= UpdateBarControls;
			}
			ComponentControlBarDownloadLessonButton.OnGoToLessonClicked -= HideTimer;

            inputBlocker.Dispose();
		}

		protected void Update()
		{
			// While this static flag is set, the Android back key and the click-outside check for
			// the book popup are both skipped.
			if (TeacherToolset.ToolsActiveHackForOldUiPlugin) return;

			if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
			{
				// Back ends the lesson only when at most one overlay is showing. Otherwise it does
				// nothing here.
				if (_controller.showingOverlaysCount <= 1)
				{
					ClassLessonProxy.instance.EndLesson();
				}
			}

			DisableBookPopupOnClick();
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			// Removing each handler before adding it leaves a single subscription even if OnCreate
			// runs more than once.
			ClassLessonProxy.instance.EventActivityChanged -= OnActivityChangedEvent;
			ClassLessonProxy.instance.EventActivityChanged += OnActivityChangedEvent;
			ClassLessonProxy.instance.EventFilteredActivitiesChanged -= UpdateBarControls;
			ClassLessonProxy.instance.EventFilteredActivitiesChanged += UpdateBarControls;
			ComponentControlBarDownloadLessonButton.OnGoToLessonClicked += HideTimer;

			UpdateBarControls();
		}

		public override void DestroyView()
		{
			base.DestroyView();

			ClassLessonProxy.instance.EventActivityChanged -= OnActivityChangedEvent;
			ClassLessonProxy.instance.EventFilteredActivitiesChanged -= UpdateBarControls;

			ClearBooks(bookButtons);
			ClearBooks(bookPopupButtons);
		}

		void HideTimer()
		{
			if (timerSettings != null)
			{
				timerSettings.Hide();
			}
		}

		/// <summary>
		/// Each registration adds one entry, so several callers can block the toolbar
		/// independently. Every call disables all tool buttons.
		/// </summary>
		public void RegisterBlockToolbar(object register)
		{
			toolbarBlockers.Add(register);
			for (int i = 0; i < toolButtons.Length; i++)
			{
				toolButtons[i].Button.interactable = false;
			}
		}

		public void UnregisterBlockToolbar(object register)
		{
			// Remove drops one entry, so an object registered twice must unregister twice. The
			// buttons come back only when the list is empty.
			toolbarBlockers.Remove(register);
			if (toolbarBlockers.Count == 0)
			{
				for (int i = 0; i < toolButtons.Length; i++)
				{
					// The Books tool is re-enabled only when the popup holds book buttons.
					// Otherwise it stays non-interactable.
					if(toolButtons[i].GetTarget()!= ToolButton.ToolMenu.Books || bookPopupButtons.Count > 0) {
						if (toolButtons[i].Button != null) {
							toolButtons[i].Button.interactable = true;
						}
					}
				}
			}
		}

		public void ToggleTimer() {

		}

		/// <summary>
		/// Image i shows the icon for sourceTypes[i], and images beyond the list are hidden. For
		/// example, 2 types and 3 images leave the third image inactive.
		/// </summary>
		public static void SetActivityIcons(List<string> sourceTypes, Image[] images)
		{
			for (int i = 0; i < images.Length; i++)
			{
				if (i >= sourceTypes.Count)
				{
					images[i].gameObject.SetActive(false);
				}
				else
				{
					images[i].gameObject.SetActive(true);
					string stype = sourceTypes[i];
					// The sprite path is "icon-" plus the upper-cased type, so "abc" loads
					// "icon-ABC".
					Sprite sprite = Resources.Load<Sprite>("icon-" + stype.ToUpper());
					if (sprite == null)
					{
						// A missing sprite leaves the image active with its previous sprite and
						// only logs an error.
						Debug.LogError("Activity icon not found for sourcetype: " + stype);
						continue;
					}
					images[i].sprite = sprite;
				}
			}
		}

		/// <summary>
		/// Wires the tool buttons and arrows for this showing. OnHideStart undoes the same
		/// listeners, so repeated show and hide cycles do not stack them.
		/// </summary>
		protected override void OnShowStart(object data = null)
		{
			base.OnShowStart(data);

			UpdateBarControls();

			foreach (ToolButton toolButton in toolButtons)
			{
				// Each tool button receives ToggleBookPopup as its Books action.
				toolButton.Start(this, buttonContainer, navigationContainer, delegate () 
				{
					ToggleBookPopup();
				}
				);
			}

			buttonNextActivity.onClick.AddListener(OnNextArrowClicked);
			buttonPreviousActivity.onClick.AddListener(OnPreviousArrowClicked);
			buttonCarouselToggle.onClick.AddListener(OnCarouselToggleButtonPressed);

			if (ErrorPopupProxy.instance.IsPopupOpen)
			{
				// When an error popup is already open, its "Go back" button also ends the lesson.
				ErrorPopupProxy.instance.CurrentPopup.AddExtraCallbackToButton("Go back", OnErrorBack);
			}

			// The popup starts closed, which also releases any input block left by the inline
			// blocker.
			SetBookPopupEnabled(false);

			UpdateBarControls();
		}

		/// <summary>
		/// Mirrors OnShowStart by disposing the tool buttons, removing the arrow listeners and
		/// destroying the book buttons.
		/// </summary>
		protected override void OnHideStart()
		{
			base.OnHideStart();

			foreach (ToolButton toolButton in toolButtons)
			{
				toolButton.Dispose();
			}

			buttonNextActivity.onClick.RemoveListener(OnNextArrowClicked);
			buttonPreviousActivity.onClick.RemoveListener(OnPreviousArrowClicked);
			buttonCarouselToggle.onClick.RemoveListener(OnCarouselToggleButtonPressed);

			ClearBooks(bookButtons);
			ClearBooks(bookPopupButtons);
		}

		void OnErrorBack()
		{
			ClassLessonProxy.instance.EndLesson();
		}

		void OpenBook(PrintPageReference printedBook)
		{
			// Closing the popup first unblocks input before the book overlay opens with the
			// selected reference.
			SetBookPopupEnabled(false);

			AnalyticsTrackerProxy.instance.RegisterButtonClick("Open Printed Book", buttonValueString: printedBook?.Book?.BookName);
			OpenOverlay<TORLAVAN.View.OverlayBookSpreadView>(printedBook);
		}

		void UpdateBarControls()
		{
			UpdateBarControls(null);
		}

		/// <summary>
		/// With a non-null argument the bar previews that activity, as the arrows do while the
		/// carousel is visible, without changing the proxy's current activity. A null argument
		/// falls back to the current activity.
		/// </summary>
		void UpdateBarControls(ActivitySetVO overrideCurrentActivity)
		{
			if (overrideCurrentActivity == null)
			{
				overrideCurrentActivity = ClassLessonProxy.instance.currentActivity;
			}


			// If the activity is not in the filtered list, IndexOf gives -1. The previous arrow is
			// then hidden, and the slide counter shows 0.
			int indexOfCurrentActivity = ClassLessonProxy.instance.FilteredActivities.IndexOf(overrideCurrentActivity);
			SetActivityIcons(overrideCurrentActivity.SourceTypes, ActivityIcons);

			UpdateBooks(bookButtonsParent, bookButtonPrefab, bookButtons);
			UpdateBooks(bookButtonsPopupParent, bookButtonPopupPrefab, bookPopupButtons);

			// Example with 5 filtered activities: at index 4 the next arrow hides and the
			// next-lesson container shows; at index 0 the previous arrow hides and the
			// previous-lesson container shows.
			buttonNextActivity.gameObject.SetActive(indexOfCurrentActivity < ClassLessonProxy.instance.FilteredActivities.Count - 1);
			buttonPreviousActivity.gameObject.SetActive(indexOfCurrentActivity > 0);

			if (containerNextLesson != null)
			{
				containerNextLesson.gameObject.SetActive(indexOfCurrentActivity == ClassLessonProxy.instance.FilteredActivities.Count - 1);
				// The second argument is the lesson offset: 1 for the next lesson, -1 for the
				// previous one.
				containerNextLesson.Setup(ClassLessonProxy.instance.currentLesson, 1);
			}

			if (containerPreviousLesson != null)
			{
				containerPreviousLesson.gameObject.SetActive(indexOfCurrentActivity == 0);
				containerPreviousLesson.Setup(ClassLessonProxy.instance.currentLesson, -1);
			}


			// References [12, 13] build "p. 12, 13  " before "Title: Activity". With no references
			// the prefix is empty.
			string pagesText = overrideCurrentActivity.PrintPageReferences.Count == 0 ? "" : "p. ";
			for (int i = 0; i < overrideCurrentActivity.PrintPageReferences.Count; i++)
			{
				pagesText += overrideCurrentActivity.PrintPageReferences[i];
				pagesText += i < overrideCurrentActivity.PrintPageReferences.Count - 1 ? ", " : "  ";
			}
			textActivityName.text = pagesText + ClassLessonProxy.instance.currentLesson.title + ": " + overrideCurrentActivity.Title;
			// The counter is 1-based, so index 0 displays "1".
			textCurrentSlide.text = (indexOfCurrentActivity + 1).ToString();
			textNumSlides.text = ClassLessonProxy.instance.FilteredActivities.Count.ToString();

			if (greenFilterIndicator != null)
			{
				// The indicator lights when there are several filters, or exactly one that is
				// non-empty. A single empty string counts as no filter.
				greenFilterIndicator.enabled = ClassLessonProxy.instance.ActiveFilters.Count > 1 || (ClassLessonProxy.instance.ActiveFilters.Count > 0 && !string.IsNullOrEmpty(ClassLessonProxy.instance.ActiveFilters[0]));
			}
		}

		List<object> toolbarBlockers = new List<object>();

		/// <summary>
		/// Runs every frame. A left click is converted into the popup parent's local space through
		/// uiCamera, and if it lands outside that rect the popup closes. When the conversion fails,
		/// nothing happens.
		/// </summary>
		void DisableBookPopupOnClick()
		{
			if (bookButtonsPopupParent && Input.GetMouseButtonDown(0))
			{
				if (RectTransformUtility.ScreenPointToLocalPointInRectangle(bookButtonsPopupParent, Input.mousePosition, uiCamera, out Vector2 pos))
				{
					if (!bookButtonsPopupParent.rect.Contains(pos))
					{
						SetBookPopupEnabled(false);
					}
				}
			}
		}

		void ToggleBookPopup()
		{
			if (bookButtonsPopup)
			{
				SetBookPopupEnabled(!bookButtonsPopup.activeSelf);
			}
		}

		/// <summary>
		/// Input is blocked when the popup opens and unblocked when it closes, even if no popup
		/// object is assigned.
		/// </summary>
		void SetBookPopupEnabled(bool enabled)
		{
			if (bookButtonsPopup)
			{
				bookButtonsPopup.SetActive(enabled);
			}

			if(enabled) {
				inputBlocker.BlockInput();
			} else {
                inputBlocker.UnblockInput();
			}
		}

		/// <summary>
		/// Listeners are removed before Destroy, because Destroy only takes effect later in the
		/// frame and a click could still reach the old button.
		/// </summary>
		void ClearBooks(List<Button> buttons)
		{
			for (int i = 0; i < buttons.Count; i++)
			{
				buttons[i].onClick.RemoveAllListeners();
				Destroy(buttons[i].gameObject);
			}

			buttons.Clear();;
		}

		/// <summary>
		/// Builds one button per print page reference of the current lesson, not of the activity.
		/// It does nothing beyond clearing when the parent or prefab is unset.
		/// </summary>
		void UpdateBooks(RectTransform bookParent, Button bookPrefab, List<Button> buttons)
		{
			ClearBooks(buttons);

			if (bookParent == null || bookPrefab == null)
			{
				return;
			}

			foreach (var printPageRef in ClassLessonProxy.instance.currentLesson.printPageReferences)
			{

				Button button = Instantiate(bookPrefab, bookParent.transform);
				// The foreach variable is a fresh variable on each iteration, so each lambda opens
				// its own reference.
				button.onClick.AddListener(() => OpenBook(printPageRef));

				// The student subclass shows a generic label, while other bars show the book name.
				if(this is OverlayControlbarStudent) {
					button.GetComponentInChildren<Text>().text = "Open book page";
				} else {
					button.GetComponentInChildren<Text>().text = printPageRef.Book.BookName;
				}

				

				buttons.Add(button.GetComponent<Button>());
			}
		}

		void OnActivityChangedEvent()
		{
			UpdateBarControls();
		}

		void OnCarouselToggleButtonPressed()
		{
			if (carousel.Visible)
			{
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Carousel Hide");
				carousel.Hide(null, true);
			}
			else
			{
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Carousel Show");
				carousel.Show();
			}
		}

		/// <summary>
		/// Drawing mode on hides every direct child of this bar, and off shows them again. The
		/// toolset itself is always made active before its mode is set.
		/// </summary>
		void ToggleDrawingTools(bool value)
		{
			foreach (Transform child in transform)
			{
				child.gameObject.SetActive(!value);
			}

			teacherToolset.gameObject.SetActive(true);
			teacherToolset.DrawingModeEnabled = value;

			Canvas canvas = GetComponentInParent<Canvas>();
			// Turning the parent Canvas off and on in the same call makes it redraw with the
			// changed children. A missing Canvas would throw here.
			canvas.enabled = false;
			canvas.enabled = true;
		}

		/// <summary>
		/// With the carousel hidden, the proxy moves to the next filtered activity and the timer
		/// hides. With the carousel shown, only the carousel scrolls, and the bar previews the
		/// activity it returns.
		/// </summary>
		void OnNextArrowClicked()
		{
			if (!carousel.Visible)
			{
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Next Activity");
				ClassLessonProxy.instance.NextFilteredActivity();
				HideTimer();
			}
			else
			{
				UpdateBarControls(carousel.ScrollOfset(1));
			}
		}

		/// <summary>
		/// Same as the next arrow, but moving one activity back.
		/// </summary>
		void OnPreviousArrowClicked()
		{
			if (!carousel.Visible)
			{
				AnalyticsTrackerProxy.instance.RegisterButtonClick("Previous Activity");
				ClassLessonProxy.instance.PrevFilteredActivity();
				HideTimer();
			}
			else
			{
				UpdateBarControls(carousel.ScrollOfset(-1));
			}
		}

        /// <summary>
        /// One serialized entry per tool button. Start wires it to the owning view, Dispose unwires
        /// it, and the target selects what a click does.
        /// </summary>
        [Serializable]
        public class ToolButton : IDisposable
        {
            public enum ToolMenu
            {
                Units,
                Settings,
                Filter,
                Rewards,
                DrawingTools,
                TeacherTimer,
				Books,
            }

            public Button Button => button;
            public Image ButtonIcon => buttonIcon;

            [SerializeField]
            Button button;
            [SerializeField]
            Image buttonIcon;
            [SerializeField]
            ToolMenu target;

            private UView.AbstractView view;
            private GameObject buttonContainer;
            private GameObject navigationContainer;
			private Action bookButtonAction;
			

            public void Start(UView.AbstractView view, GameObject buttonContainer, GameObject navigationContainer, System.Action bookButtonAction)
            {
                this.view = view;
                this.buttonContainer = buttonContainer;
                this.navigationContainer = navigationContainer;
				this.bookButtonAction = bookButtonAction;
				button.onClick.AddListener(OnClick);

				// When USB is enabled, the Rewards tool hides its whole parent object rather than
				// only the button.
				if(target == ToolMenu.Rewards && USBManager.IsUSBEnabled) {
					Button.transform.parent.gameObject.SetActive(false);
				}
            }

            public ToolMenu GetTarget() {
                return target;
            }

            public void Dispose()
            {
                button.onClick.RemoveListener(OnClick);
            }

            /// <summary>
            /// Every target except TeacherTimer hides the timer first. TeacherTimer has no case
            /// below, so its click does nothing further here.
            /// </summary>
            void OnClick()
			{
                if (target != ToolMenu.TeacherTimer) {
                    (view as OverlayControlbar).HideTimer();
                }

                switch (target)
				{
					case ToolMenu.Units:
						AnalyticsTrackerProxy.instance.RegisterButtonClick("Tool Exit To Units");
						ClassLessonProxy.instance.EndLesson();
						break;
					case ToolMenu.Settings:
						AnalyticsTrackerProxy.instance.RegisterButtonClick("Tool Settings");
						view.OpenOverlay<ViewSettings>(view);
						break;
					case ToolMenu.Books:
						AnalyticsTrackerProxy.instance.RegisterButtonClick("Tool Books");
						// This is the popup toggle passed in by OverlayControlbar.OnShowStart.
						bookButtonAction();
						break;
					case ToolMenu.Filter:
						AnalyticsTrackerProxy.instance.RegisterButtonClick("Tool Filter");
						view.OpenOverlay<OverlayActivityFilter>(new GameObject[] { buttonContainer, navigationContainer });
						break;
					case ToolMenu.Rewards:
						AnalyticsTrackerProxy.instance.RegisterButtonClick("Tool Rewards");
						view.OpenOverlay<OverlayStudentManagement>();
						break;
					case ToolMenu.DrawingTools:
						AnalyticsTrackerProxy.instance.RegisterButtonClick("Tool Drawing");
						AnalyticsTrackerProxy.instance.SendStartAnnotationsTiming();
						(view as OverlayControlbar).ToggleDrawingTools(true);
						break;
				}
			}
		}
	}

	public class OverlayControlbarStudent : OverlayControlbar { }

}
