/*
 * Confirmation popup whose confirm button quits the application and whose revert button just
 * closes it; it reports opening and closing to analytics.
 */
using UnityEngine.UI;
using UnityEngine;

namespace TORLAVAN.Teacher.View.Dashboard
{
	public class OverlayQuitConfirm : OverlayPopup
	{

		[SerializeField]
		private Button _buttonConfirm;
		[SerializeField]
		private Button _buttonRevert;

		protected override void OnCreate()
		{
			_buttonConfirm.onClick.AddListener(() => { Application.Quit(); });
			_buttonRevert.onClick.AddListener(() => { CloseOverlay(this); });

			Analytics.AnalyticsTrackerProxy.instance.RegisterScreenView("Quit Confirmation Popup");
		}

		protected override void OnHideStart ()
		{
			base.OnHideStart();

			Analytics.AnalyticsTrackerProxy.instance.CloseOverlayScreen("Quit Confirmation Popup");
		}
	}
}
