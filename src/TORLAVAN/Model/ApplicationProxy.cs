/*
 * Singleton proxy that decides where cached and content data live, and resets the app to its
 * loading view. When USB mode is on, ContentDataPath checks once whether the USB manifest folder
 * exists under the persistent data path. If that folder is absent, it switches to a fixed admin
 * installation folder for the rest of the instance's life. ForceReloadViewAppLoad unloads and
 * removes a chain of data proxies, then navigates to ViewAppLoad.
 */
using UnityEngine;
using TORLAVAN.Core;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Student.View;

namespace TORLAVAN.Model
{
	public class ApplicationProxy : AbstractProxy
	{
		public static ApplicationProxy instance { get { return AbstractProxy.GetOrCreateProxy<ApplicationProxy>(); } }

		public string CacheDataPath { get { return Application.persistentDataPath; } }
		public string ContentDataPath
		{
			get
			{
				if (USBManager.IsUSBEnabled)
				{
					// The folder check runs at most once per instance, and its result stays cached
					// in useAdminInstallationFolder.
					if(!adminFolderIsChecked) { CheckFolderExists(); }
					if (useAdminInstallationFolder)
					{
						return "/usr/local/share/Calsafen/Navio/";
					}
				}
				return Application.persistentDataPath;
			}
        }


        public void ForceReloadViewAppLoad()
        {
            SubscriptionProxy.instance.DeleteSelf();
            ClassProxy.instance.DeleteSelf();
            CourseProxy.instance.DeleteSelf();
            DataProxy.instance.DeleteSelf();
            // Unload runs before DeleteSelf because calling instance after deletion would reach a
            // newly created proxy instead of this one.
            ContentLoadProxy.instance.Unload(true);
            ContentLoadProxy.instance.DeleteSelf();
            ContentDownloadProxy.instance.DeleteSelf();
            ManifestProxy.instance.DeleteSelf();
            StudentProxy.instance.Unload();
            StudentProxy.instance.DeleteSelf();
            ItemProxy.instance.Unload();
            ItemProxy.instance.DeleteSelf();
            // The analytics tracker is only unloaded; it is not deleted like the others.
            Analytics.AnalyticsTrackerProxy.instance.Unload();

            ViewControllerProxy.instance.GetViewController().ChangeLocation<ViewAppLoad>(null, true);
        }

        private bool adminFolderIsChecked = false;
        private bool useAdminInstallationFolder = false;
        // If we ever need to treat the admin installation folder (forcedContentPath) differently from the default path,
        // we can simply call this method whenever it is needed to check if the forcedContenPath exists or not.
        private void CheckFolderExists()
        {
            if (USBManager.IsUSBEnabled)
            {
                // No separator is inserted here, so the manifest folder path is appended directly
                // to the persistent data path.
                string checkIfFolderExists = Application.persistentDataPath + USBManager.GetUSBManifestFolderPath();
                Debug.Log(checkIfFolderExists);
                if (!FileSystemProxy.instance.Exists(checkIfFolderExists))
                {
                    Debug.LogWarning("Use the admin installation folder for all persistent data files.");
                    // Nothing resets this flag, so once it is set every later ContentDataPath call
                    // in USB mode returns the admin folder.
                    useAdminInstallationFolder = true;
                }
            }

            // Marked as checked even when USB mode is off, so later calls skip the check.
            adminFolderIsChecked = true;
        }
    }
}
