using UnityEngine;
using Microsoft.Win32;

namespace TORLAVAN.Model.Services
{
    /// <summary>
    /// Compares a version stored in the Windows registry against Application.version.
    /// </summary>
    public class USBSecurityProxy : AbstractProxy
    {
        #region Registry Keys
        private const string KEY_NAME = "Version";

        #endregion

        public static USBSecurityProxy instance
        {
            get { return GetOrCreateProxy<USBSecurityProxy>(); }
        }

        /// <summary>
        /// Checks wheter the researches applications has proper installed version on this machine, must be run before executing application
        /// </summary>
        /// <returns>returns true when the installed version matches research applications version, false either reverts</returns>
        public bool PerformSecurityCheck()
        {
            // Must run before the application proceeds; false means neither hive holds a matching
            // version.
            bool check = HasCorrectRegistry();

            return check;
        }
        
        /// <summary>
        /// Checks wheter the researches applications has proper installed version on this machine
        /// </summary>
        /// <returns>returns true when the installed version matches research applications version, false either reverts</returns>
        private bool HasCorrectRegistry()
        {
            bool isCorrect = false;

            // open user key
            Debug.Log("Check current user");
            // The current-user hive is checked first, and the local machine hive only if that
            // fails.
            isCorrect = OpenAndCheckVersionOfSubKey(Registry.CurrentUser);

            if (isCorrect)
            {
                return true;
            }

            // open local machine key
            Debug.Log("Check local machine");
            return OpenAndCheckVersionOfSubKey(Registry.LocalMachine);
        }

        /// <summary>
        /// Opens the installer subkey at a given path relative to user main key and checks to see if the currently running version is valid
        /// </summary>
        /// <param name="mainKey">user key or machine key</param>
        /// <returns>true if the version matches, false otherwise</returns>
        private bool OpenAndCheckVersionOfSubKey(RegistryKey mainKey)
        {
            // this performs the check
            string subKey = GetSubKey();
            // OpenSubKey returns null when the path is absent, which CheckVersion treats as a
            // failed check. The key is opened read-only.
            RegistryKey installerSubKey = mainKey.OpenSubKey(subKey);

			return CheckVersion(installerSubKey);
        }

        /// <summary>
        /// Check the version of registry for the result of installer test
        /// </summary>
        /// <param name="installerSubKey"></param>
        /// <returns></returns>
        bool CheckVersion(RegistryKey installerSubKey)
        {
			if(installerSubKey != null)
			{
                // The stored value is Base64 text. The "" default decodes to empty and fails the
                // check. A value that is not a string arrives as null and throws.
                string versionKeyValue = Base64Proxy.Base64Decode(installerSubKey.GetValue(KEY_NAME, "") as string);

                // Exact, case-sensitive comparison with the running version.
                if (!string.IsNullOrEmpty(versionKeyValue) && versionKeyValue == Application.version)
				{
                    Debug.Log(string.Format("[{0}] Successful.", this));
					return true;
				}
			}
			
			return false;
        }

        /// <summary>
        /// Creates the specific subkey for this company and product
        /// </summary>
        /// <returns>returns a subkey path under Software for the company and product</returns>
        private string GetSubKey()
        {
            // Company "C" and product "P" give "Software\C\P\Installer".
            return "Software\\" + Application.companyName + "\\" + Application.productName + "\\Installer";
        }
    }
}
