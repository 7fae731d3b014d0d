/*
 * Lays out one UnitPoint per unit area on a map and animates the map in and out. Setup must run
 * first: it builds the point list that Show and Hide walk, then leaves the object inactive with
 * the clouds and title fully transparent so Show can fade them in. Show and Hide stop any running
 * routine before starting their own, so a later call replaces an earlier one midway. A press on
 * any point raises EventUnitSelected with that point's area.
 */
using System.Collections.Generic;
using DG.Tweening;
using TORLAVAN.Islands;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.Components
{
	public class UnitOverview : MonoBehaviour
	{
		public delegate void UnitOverviewEvent(UnitOverview sender, UnitArea area);

		[Header("Components")]

		[SerializeField]
		RectTransform _containerMap;
		[SerializeField]
		RectTransform _containerTop;
		[SerializeField]
		private Image _imageClouds;
		[SerializeField]
		private CanvasGroup _groupTitle;

		[Header("Prefabs")]

		[SerializeField]
		private UnitPoint _prefabUnitPoint;

		List<UnitPoint> _points;


		public event UnitOverviewEvent EventUnitSelected;

		public void Setup(List<UnitArea> units)
		{
			_points = new List<UnitPoint>();

			int i = 0;
			int l = units.Count;
			// With more than 12 units the grid uses three rows and tighter 155 spacing; otherwise
			// it uses two rows at 175.
			int columns = l > 12 ? 3 : 2;
			float horizontalSpacing = l > 12 ? 155 : 175;
			float verticalSpacing = 175;
			for (; i < l; i++)
			{
				int c = i % columns;
				int r = Mathf.FloorToInt(((float)i) / columns);

				float offset = c % 2 == 1 ? horizontalSpacing * 0.5f : 0;
				var area = units[i];
				var point = Instantiate(_prefabUnitPoint, _containerMap);
				// c picks the row, stepping down from y 30, and r picks the column; odd rows shift
				// half a step right. With 5 units the points land at (0,30), (87.5,-145),
				// (175,30), (262.5,-145), (350,30).
				point.GetComponent<RectTransform>().anchoredPosition = new Vector2(offset + r * horizontalSpacing, 30 + c * -verticalSpacing);
				point.Setup(area, i + 1);
				point.button.onClick.AddListener(() =>
				{
					HandlePointPressedEvent(point);
				});
				_points.Add(point);

			}

			var areap = _containerMap.anchoredPosition;
			// Shifts the map left by half the width spanned by the columns; for 5 units that is
			// -2*0.5*175 = -175, then -43.75 more gives -218.75.
			areap.x = -Mathf.FloorToInt((i - 1) / (float)columns) * 0.5f * horizontalSpacing;
			areap.x -= horizontalSpacing * 0.25f; //Adjust to the center;
			_containerMap.anchoredPosition = areap;

			gameObject.SetActive(false);

			//For animation
			_imageClouds.color = _imageClouds.color.WithAlpha(0);
			_groupTitle.alpha = 0;
		}

		void HandlePointPressedEvent(UnitPoint point)
		{
			if (EventUnitSelected != null)
			{
				EventUnitSelected(this, point.area);
			}
		}

		public void Show()
		{
			gameObject.SetActive(true);

			_containerMap.gameObject.SetActive(false);
			_containerTop.gameObject.SetActive(false);

			StopAllCoroutines();
			StartCoroutine(RoutineShow());
		}

		System.Collections.IEnumerator RoutineShow()
		{
			int i = 0;
			int l = _points.Count;
			for (; i < l; i++)
			{
				_points[i].gameObject.SetActive(false);
			}

			// Points are hidden first so they can pop in one by one, 0.08 s apart, after the
			// clouds and title have started fading in.
			yield return new WaitForSeconds(0.3f);

			_containerMap.gameObject.SetActive(true);

			//Animate cloud layer to uncover the background
			DOTween.Kill(_imageClouds);
			_imageClouds.DOColor(_imageClouds.color.WithAlpha(1), 0.6f).SetEase(Ease.OutQuad);

			yield return new WaitForSeconds(0.1f);

			_containerTop.gameObject.SetActive(true);

			DOTween.Kill(_groupTitle);
			DOTween.To(() => _groupTitle.alpha, x => _groupTitle.alpha = x, 1, 0.3f).SetEase(Ease.OutQuad);

			i = 0;
			for (; i < l; i++)
			{
				_points[i].gameObject.SetActive(true);
				_points[i].Show(0.08f * i);
			}
		}

		public void Hide()
		{
			StopAllCoroutines();
			StartCoroutine(RoutineHide());
		}

		System.Collections.IEnumerator RoutineHide()
		{
			int i = 0;
			int l = _points.Count;
			for (; i < l; i++)
			{
				_points[i].Hide();
			}

			DOTween.Kill(_groupTitle);
			DOTween.To(() => _groupTitle.alpha, x => _groupTitle.alpha = x, 0, 0.3f).SetEase(Ease.OutQuad);

			DOTween.Kill(_imageClouds);
			_imageClouds.DOColor(_imageClouds.color.WithAlpha(0), 0.6f).SetEase(Ease.OutQuad);

			// The wait matches the 0.6 s cloud fade, so the object is deactivated only after that
			// fade finishes.
			yield return new WaitForSeconds(0.6f);

			_containerMap.gameObject.SetActive(false);
			this.gameObject.SetActive(false);
		}
	}
}
