using TORLAVAN.Model.Services;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	[AddComponentMenu("UI/Localised Text", 10)]
	public class LocalisedText : Text
	{
		#region public properties

		public string Key
		{
			get { return _key; }
		}

		#endregion

		#region public methods

		/// <summary>
		/// Subscribes only in play mode, matched by the unsubscribe in OnDestroy; an empty key
		/// keeps the text serialised on the component.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			if (Application.isPlaying)
			{
				LocalisationController.instance.EventLanguageChanged += HandleEventLanguageChanged;

				if (!string.IsNullOrEmpty(_key))
				{
					SetKey(_key);
				}
			}
		}

		protected void OnApplicationQuit()
		{
			quitting = true;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// In the editor Unity calls OnDestroy() on the game objects when they are deselected (as this makes serialisation work)
			// This causes the dependencies to be removed when we just deselect the game object
			if (Application.isPlaying && !quitting && LocalisationController.instance != null)
			{
				LocalisationController.instance.EventLanguageChanged -= HandleEventLanguageChanged;
			}
		}

		public void SetKey(string languageKey)
		{
			_key = languageKey;

			string outputString = LocalisationController.instance.GetString(_key);
			text = outputString;

			// The result toggles enabled only when disableIfNotValid is set; otherwise the default
			// string is shown as is.
			if (text == LocalisationController.kDefaultString)
			{
				// hide the text if the field has not been set
				if (disableIfNotValid)
				{
					enabled = false;
				}
			}
			else
			{
				if (disableIfNotValid)
				{
					enabled = true;
				}
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// Re-resolves the stored key so the label follows the newly selected language.
		/// </summary>
		private void HandleEventLanguageChanged(LocalisationController sender, string currentLanguage)
		{
			SetKey(_key);
		}

		#endregion

		#region private members

		[SerializeField]
		private string _key = "";

		// prevent unity calling OnDestroy during shutdown when quitting (this is to avoid an exception that is
		// thrown in Unity 5.6.0p4)
		private bool quitting = false;

		[SerializeField]
		private bool disableIfNotValid = false;

		#endregion
	}
}
