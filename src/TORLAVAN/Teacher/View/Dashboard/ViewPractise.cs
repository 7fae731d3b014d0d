/*
 * Shows the screen where a teacher chooses to enter as teacher or as student, with a preview of an
 * island behind it. OnCreate wires the header and the role buttons, picks a unit, and instantiates
 * that unit's island preview and a separate background object. Update hides the island camera
 * while any overlay is open. The back handler routes by subscriber type: to the class menu, to
 * course selection, or to logout.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UView;
using TORLAVAN.Model;
using TORLAVAN.Content;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.Student;
using TORLAVAN.Student.View;
using TORLAVAN.Teacher.View.Admin;
using Analytics;
using TORLAVAN.Islands;
using TORLAVAN.UMA;

namespace TORLAVAN.Teacher.View.Dashboard
{
	public class ViewPractise : TORLAVAN.View.AbstractTORLAVANView
	{
		[SerializeField]
		Camera islandCamera;

		[Header("Role Buttons")]
		[SerializeField]
		private Button playAsTeacherButton = default;
		[SerializeField]
		private Button playAsStudentButton = default;

		[Header("Prefabs")]
		[SerializeField]
		private ComponentTeacherHeader _prefabHeader = default;
		[SerializeField]
		private GameObject backgroundPrefab = default;

		private GameObject backgroundObject;

		protected override void OnCreate()
		{
			AnalyticsTrackerProxy.instance.RegisterScreenView("Access as Student or Teacher Select");

			ComponentTeacherHeader teacherBar = Instantiate<ComponentTeacherHeader>(_prefabHeader, transform, false);
			teacherBar.Setup(ComponentTeacherHeader.HeaderType.DownloadManager, null, "teacherStudentAppTitle");
			teacherBar.EventBack += HandleEventBack;

			playAsTeacherButton.onClick.AddListener(HandlePlayPressed);
			playAsStudentButton.onClick.AddListener(HandleStudentButtonPressed);

			// The first unit of the current course is the default. It is replaced by the student's
			// own unit only when a current student exists with a valid position.
			UnitVO unitVO = CourseProxy.instance.GetAllCourseUnits(CourseProxy.instance.CurrentCourse)[0];
			if (StudentProxy.instance.CurrentStudent != null && StudentProxy.instance.CurrentStudent.IsPosValid)
			{
				unitVO = CourseProxy.instance.GetUnitForID(StudentProxy.instance.CurrentStudent.unitID);
			}

			Debug.Log("loading island: " + unitVO.assetID);
			IslandAsset islandAsset = DataProxy.instance.GetIslandAsset(unitVO.assetID);
			Debug.Log("loading island asset: " + islandAsset.islandPreviewPrefab.assetName);
			// The preview prefab is loaded from Resources by its asset name, and its UnitArea
			// component is used to place it.
			Component islandComponent = (Instantiate(Resources.Load(islandAsset.islandPreviewPrefab.assetName)) as GameObject).GetComponent<UnitArea>();

			islandComponent.transform.SetParent(transform);
			islandComponent.transform.localPosition = Vector3.zero;
			// The preview sits at the view's origin and is enlarged by 1.3 over the prefab's own
			// scale.
			islandComponent.transform.localScale *= 1.3f;

			// The background is not parented to the view, so OnDestroy destroys it explicitly.
			backgroundObject = Instantiate(backgroundPrefab);
		}

		protected void OnDestroy()
		{
			playAsTeacherButton.onClick.RemoveListener(HandlePlayPressed);

			if (backgroundObject != null)
			{
				Destroy(backgroundObject);
			}
		}

		protected override void Update()
		{
			base.Update();

			// True when no overlays are showing, so the island camera renders only when nothing
			// covers the view.
			var haveOverlays = _controller.showingOverlaysCount == 0;
			islandCamera.gameObject.SetActive(haveOverlays);
		}

		private void HandlePlayPressed()
		{
			AnalyticsTrackerProxy.instance.RegisterButtonClick("Access as Teacher");
			ChangeLocation<ViewChildLock>(null);
		}

		private void HandleStudentButtonPressed()
		{
			AnalyticsTrackerProxy.instance.RegisterButtonClick("Access as Student");

			_controller.CloseAllOverlays();

			// Session data is cleared before the app-start location opens, so that the student
			// login starts fresh.
			WebServicesProxy.instance.Webservices.RemoveSessionData();

			// The change goes through the global view controller rather than this view's
			// controller.
			ViewControllerProxy.instance.GetViewController().ChangeLocation<ViewAppStart>(new LoginScreenData(false, false, false));
		}

		private void HandleEventBack(ComponentTeacherHeader sender)
		{
			switch (SubscriptionProxy.instance.subscriberType)
			{
				case SubscriptionProxy.SubscriberType.Classic:
					ChangeLocation<ViewClassMenu>(null);
					break;
				case SubscriptionProxy.SubscriberType.HybridSingle:
					UserProxy.instance.Logout(UserProxy.OnLogOutScreen.LoginScreen);
					break;
				case SubscriptionProxy.SubscriberType.HybridMuliple:
					ChangeLocation<ViewHybridCourseSelection>(null);
					break;
				case SubscriptionProxy.SubscriberType.Both:
					// For the Both type the route depends on substrings of the subscription's
					// TypeString; when neither substring matches, pressing back does nothing.
					if (SubscriptionProxy.instance.CurrentSubscription.TypeString.Contains("MACDIGITALPRACTICE"))
						ChangeLocation<ViewClassMenu>(null);
					else if (SubscriptionProxy.instance.CurrentSubscription.TypeString.Contains("NAVIOHYBRIDNONPRINTDELIVERED"))
						ChangeLocation<ViewHybridCourseSelection>(null);

					break;
				default:
					// Any subscriber type not handled above throws.
					throw new Exception("InValid subscriberType");
			}
		}
	}
}
