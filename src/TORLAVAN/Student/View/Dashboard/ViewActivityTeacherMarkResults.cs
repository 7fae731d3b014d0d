/*
 * Builds the list of teacher-marked activity results for the current class. OnShowStart takes the
 * notification list and sorts it. It adds one content card per class subscription, nests one
 * activity row per notification under its matching card, and inserts a course header. Pressing a
 * row stores that notification as current and launches its activity, whose result overlay then
 * reads the current notification. Back returns to the units view, either within the units scene or
 * by relaunching units.
 */
using TORLAVAN.Content;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UView;

namespace TORLAVAN.Student.View.Dashboard
{
	using TORLAVAN.RCF;
	using TORLAVAN.Student.Model;
	using UnityEngine.Serialization;
	using UnityEngine.UI;
	using TORLAVAN.View;
	using UnityEngine.SceneManagement;
	using TORLAVAN.Model.Data.Content;
	using TORLAVAN.Model.Services;
	using Analytics;
	public class ViewActivityTeacherMarkResults : AbstractTORLAVANView
	{
		[SerializeField]
		[FormerlySerializedAs("_prefabCourseDetails")]
		protected ComponentCourseDetails prefabCourseDetails;

		[SerializeField]
		[FormerlySerializedAs("_prefabContentDetails")]
		private ComponentContentDetails prefabContentDetails;

		[SerializeField]
		[FormerlySerializedAs("_prefabActivityDetails")]
		private ComponentActivityDetails prefabActivityDetails;

		[SerializeField]
		protected Transform courseDetailsParentTransform;

		[SerializeField]
		private GameObject linePrefab;

		[SerializeField]
		private Button _backButton;
		public static ComponentContentDetails GetComponentContentDetails(List<ComponentContentDetails> contents, string externalId)
		{
			// Matching is by substring: the first card whose ExternalId contains the given id
			// wins, and null is returned when none does.
			IEnumerable<ComponentContentDetails> enumerable = contents.Where((ComponentContentDetails p) => p.ExternalId.Contains(externalId));
			if (enumerable != null && enumerable.Count() > 0)
			{
				return enumerable.ToList()[0];
			}
			return null;
		}
		protected override void OnShowStart(object data)
		{
			List<NotificationVO> notifications;

			notifications = data as List<NotificationVO>;
			
			NotificationProxy.SortNotifications(ref notifications);

			var subscriptions = SubscriptionProxy.instance.GetCurrentClassSubscriptions();
			List<ComponentContentDetails> comps = new List<ComponentContentDetails>();
			ComponentContentDetails lastDetails = null;
			for (int i = 0; i < subscriptions.Count; i++)
			{
				lastDetails = Instantiate(prefabContentDetails, parent: courseDetailsParentTransform);
				comps.Add(lastDetails);
				// Each card, then its separator line, moves to the top, so cards end up in reverse
				// subscription order with a line above each.
				lastDetails.transform.SetAsFirstSibling();
				Instantiate(linePrefab, parent: courseDetailsParentTransform).transform.SetAsFirstSibling();
				// A card is marked "No result yet" when no notification's contentUnitId contains
				// the subscription's ExternalId.
				if (notifications.Count(n => n.contentUnitId.Contains(subscriptions[i].ExternalId)) > 0)
				{

					lastDetails.Setup(subscriptions[i].ExternalId, subscriptions[i].FancyUIName, "");
				}
				else
				{
					lastDetails.Setup(subscriptions[i].ExternalId, subscriptions[i].FancyUIName, LocalisationController.instance.GetString("No result yet"));
				}

			}

			foreach (NotificationVO notification in notifications)
			{
				// Rows go to the card whose ExternalId contains the notification's contentUnitId;
				// a notification with no such card gets no row.
				lastDetails = GetComponentContentDetails(comps, notification.contentUnitId);
				if (lastDetails != null)
				{
					ComponentActivityDetails componentActivityDetails = Instantiate(prefabActivityDetails, parent: lastDetails.activityParentTransform);
					// Moving each row to the top puts later notifications of the sorted list above
					// earlier ones.
					componentActivityDetails.transform.SetAsFirstSibling();
					componentActivityDetails.Setup(delegate
					{
						this.OnButtonClicked(notification);
					}, notification);

					Instantiate(linePrefab, parent: lastDetails.activityParentTransform).transform.SetAsFirstSibling();
				}
			}

			ComponentCourseDetails courseDetails = Instantiate(prefabCourseDetails, parent: courseDetailsParentTransform);
			// Index 1 puts the header just below the topmost separator. The name comes from
			// the first subscription, if there is one.
			courseDetails.transform.SetSiblingIndex(1);
			// The null checks give a null title when there is no subscription, or when its bundle
			// is null or empty.
			courseDetails.Setup(subscriptions.FirstOrDefault()?.Bundle?.FirstOrDefault()?.DisplayName, LocalisationController.instance.GetString("Click on the activity to see your results"));
		}

		private void OnButtonClicked(NotificationVO notification)
		{
			NotificationProxy.instance.currentNotification = notification;
			NotificationProxy.instance.LaunchActivityForNotification(notification);
		}

		protected override void OnCreate()
		{
			_backButton.onClick.AddListener(HandleBackButtonClick);
		}

		private void HandleBackButtonClick()
		{
			AnalyticsTrackerProxy.instance.RegisterButtonClick("Back to Islands", -1,null,false);
			// The scene check runs in the callback, after the student's current subscription has
			// been set active again.
			SubscriptionProxy.instance.SetActiveSubscription(SubscriptionProxy.instance.GetCurrentStudentSubscription(),(a) => {
				if (SceneManager.GetActiveScene().name.Contains("SceneUnits"))
				{
					ChangeLocation<ViewUnits>();
				}
				else
					StudentModuleProxy.instance.LaunchUnits(CourseProxy.instance.FindUnitForLesson(NotificationProxy.instance.currentLesson));
			});
		}
	}
}
