/*
 * Runs the page buttons and indicator pips. Clicking next or prev disables every button, moves
 * Page by one and raises the matching event with the new page. The buttons stay disabled until
 * TurnPage re-enables them, limits prev and next to valid directions and highlights the current
 * pip. SetTotalPages must be called before paging so that TotalPages and the visible pips are set.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

namespace TORLAVAN.Student.View
{
	public class PaginationControls : MonoBehaviour
	{
		[Header("Buttons")]
		[SerializeField]
		List<Button> nextButtons = new List<Button>();
		[SerializeField]
		List<Button> prevButtons = new List<Button>();

		[Header("Pips")]
		[SerializeField]
		Color selectedColor = Color.white;
		[SerializeField]
		Color unselectedColor = Color.white;
		[SerializeField]
		List<Image> pips;

		private int currentPage = 0;
		public int TotalPages { get; private set; }
		public int Page 
		{
			get
			{
				return currentPage;
			}
			private set
			{
				if (value == currentPage) return;
				currentPage = value;
			}
		}

		/// <summary>
		/// Both events start with empty handlers, so invoking them never needs a null check.
		/// </summary>
		public event Action<int> OnNextPageClicked = (a) => { };
		public event Action<int> OnPrevPageClicked = (a) => { };

		public void SetTotalPages(int totalPages)
		{
			TotalPages = totalPages;

			for (int i = 0; i < pips.Count; i++)
			{
				// Pips beyond the page count are hidden; with 3 pages, pips 0 to 2 show.
				pips[i].gameObject.SetActive(i < TotalPages);
			}

			UpdateButtonsInteractability(Page);
		}

		public void SetPage(int page, bool instantTurn = false)
		{
			Page = Mathf.Clamp(page, 0, TotalPages);

			if (instantTurn) TurnPage();
		}
		public void TurnPage()
		{
			// Re-enables all buttons first, undoing the lock set by a click, before narrowing them
			// by page.
			SetButtonsInteractable(true);
			
			UpdateButtonsInteractability(currentPage);
			UpdatePips(Page);
		}

		protected void Start()
		{
			// Listeners are added in Start and removed in OnDestroy, which keeps the pair
			// balanced.
			foreach (var nextButton in nextButtons)
			{
				nextButton.onClick.AddListener(HandleNextPageClicked);
			}

			foreach (var prevButton in prevButtons)
			{
				prevButton.onClick.AddListener(HandlePrevPageClicked);
			}
		}

		protected void OnDestroy()
		{
			foreach (var nextButton in nextButtons)
			{
				nextButton.onClick.RemoveListener(HandleNextPageClicked);
			}

			foreach (var prevButton in prevButtons)
			{
				prevButton.onClick.RemoveListener(HandlePrevPageClicked);
			}
		}

		void HandlePrevPageClicked()
		{
			SetButtonsInteractable(false);

			Page--;
			OnPrevPageClicked(Page);
		}

		void HandleNextPageClicked()
		{
			SetButtonsInteractable(false);
			Page++;
			OnNextPageClicked(Page);
		}

		void SetButtonsInteractable(bool state)
		{
			foreach (var prevButton in prevButtons)
			{
				prevButton.interactable = state;
			}

			foreach (var nextButton in nextButtons)
			{
				nextButton.interactable = state;
			}
		}

		void UpdatePips(int page)
		{
			for (int i = 0; i < pips.Count; i++)
			{
				var dot = pips[i];
				dot.color = i == page ? selectedColor : unselectedColor;
				// With one page or fewer, every pip is hidden.
				dot.gameObject.SetActive(TotalPages > 1 && i < TotalPages);
			}
		}

		void UpdateButtonsInteractability(int page)
		{
			foreach (var prevButton in prevButtons)
			{
				prevButton.interactable = page > 0;
			}

			foreach (var nextButton in nextButtons)
			{
				// With 3 pages, page 0 disables prev and page 2 disables next.
				nextButton.interactable = page < (TotalPages - 1);
			}
		}
	}
}
