/*
 * Keeps two name-ordering preferences in PlayerPrefs; they are loaded when the component starts
 * and written back by SaveGeneralSettings, which callers must invoke after changing either field
 * for the change to persist.
 */
using UnityEngine;
using System;

namespace TORLAVAN.Model
{
    public class GeneralSettingsProxy : AbstractProxy
    {
        private const string KEY_SHOW_FIRST_BEFORE_LASTNAME = "keyShowFirstBeforeLastname";
        private const string KEY_LIST_FIRSTNAME_THEN_LASTNAME = "keyListFirstnameThenLastname";
        public bool ShowFirstBeforeLastName = true;
        public bool ListFirstNameThenLastName = true;
        public static GeneralSettingsProxy instance {get{return GetOrCreateProxy<GeneralSettingsProxy>();}}

        /// <summary>
        /// Missing keys default to true, and stored ints convert so that any nonzero value means
        /// true. Saving right away writes the defaults, so both keys exist from then on.
        /// </summary>
        protected void Start(){
            ShowFirstBeforeLastName = PlayerPrefs.HasKey(KEY_SHOW_FIRST_BEFORE_LASTNAME) ?
                    Convert.ToBoolean(PlayerPrefs.GetInt(KEY_SHOW_FIRST_BEFORE_LASTNAME)) : true;
            ListFirstNameThenLastName = PlayerPrefs.HasKey(KEY_LIST_FIRSTNAME_THEN_LASTNAME) ?
                    Convert.ToBoolean(PlayerPrefs.GetInt(KEY_LIST_FIRSTNAME_THEN_LASTNAME)) : true;
            SaveGeneralSettings();
        }

        public void SaveGeneralSettings(){
            PlayerPrefs.SetInt(KEY_SHOW_FIRST_BEFORE_LASTNAME, Convert.ToInt32(ShowFirstBeforeLastName));
            PlayerPrefs.SetInt(KEY_LIST_FIRSTNAME_THEN_LASTNAME, Convert.ToInt32(ListFirstNameThenLastName));
            PlayerPrefs.Save();
        }
    }
}
