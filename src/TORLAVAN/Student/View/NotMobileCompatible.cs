/*
 * Overlay shown when content is not suited to the device. On show it picks a message and heading
 * by user role and by the static notCompatibleMessage, then wires the close button. The static
 * IsUserToLogout decides whether closing logs the user out or just closes the overlay. Clicking a
 * link in the message text opens that link's ID as a URL.
 */
using System;
using TORLAVAN.Model;
using TORLAVAN.Model.Services;
using TORLAVAN.Teacher.Model;
using TORLAVAN.Teacher.View.CourseSelection;
using TORLAVAN.View;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static TORLAVAN.Model.Data.Users.StudentVO;

namespace TORLAVAN.Student.View
{
	public class NotMobileCompatible: AbstractTORLAVANView, IPointerClickHandler
	{
		[SerializeField] private TMP_Text updatedContentText;
		[SerializeField] private Button closePopupButton;
        [SerializeField] private Camera UiCamera;
        [SerializeField] private Text headingText;
		public GameObject Bg;
		/// <summary>
		/// Set by other code before showing. OnShowStart overwrites it with the chosen message
		/// text.
		/// </summary>
		public static string notCompatibleMessage ="";

		private string teacherMessage = "Some content on your account isn’t optimised for the device you’re using. Please try using a PC, laptop or tablet instead." +
										"\nPlease <color=#3C6ED2><link=https://support.example/help/contact-us/><b><u>contact our Customer Support team</b></u></link></color> if you need further help.\n";
		private string notCompatible = "Some content on your account isn’t optimised for the device you’re using. Please try using a PC, laptop or tablet instead." +
										"\nPlease <color=#3C6ED2><link=https://support.example/help/contact-us/><b><u>contact our Customer Support team</b></u></link></color> if you need further help.\n";
		private string availableSoon = "Some content on your account isn’t optimised for the device you’re using. Please try using a PC, laptop or tablet instead." +
										"\nPlease <color=#3C6ED2><link=https://support.example/help/contact-us/><b><u>contact our Customer Support team</b></u></link></color> if you need further help.\n";
		private string teacherHeading = "Content isn’t optimised for this device";
		private string studentHeading = "Content isn’t optimised for this device";

		public static bool IsUserToLogout = true;
		
		protected override void OnShowStart (object data)
		{
			var message = "";
			// A non-empty value containing "oon" selects availableSoon, any other non-empty value
			// selects notCompatible, and an empty value selects teacherMessage.
			if (!String.IsNullOrEmpty(notCompatibleMessage))
			{
				notCompatibleMessage = notCompatibleMessage.Contains("oon") ? availableSoon: notCompatible ;
			}
			else
			{
				notCompatibleMessage = teacherMessage;
			}

			message = (UserProxy.instance.IsStudent )? notCompatibleMessage : teacherMessage ;

			updatedContentText.text = message;
			headingText.text = UserProxy.instance.IsStudent ? studentHeading : teacherHeading;
			// Removing before adding keeps one listener when the overlay is shown again.
			closePopupButton.onClick.RemoveListener(Close);
			closePopupButton.onClick.AddListener(Close);
			// The background is shown only when closing will not log the user out.
			Bg.gameObject.SetActive(!IsUserToLogout);
		}
		
		private void Close()
		{
			if (IsUserToLogout)
				UserProxy.instance.Logout(gotoScreen: UserProxy.OnLogOutScreen.LoginScreen);
			else
				CloseOverlay<NotMobileCompatible>();
			
			// Reset after every close, so the next show logs out by default unless other code
			// clears the flag again.
			IsUserToLogout = true;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// FindIntersectingLink returns -1 when the mouse position is over no link, so nothing
			// opens.
			var linkIndex = TMP_TextUtilities.FindIntersectingLink(updatedContentText, Input.mousePosition, UiCamera);
			if(linkIndex >= 0)
			{
                Application.OpenURL(updatedContentText.textInfo.linkInfo[linkIndex].GetLinkID());

            }
		}
	}
}
