using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace TORLAVAN.Model.Services
{
	/// <summary>
	/// Gives the text shown for a localisation key, from the string table of the current language
	/// (Resources "Localisation/&lt;language&gt;", a JSON object of key: text).
	/// </summary>
	public class LocalisationController : AbstractProxy
	{
		public static LocalisationController instance => GetOrCreateProxy<LocalisationController>();

		/// <summary>
		/// Returned for a key the table does not hold.
		/// </summary>
		public const string kDefaultString = "#MISSING#";

		const string kLanguage = "en";

		Dictionary<string, string> _strings = new Dictionary<string, string>();

		public bool IsLoaded { get; private set; }

		/// <summary>
		/// Raised once the table of a language is loaded, with that language.
		/// </summary>
		public event Action<LocalisationController, string> EventLanguageChanged;

		public void Load()
		{
			TextAsset table = Resources.Load<TextAsset>("Localisation/" + kLanguage);
			if (table == null)
			{
				Debug.LogError("[LocalisationController] Missing string table: " + kLanguage);
			}
			else
			{
				_strings = JsonConvert.DeserializeObject<Dictionary<string, string>>(table.text);
			}

			IsLoaded = true;
			EventLanguageChanged?.Invoke(this, kLanguage);
		}

		public string GetString(string key)
		{
			return key != null && _strings.TryGetValue(key, out string text) ? text : kDefaultString;
		}
	}
}
