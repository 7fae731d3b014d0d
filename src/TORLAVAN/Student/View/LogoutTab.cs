/*
 * Settings tab whose confirm button logs the user out; the listener is added on enable and removed
 * on disable, so it is not registered twice.
 */
using TORLAVAN.Model;
using UnityEngine;

namespace TORLAVAN.Student.View
{
	public class LogoutTab : MonoBehaviour
	{
		[SerializeField]
		private UnityEngine.UI.Button confirmButton;

		private void OnEnable()
		{
			confirmButton.onClick.AddListener(OnConfirmButton);
		}

		private void OnDisable()
		{
			confirmButton.onClick.RemoveListener(OnConfirmButton);
		}

		private void OnConfirmButton()
		{
			UserProxy.instance.Logout();
		}
	}
}
