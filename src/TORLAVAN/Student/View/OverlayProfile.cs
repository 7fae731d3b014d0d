/*
 * Profile overlay with a close button, guide-name labels, and toggles that each show or hide a
 * paired GameObject; it blocks input through InputBlockerProxy from creation until hide completes.
 * Showing loads UMA, completes the show at once and then plays the intro; hiding plays the outro
 * and then completes. From OnCreate until OnHideStart it listens to the view controller and closes
 * itself when ViewLoad starts showing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TORLAVAN.Student.View.Components;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TORLAVAN.Model;
using TORLAVAN.UMA;
using TORLAVAN.View;
using UView;

namespace TORLAVAN.Student.View
{
	public class OverlayProfile : AbstractTORLAVANView
	{
		public static readonly int HASH_INTRO = Animator.StringToHash("intro");
	
		[Header("Components")]
		[SerializeField] private Button _buttonClose;
		[SerializeField] private ScreenAnimator screenAnimator;
		[SerializeField] private RectTransform profileFieldsContainer;
		[SerializeField] private UserProfileFields profileFieldsPrefab;

		[SerializeField] private Text jetText;
		[SerializeField] private Text maisieText;

		[SerializeField] private List<ToggleToGameObject> toggleSet;

		private TabButton _activeTab;

		protected override void OnCreate()
		{
			_buttonClose.onClick.AddListener(HandleClosePressed);
			_controller.EventShowStart += HandleEventShowStart;
			
			// Both labels come from the current guide type, so each guide's name follows the
			// selected guide set.
			jetText.text = CharacterGuideNameHelper.GetGuideName(ItemProxy.instance.CurrentGuideType, CharacterGuide.Jet);
			maisieText.text = CharacterGuideNameHelper.GetGuideName(ItemProxy.instance.CurrentGuideType, CharacterGuide.Maise);

			for (var i = 0; i < toggleSet.Count; i++)
			{
				var t2go = toggleSet[i];
				// A toggle inactive at creation gets no listener, and its paired object is not
				// synced; only a warning is logged.
				if (!t2go.Toggle.isActiveAndEnabled)
				{
					Debug.LogWarning($"Toggle '{t2go.Toggle.name}' is (temporarily) disabled!");
					continue;
				}
				// t2go is a per-iteration local, so each listener drives its own toggle's paired
				// object.
				t2go.Toggle.onValueChanged.AddListener((isOn) =>
				{
					OnToggleToggled(t2go, isOn);
				});
				// Syncs the paired object with the toggle's initial state.
				OnToggleToggled(t2go, t2go.Toggle.isOn);
			}

			Instantiate(profileFieldsPrefab, profileFieldsContainer);
			
			// Unregistered only in OnHideComplete, so input stays blocked until the outro
			// finishes.
			InputBlockerProxy.instance.RegisterBlocker(this);
		}

		protected override void OnHideComplete()
		{
			base.OnHideComplete();
			InputBlockerProxy.instance.UnregisterBlocker(this);
		}

		private void OnToggleToggled(ToggleToGameObject t2go, bool isOn)
		{
			t2go.Activates.SetActive(isOn);
		}

		protected override void OnShowStart(object data)
		{
			StartCoroutine(WaitAndShow());
		}

		private IEnumerator WaitAndShow()
		{
			UMAProxy.instance.Load();
			// The show is marked complete before the intro plays, so the view counts as shown
			// while the intro animation still runs.
			OnShowComplete();
			
			yield return screenAnimator.PlayIntro(0.5f);
		}

		protected override void OnHideStart()
		{
			_controller.EventShowStart -= HandleEventShowStart;
			
			StartCoroutine(WaitAndHide());
		}

		private IEnumerator WaitAndHide()
		{
			// OnHideComplete waits for the outro to finish.
			yield return screenAnimator.PlayOutro(0f);
			
			OnHideComplete();
		}

		private void HandleClosePressed()
		{
			CloseOverlay(this);
		}

		private void HandleEventShowStart(ViewController sender, Type view, ViewDisplayMode mode)
		{
			// Only the start of ViewLoad closes the overlay; other views are ignored.
			if (view == typeof(ViewLoad))
			{
				CloseOverlay(this);
			}
		}
	}

	/// <summary>
	/// Pairs a Toggle with the GameObject that is active only while the toggle is on.
	/// </summary>
	[Serializable]
	public struct ToggleToGameObject
	{
		public Toggle Toggle => toggle;

		public GameObject Activates => activates;
		
		[SerializeField] private Toggle toggle;
		[SerializeField] private GameObject activates;
		[SerializeField] [FormerlySerializedAs("androidOverride")] private GameObject androidAndIOSOverride;
		[SerializeField] public LoadGuideCharacters canEnableGuides;
	}
}
