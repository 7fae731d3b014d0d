/*
 * Links a ScrollRect to PaginationControls. Dragging maps the scroll position to the nearest page,
 * page buttons set a new target, and Update eases the scroll toward that target. This class is not
 * a component, so its owner must call Update every frame. The owner must also call Dispose on
 * teardown to detach the scroll and button listeners.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TORLAVAN.Student.View
{
	public class PaginationController : IDisposable
	{
		ScrollRect scrollRect;
		ScrollRectDragEvents scrollControls;
		PaginationControls paginationControls;

		bool dragging = false;

		float targetX;
		float TargetX
		{
			get
			{
				return targetX;
			}
			set
			{
				// When TotalPages is 1 the page fraction is 0/0, which is NaN, and it becomes 0
				// here.
				targetX = float.IsNaN(value) ? 0f : value;
			}
		}

		public PaginationController(ScrollRect scrollRect, PaginationControls paginationControls)
		{
			this.scrollRect = scrollRect;
			// Reuses an existing ScrollRectDragEvents or adds one, so drag start and end can be
			// tracked.
			scrollControls = scrollRect.gameObject.GetComponent<ScrollRectDragEvents>();
			if (scrollControls == null)
				scrollControls = scrollRect.gameObject.AddComponent<ScrollRectDragEvents>();

			scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
			scrollControls.onDrag += (obj) => { dragging = true; };
			scrollControls.onEndDrag += (obj) => { dragging = false; };

			this.paginationControls = paginationControls;
			this.paginationControls.OnNextPageClicked += OnPageButtonClicked;
			this.paginationControls.OnPrevPageClicked += OnPageButtonClicked;
		}

		public void Dispose()
		{
			scrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);
			paginationControls.OnNextPageClicked -= OnPageButtonClicked;
			paginationControls.OnPrevPageClicked -= OnPageButtonClicked;
		}

		public void Update()
		{
			// Easing is suspended while the user drags, so the drag keeps control of the scroll.
			if (dragging) return;

			var spacing = 1f / (paginationControls.TotalPages - 1);
			// With 5 pages the spacing is 0.25, so at 60 fps each frame moves about 8% of the
			// remaining distance.
			scrollRect.horizontalNormalizedPosition = Mathf.Lerp(scrollRect.horizontalNormalizedPosition, TargetX, 20 * spacing * Time.deltaTime);
		}

		void OnScrollValueChanged(Vector2 scrollPos)
		{
			// For 5 pages, a position of 0.6 rounds 2.4 to page 2, whose target is 0.5, so the
			// scroll snaps there on release.
			var newPage = Mathf.RoundToInt(scrollPos.x * (paginationControls.TotalPages - 1));
			if (dragging)
			{
				paginationControls.SetPage(newPage, true);

				TargetX = (float)newPage / (float)((paginationControls.TotalPages - 1));
			}
		}

		void OnPageButtonClicked(int newPage)
		{
			// PaginationControls has already changed its Page before raising the event, so newPage
			// is the destination.
			var tX = (float)newPage / (float)(paginationControls.TotalPages - 1);
			TargetX = tX;

			paginationControls.TurnPage();
		}

		internal void SetTotalPages(int pages)
		{
			paginationControls.SetTotalPages(pages);
		}

		internal void SetPage(int page, bool instantTurn)
		{
			if (instantTurn)
			{
				var tX = (float)page / (float)(paginationControls.TotalPages - 1);
				TargetX = tX;

				// Jumps the scroll straight to the target instead of easing.
				scrollRect.horizontalNormalizedPosition = TargetX;
			}

			paginationControls.SetPage(page, instantTurn);
		}
	}
}
