/*
 * Asks a teacher whether child lock should be on before entering student play mode. Each button
 * stores its choice on the shared user proxy, launches play-as-student and then logs the click for
 * analytics.
 */
using Analytics;
using Newtonsoft.Json.Linq;
using TORLAVAN.Core;
using TORLAVAN.Model;
using static TORLAVAN.Model.BackendProxy;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Admin
{
	public class ViewChildLock : AbstractTORLAVANView
	{
		[Header("Role Buttons")]
		[SerializeField] private Button yesChildLockButton;
		[SerializeField] private Button noChildLockButton;

		protected override void OnCreate()
		{
			yesChildLockButton.onClick.AddListener(YesChildLockButtonPressed);
			noChildLockButton.onClick.AddListener(NoChildLockButtonPressed);

			AnalyticsTrackerProxy.instance.RegisterScreenView("Teacher Child Lock");
		}

		/// <summary>
		/// Removes the listeners that OnCreate added to the same buttons, so each button loses the
		/// handler it was given.
		/// </summary>
		protected void OnDestroy()
		{
			yesChildLockButton.onClick.RemoveListener(YesChildLockButtonPressed);
			noChildLockButton.onClick.RemoveListener(NoChildLockButtonPressed);
		}

		private void YesChildLockButtonPressed()
		{
			// The flag is written before the launch call, so it already holds the chosen value
			// when LaunchTeacherPlayAsStudent runs.
			UserProxy.instance.TeacherChildLockEnabled = true;
			UserProxy.instance.LaunchTeacherPlayAsStudent();
			AnalyticsTrackerProxy.instance.RegisterButtonClick("Yes, I need child lock on");
		}

		private void NoChildLockButtonPressed()
		{
			UserProxy.instance.TeacherChildLockEnabled = false;
			UserProxy.instance.LaunchTeacherPlayAsStudent();
			AnalyticsTrackerProxy.instance.RegisterButtonClick("No, leave child lock off");
		}
	}
}
