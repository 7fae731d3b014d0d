/*
 * Starts USB mode and coordinates USB installer and content writing. When USB mode is off, or no
 * subscriptions can be read, Load reports loaded without changing anything. Otherwise it activates
 * a default teacher user and hands the prepared classes and subscriptions to ClassProxy and
 * SubscriptionProxy before dispatching loaded. Other proxies publish progress, text and done flags
 * through its properties. File work that may throw goes through CanThrowExceptionFunction, which
 * turns any exception into cleanup, a full cancel and an error popup.
 */
using Newtonsoft.Json.Linq;
using TORLAVAN;
using TORLAVAN.Core;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Teacher.View.Dashboard;
using TORLAVAN.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class USBProxy : AbstractLoadableProxy
{
    public const string USB_DEVICETOKEN_FILE_NAME = "devicetoken.dat";
	public const string USB_AMOUNTOFINSTALLS_FILE_NAME = "installation.dat";
	public const string USB_INSTALLER_NAME = "NavioApps/Navio_Setup_USB.zip";
	public const string DEFAULT_USERNAME = "Teacher";

	/// <summary> Start time </summary>
	public DateTime StartTime;

	/// <summary> End time </summary>
	public DateTime EndTime;

	public int FilesCopied;

	/// <summary>
	/// The new modifier hides the inherited instance member, so callers get this proxy type.
	/// </summary>
	public static new USBProxy instance { get { return GetOrCreateProxy<USBProxy>(); } }

	public float InstallerProgress { get; set; }
	public string InstallerDescription { get; set; }
	public bool InstallerWrittingDone { get; set; }

	//Regarding usb contents
	public float ContentProgress { get; set; }
	public string ContentDescription { get; set; }
	public bool ContentWrittingDone { get; set; }

	public override void Load()
	{
		base.Load();

        UnityEngine.Debug.Log($"USBMode enabled: {USBManager.IsUSBEnabled.ToString().ToUpper()}.");

        if (!USBManager.IsUSBEnabled)
        {
            DispatchLoaded();
            return;
        }

        USBManager.ActivateUser("FakeTeacher", DEFAULT_USERNAME);

        JToken classesAndSubs;
        // A false result still ends in a successful load, with no classes or subscriptions set.
        bool resultForGetting = USBManager.RetriveUSBSubscriptions(out classesAndSubs);

        if (!resultForGetting)
        {
            DispatchLoaded();
            return;
        }

        Dictionary<string, ClassVO> classObjects;
        List<SubscriptionVO> subscriptionObjects;


        USBManager.PrepareClassesAndSubscriptions(classesAndSubs, out classObjects, out subscriptionObjects);


        // Only the dictionary's values are passed on; the keys are dropped.
        ClassProxy.instance.SetClassesToLoad(classObjects.Values.ToList());
        SubscriptionProxy.instance.SetSubscriptions(subscriptionObjects);

        DispatchLoaded();
    }

    public IEnumerator DownloadLibraries(IList<SubscriptionVO> subscriptions)
    {
        yield return null;

        List<RCFLibrary> libraries = new List<RCFLibrary>();

        bool hasFinished = false;

        // Libraries from all subscriptions are merged without duplicates, using Contains and
        // therefore RCFLibrary's equality. Subscriptions with no folders are skipped.
        foreach (var subscription in subscriptions)
        {
            var folders = USBManager.GetOrCacheSubscriptionToCourse(subscription);
            if (folders == null)
                continue;

            foreach (var library in folders.Libraries)
            {
                if (!libraries.Contains(library))
                    libraries.Add(library);
            }
        }

        // Both the error and success callbacks end the wait, so a failed library download still
        // lets the coroutine finish; the error is only logged.
        RCFLibraryManager.instance.EnsureRCFLibrary(libraries, (error) => {
            Debug.LogError($"Downloading libraries failed: {error}.");
            hasFinished = true;

        }, () => {
            hasFinished = true;
        });

        while (!hasFinished)
            yield return null;

        yield return null;
    }

    public void CanThrowExceptionFunction(Action action)
    {
        try
        {
            action.Invoke();
        }
        catch (Exception e)
        {
            // On any exception: remove meta files whose data files are gone, log the error, stop
            // every USB operation, then tell the user.
            RCFMetaDataCache.instance.DeleteMetaFilesWithMissingFiles();
            Debug.LogError(e);
            CancelAllOperations();
            OpenErrorPopup(e);
        }
    }

	private static void OpenErrorPopup(Exception e)
	{
        ErrorPopupProxy.instance.OpenProxyErrorPopup(
            "USB write error",
			instance,
		    "Tried to repair the corrupted data. Please try again. Exception: " + e.Message,
            OnBackCallback);
	}

    private static void OnBackCallback()
    {
        ViewControllerProxy.instance.GetViewController().CloseOverlay<OverlayUSBProgress>();
    }

    /// <summary>
    /// Stops coroutines on this proxy and on the download and write proxies, so a failure anywhere
    /// halts the whole USB pass.
    /// </summary>
    public static void CancelAllOperations()
    {
        instance.StopAllCoroutines();
        USBDownloadProxy.instance.Cancel();
        USBWriteProxy.instance.CancelAllOperations();

        UnityEngine.Debug.Log("Cancel writting USB.");
    }

    protected void OnDestroy()
    {
        // USB state is cleared only when quitting is false.
        if (!quitting)
        {
            USBManager.ClearAll();
        }

        Debug.Log("<color=red>[USBProxy] Terminated</color>");
    }
}
