using TORLAVAN.Model;
using UnityEngine;

namespace TORLAVAN.Student.View
{
	public class QuitTab : MonoBehaviour
	{
		[SerializeField]
		private UnityEngine.UI.Button confirmButton;

		/// <summary>
		/// Paired with OnDisable, so reopening the tab never registers a second quit handler on the
		/// same button.
		/// </summary>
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
			//This should quit the player application in a build or exit play mode in the editor
			Application.Quit();
		}
	}
}
