/*
 * Shows a lesson's activity sets as a paged grid of panels, opens on the page holding a focus
 * activity, and reports either the activity the student picks or that the overlay was dismissed.
 * OnCreate builds the close button and a PaginationController, which Update ticks every frame and
 * DestroyView disposes. OnShowStart fills the grid and _panels from an ActivitySelectVO, and
 * OnHideComplete unloads and clears them, so each showing starts from an empty list. A press on a
 * hardlocked activity opens OverlayHardlockMessage instead of raising EventActivitySelected.
 */
using System.Collections.Generic;
using Analytics;
using DG.Tweening;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Student.Model;
using TORLAVAN.Student.View.Components;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;
using UView;

namespace TORLAVAN.Student.View
{
	public class OverlayActivitySelect : AbstractTORLAVANView
	{
		public event OverlayActivitySelectEvent EventActivitySelected;
		public event OverlayActivitySelectEvent EventClosed;
		/// <summary>
		/// The starting page in OnShowStart is computed from this constant rather than asked of the
		/// grid, so it has to match how many panels the grid lays out per page.
		/// </summary>
		private const int ACTIVITIES_PER_PAGE = 6;
		
		[Header("Components")]
		[SerializeField] private Text _textLessonTitle;
		[SerializeField] private ScrollRect _scroll;
		[SerializeField] private ActivityContainerGrid activityContainerGrid;
		
		[Header("Prefabs")]
		[SerializeField] private Button closeButtonPrefab;
		[SerializeField] private PaginationControls paginationPrefab;
		[SerializeField] private RectTransform _buttonCloseRoot;
		[SerializeField] private RectTransform _paginationRoot;

		private bool _wasInside;
		/// <summary>
		/// Filled in OnShowStart and owned here until OnHideComplete unloads every panel and
		/// empties the list.
		/// </summary>
		private List<ActivityPanel> _panels;
		
		private PaginationController paginationHandler;
		private Button _buttonClose;

		protected override void OnCreate()
		{
			_panels = new List<ActivityPanel>();

			GameObject buttonCloseRoot = Instantiate(closeButtonPrefab.gameObject, _buttonCloseRoot);
			// GetComponentInChildren lets the Button sit on the prefab root or anywhere beneath
			// it.
			_buttonClose = buttonCloseRoot.GetComponentInChildren<Button>();
			_buttonClose.onClick.AddListener(HandleClosePressed);

			GameObject paginationObj = Instantiate(paginationPrefab.gameObject, _paginationRoot);
			PaginationControls pagingControls = paginationObj.GetComponent<PaginationControls>();
			paginationHandler = new PaginationController(_scroll, pagingControls);
		}

		public override void DestroyView()
		{
			base.DestroyView();
			paginationHandler.Dispose();
		}

		protected override void Update()
		{
			base.Update();
			paginationHandler.Update();
		}

		protected override void OnShowStart(object data)
		{
			AnalyticsTrackerProxy.instance.RegisterScreenView("Lesson Selection (Island)");
			
			// data must be an ActivitySelectVO: with `as`, any other type gives null and the next
			// line throws.
			ActivitySelectVO args = data as ActivitySelectVO;
			ActivitySetVO curActivitySet = args.focus;
			LessonVO lesson = args.lesson;
			_textLessonTitle.text = lesson.title;
			
			List<ActivitySetVO> activitySetList = lesson.activitySets;
			
			// Only activities NOT locked & NOT complete are playable
			if (curActivitySet == null)
			{
				// With no focus supplied, the first set in lesson order that is neither locked nor
				// passed becomes the focus; if every set is locked or passed, the focus stays
				// null.
				for (int i = 0; i < activitySetList.Count; i++)
				{
					ActivitySetVO activitySet = activitySetList[i];
					
					if(!StudentProgressProxy.instance
					   .IsActivityLocked(activitySet) && !StudentProgressProxy.instance.IsActivityPassed(activitySet))
					{
						curActivitySet = activitySet;
						break;
					}
				}
			}

			// Stays 0 when the focus is null or not in the list, so the first page is shown; e.g.
			// a focus at index 13 gives 13 / 6 = 2.17, floored to page 2, the third page.
			int activityIndex = 0;
			for (int i = 0; i < activitySetList.Count; i++)
			{
				ActivitySetVO activitySet = activitySetList[i];
				ActivityPanel panel = activityContainerGrid.AddActivitySet(activitySet);
				// The lambda captures the loop-local panel, so each button reports its own panel
				// rather than the last one added.
				panel.button.onClick.AddListener(() => HandleActivityPressed(panel));
				_panels.Add(panel);

				if (curActivitySet != null && activitySet == curActivitySet)
				{
					activityIndex = i;
				}
			}

			// For a lesson with no activity sets this returns before OnShowComplete and the appear
			// sound, leaving the show unfinished.
			if (_panels.Count == 0) return;
			
			//Find the container for this activity, and alter the pagination to show it
			Canvas.ForceUpdateCanvases();
			// TotalPages is read only after the forced canvas update, so the panels added above
			// are already laid out.
			paginationHandler.SetTotalPages(activityContainerGrid.TotalPages);
			int activityContainerIndex = Mathf.FloorToInt(activityIndex / (float)ACTIVITIES_PER_PAGE);
			paginationHandler.SetPage(activityContainerIndex, true);
			OnShowComplete();
			AudioProxy.instance.Play("lessonAppear");
		}
		
		protected override void OnHideStart()
		{
			AudioProxy.instance.Play("lessonDisappear");
			// Killing tweens on this transform first stops an earlier tween from fighting the 0.3
			// s shrink to 0.8 scale, whose completion calls OnHideComplete.
			DOTween.Kill(transform);

			transform
				.DOScale(Vector3.one * 0.8f, 0.3f)
				.SetEase(Ease.InBack)
				.OnComplete(OnHideComplete);
			
			AnalyticsTrackerProxy.instance.CloseOverlayScreen("Lesson Selection (Island)");
		}

		protected override void OnHideComplete()
		{
			for (int i = 0, n = _panels.Count; i < n; i++)
			{
				_panels[i].Unload();
			}

			_panels.Clear();

			base.OnHideComplete();
		}

		private void HandleActivityPressed(ActivityPanel panel)
		{
			AudioProxy.instance.Play("buttonTap");

			// The hardlock check comes before the normal lock check, and the debug unlock-all flag
			// skips it; the press then opens the hardlock message and neither raises the event nor
			// closes this overlay.
			if(panel.activity.IsHardLocked &&  !DebugProxy.IsDebugUnlockAllActivities)
			{
				_controller.OpenOverlay<OverlayHardlockMessage>(new HardlockVO(CourseProxy.instance.CurrentCourse.MessageLocked, false,CourseProxy.instance.courseHardlockPoint), this);
				return;
			}

			// A locked set that is not hardlocked does nothing beyond the tap sound.
			if(!StudentProgressProxy.instance.IsActivityLocked(panel.activity))
			{
				if (EventActivitySelected != null)
				{
					EventActivitySelected(this, panel.activity);
				}

				CloseOverlay(this);
			}
		}

		private void HandleClosePressed()
		{
			AnalyticsTrackerProxy.instance.RegisterButtonClick("Close Activity Select");

			if (EventClosed != null)
			{
				EventClosed(this, null);
			}

			CloseOverlay(this);
		}

		/// <summary>
		/// EventClosed uses the same signature and always passes null as the activity.
		/// </summary>
		public delegate void OverlayActivitySelectEvent(OverlayActivitySelect sender, ActivitySetVO activity);
	}
}
