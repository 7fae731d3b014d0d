/*
 * Shows the avatar editor screen. OnCreate wires the buttons, switches child objects to match the
 * current UMA type, hooks up the category toggles, and creates the profile fields. Each show
 * starts the editing timers and loads a Clone() of the student's stored recipe into the preview
 * character. Only after that load are the editor and item panels initialised and the intro played.
 * Items added from the panels go into the editor's working recipe and reload the preview. Both
 * buttons save that recipe and leave for an island or the unit list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Analytics;
using DG.Tweening;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Services;
using TORLAVAN.Student.Model;
using TORLAVAN.Student.View.Components;
using TORLAVAN.UMA;
using UnityEngine;
using UnityEngine.UI;
using static TORLAVAN.UMA.UMACharacterRecipe;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace TORLAVAN.Student.View {
    public class ViewAvatarEditor : TORLAVAN.View.AbstractTORLAVANView {
		#region INSPECTOR PROPERTIES	
		[Header("Components")]
		[SerializeField] private Button confirmButton;
		[SerializeField] private Button backButton;
		[SerializeField] private ScreenAnimator screenAnimator;
		[SerializeField] private RectTransform profileFieldsContainer;
		[SerializeField] private UserProfileFields profileFieldsPrefab;
		[SerializeField] private List<ToggleToGameObject> toggleSet;
		[SerializeField] UMACharacterController avatar;
		[SerializeField] ParticleSystem particles;

		[Header("Editors")] 
		[SerializeField] private AvatarEditor avatarEditor;
		[SerializeField] private List<AvatarItemPanel> itemPanels;
		#endregion

		UMATypeGameObjectSwitcher[] monsterDefaultSwitchers;
		UserProfileFields profileFields;
		
        protected override void OnCreate() {
			confirmButton.onClick.AddListener(HandleConfirmPressed);
			backButton.onClick.AddListener(HandleBackButtonPressed);
			SwitchUMAType();
			AssignTopToggles();
			profileFields = Instantiate(profileFieldsPrefab, profileFieldsContainer).GetComponent<UserProfileFields>();
			
		}

		private void SwitchUMAType()
		{
			// Passing true includes inactive children, so hidden parts of the screen also match
			// the current UMA type.
			var umaTypeSwitchers = GetComponentsInChildren<UMATypeGameObjectSwitcher>(true);

			foreach (var umaTypeSwitcher in umaTypeSwitchers)
				umaTypeSwitcher.Switch(ItemProxy.instance.CurrentUMAType);

			var umaTypeDisablers = GetComponentsInChildren<UMATypeGameObjectDisabler>(true);

			foreach (var umaTypeDisabler in umaTypeDisablers)
				umaTypeDisabler.Switch(ItemProxy.instance.CurrentUMAType);

		}
		private void AssignTopToggles()
		{
			// Only toggles that are active at creation get a listener. Each toggle's current state
			// is applied at once, so its panel starts shown or hidden to match.
			for (int i = 0; i < toggleSet.Count; ++i)
			{
				var t2go = toggleSet[i];
				if (!t2go.Toggle.isActiveAndEnabled)
					continue;
				
				t2go.Toggle.onValueChanged.AddListener((bool isOn) => { OnToggleToggled(t2go, isOn); });
				OnToggleToggled(t2go, t2go.Toggle.isOn);
			}
		}

		private void OnToggleToggled(ToggleToGameObject t2go, bool isOn)
		{
			if (isOn)
			{
				AnalyticsTrackerProxy.instance.SendStartAvatarEditingTimingPerCategory(t2go.Activates.name);
			}
			t2go.Activates.SetActive(isOn);
		}
		
		#region PROTECTED
		protected override void OnShowStart(object data) {
			
			AnalyticsTrackerProxy.instance.RegisterScreenView("Avatar Editor");
			AnalyticsTrackerProxy.instance.SendStartAvatarEditingTiming();

			// OnShowComplete is called straight away, before the character has loaded. WaitAndShow
			// finishes the setup later.
			OnShowComplete();
			StartCoroutine(WaitAndShow());
	    }

		private IEnumerator WaitAndShow()
		{
			var startRecipe = StudentProxy.instance.AvatarRecipe.Clone();
			yield return avatar.LoadCharacter(startRecipe);
			avatarEditor.Initialize(startRecipe, avatar);
			// Panels need the initialised avatarEditor, so this waits for LoadCharacter to finish
			// first.
			foreach (var itemPanel in itemPanels)
            {
				itemPanel.Initialize(avatarEditor);
				itemPanel.ItemAddedEvent += HandleItemAddedEvent;
            }
			profileFields.UpdateFields();
			screenAnimator.PlayIntro();
		}

		#endregion PROTECTED

		#region PRIVATE
		private void HandleConfirmPressed() {
			// Confirm and back behave the same: both save and leave the screen.
			HandleBackButtonPressed();
		}

		private void HandleBackButtonPressed()
		{
			StudentProxy.instance.SaveAvatar(avatarEditor.WorkingRecipe, StudentProxy.instance.CurrentStudent.guide, true);
			AnalyticsTrackerProxy.instance.SendStopAvatarEditingTiming(avatarEditor.WorkingRecipe.gender, StudentProxy.instance.CurrentStudent.guide, false);
			TORLAVAN.Model.Data.Content.UnitVO unit = null;
			// With a valid stored position, the student's saved unit is launched as an island.
			// Otherwise the unit list opens with a null unit.
			if (StudentProxy.instance.CurrentStudent.IsPosValid)
			{
				unit = CourseProxy.instance.GetUnitForID(StudentProxy.instance.CurrentStudent.unitID);
				StudentModuleProxy.instance.LaunchIsland(unit, false);
			}
			else
			{
				StudentModuleProxy.instance.LaunchUnits(unit, false);
			}
		}

		private void HandleItemAddedEvent(UMACharacterItem addedItem) {
			// Items the recipe already contains are not added again and do not reload the preview.
			// The profile fields are refreshed in every case.
			if (!avatarEditor.WorkingRecipe.ContainsItem(addedItem)) {
				avatarEditor.WorkingRecipe.AddItem(addedItem);
				UMAProxy.instance.ApplyRecipe(avatar.umaData, avatarEditor.WorkingRecipe, false);
				StartCoroutine(RefreshAndUpdate());
			}
			profileFields.UpdateFields();
		}
		IEnumerator RefreshAndUpdate()
		{
			// Reloads using the character's current race, then plays the particle effect once the
			// load is done.
			yield return avatar.LoadCharacter(avatarEditor.WorkingRecipe, avatar.race);
			particles.Play();
		}
		#endregion PRIVATE
	}
}
