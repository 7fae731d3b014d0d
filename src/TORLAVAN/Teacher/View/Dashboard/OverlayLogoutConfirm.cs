/*
 * Confirmation popup whose confirm button logs the user out through UserProxy and whose revert
 * button closes it; it reports the popup's opening and closing to analytics.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
	public class OverlayLogoutConfirm : OverlayPopup
	{
		[SerializeField]
		private Button _buttonConfirm;
		[SerializeField]
		private Button _buttonRevert;

		protected override void OnCreate()
		{
			_buttonConfirm.onClick.AddListener(() => { TORLAVAN.Model.UserProxy.instance.Logout(false, false, false); });
			_buttonRevert.onClick.AddListener(() => { CloseOverlay(this); });

			Analytics.AnalyticsTrackerProxy.instance.RegisterScreenView("Logout Confirmation Popup");

		}

		protected override void OnHideStart ()
		{
			base.OnHideStart();

			Analytics.AnalyticsTrackerProxy.instance.CloseOverlayScreen("Logout Confirmation Popup");
		}
	}
}
