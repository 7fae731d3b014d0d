/*
 * Manages one shared error popup for failed backend requests, proxy load failures and missing
 * cached files. The first caller creates a ViewError overlay with its buttons. While that popup
 * stays open, later failures only attach extra callbacks to its Retry, Go Offline and Go back
 * buttons, so one popup answers all pending requests. Retry and Go Offline clear the request's
 * failure history and run it again; Go back cancels to the requester and removes KMLI through
 * WebServicesProxy. GeneratePopup and RemoveCurrentPopup toggle isClosingPopup so that IsPopupOpen
 * turns false as soon as closing starts.
 */
using System;
using System.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Services;
using TORLAVAN.RCF;
using TORLAVAN.Student.View;
using UnityEngine;

public class ErrorPopupProxy : AbstractProxy
{
    // Some file types don't need to be in Repository (i.e. subtitle files)
    // This array contains filetypes that will not trigger a cache reset or KMLI when download fails
    private readonly string[] IgnoreCorruptedFileTypesOnError =
    {
        ".srt"
    };

    /// <summary>
    /// Set while the overlay is closing so IsPopupOpen reports false before CurrentPopup is
    /// cleared; reset whenever a new popup is generated.
    /// </summary>
    private bool isClosingPopup;

    public static ErrorPopupProxy instance { get { return GetOrCreateProxy<ErrorPopupProxy>(); } }
    public ViewError CurrentPopup { get; private set; }
    /// <summary>
    /// The gameObject check makes a popup whose object is gone count as closed, so a new popup is
    /// generated for it.
    /// </summary>
    public bool IsPopupOpen { get { return CurrentPopup != null && CurrentPopup.gameObject != null && !isClosingPopup; } }

    /// <summary>
    /// Custom buttons take priority; otherwise Go Offline is offered only when the backend is
    /// online and the request does not target the CDN bucket for the user's platform.
    /// </summary>
    public void OpenWebErrorPopup(RemoteBackendRequest request, Action<BackendProxy.FrontEndAction> sendResponseToRequester, Action retryRequestInternally, string title, string message, ViewError.ButtonData[] customButtonData = null)
    {
        Debug.Log("OpenWebErrorPopup");

        if (!IsPopupOpen)
        {
            // open popup for first time with buttons, generate popup first
            UView.ViewController currentViewController;
            this.CurrentPopup = GeneratePopup(out currentViewController);

            ViewError.ButtonData[] buttonData;
            if (customButtonData != null)
            {
                buttonData = customButtonData;
            }
            else if (BackendProxy.instance.IsOnline && GoOfflineAllowed(request))
            {
                buttonData = new[]
                {
                    new ViewError.ButtonData("Retry", () => RetryAction(request, retryRequestInternally)),
                    new ViewError.ButtonData("Go Offline", () => GoOfflineAction(request, retryRequestInternally)),
                    new ViewError.ButtonData("Go back", () => GoBackAction(sendResponseToRequester))
                };
            }
            else
            {
                buttonData = new[]
                {
                    new ViewError.ButtonData("Retry", () => RetryAction(request, retryRequestInternally)),
                    new ViewError.ButtonData("Go back", () => GoBackAction(sendResponseToRequester))
                };
            }

            CurrentPopup.Initialise(TORLAVAN.Student.View.ErrorType.Dialogue, title, message, buttonData, currentViewController);
        }
        else
        {
            // popup already exists, so just add callbacks
            Action retryButtonCall = () =>
            {
                RetryAction(request, retryRequestInternally);
            };

            Action offlineButtonCall = () =>
            {
                GoOfflineAction(request, retryRequestInternally);
            };

            Action backButtonCall = () =>
            {
                // Unlike GoBackAction, this extra callback only cancels this requester and removes
                // KMLI; it does not abort other callbacks.
                sendResponseToRequester(BackendProxy.FrontEndAction.Cancel);
                RemoveKMLIToUnblockUser(true);
            };

            // Callbacks are matched by button label, so these labels must match the ones used when
            // the popup was created.
            CurrentPopup.AddExtraCallbackToButton("Retry", retryButtonCall);
            CurrentPopup.AddExtraCallbackToButton("Go Offline", offlineButtonCall);
            CurrentPopup.AddExtraCallbackToButton("Go back", backButtonCall);
        }
    }

    /// <summary>
    /// Wraps the caller's buttons with an empty-path GET request and no-op callbacks, so only the
    /// given buttons act; exceptions are logged rather than thrown.
    /// </summary>
    public void OpenWebErrorPopup(string title, string message, ViewError.ButtonData[] buttonData)
    {
        try
        {
            this.OpenWebErrorPopup(new RemoteBackendRequest(new BackendRequest(BackendRequest.Method.Get, "", BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[0], "application/json", true, BackendRequest.JsonType.ParseJson, ErrorCode.None, false, false, false, null), true), (BackendProxy.FrontEndAction action) => { }, () => { }, title, message, buttonData);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

    }

    public void OpenProxyErrorPopup(AbstractProxy source, string message, Action goBack)
    {
        string defaultTitle = "Some data could not be loaded";
        OpenProxyErrorPopup(defaultTitle, source, message, goBack);
    }

    public void OpenProxyErrorPopup(string title, AbstractProxy source, string message, Action goBack)
    {
        if (!IsPopupOpen)
        {
            // open popup for first time with buttons, generate popup first
            UView.ViewController currentViewController;
            this.CurrentPopup = GeneratePopup(out currentViewController);
            CurrentPopup.Initialise(TORLAVAN.Student.View.ErrorType.Dialogue, title, message, new ViewError.ButtonData[] { new ViewError.ButtonData("Go back", goBack) }, currentViewController);
        }
        else
        {
            // popup already exists, so just add callbacks
            CurrentPopup.AddExtraCallbackToButton("Go back", goBack);
        }
    }

    /// <summary>
    /// Shows the corrupted-data popup only when the path does not end in an ignored extension such
    /// as .srt and the metadata cache reports metadata for missing files; any exception is logged
    /// as a warning.
    /// </summary>
    public void OnDataCorruption(string path)
    {
        try
        {
            bool ignoreAction = false;
            foreach (var fileType in IgnoreCorruptedFileTypesOnError)
            {
                if (path.EndsWith(fileType))
                {
                    ignoreAction = true;
                }
            }

            if (!ignoreAction && RCFMetaDataCache.instance.IsMetaFilesMissingFiles())
            {
                OpenDataCorruptedPopup(path);
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Failed to repair the RCFWebResources file issue " + ex);
        }
    }

    private void OpenDataCorruptedPopup(string path)
    {
        // Deletes the metadata entries whose files are missing, then logs the user out with true
        // passed to Logout.
        void RepairData()
        {
            Debug.LogWarning("Trying to repair the corrupted data by deleting meta files.");

            RCFMetaDataCache.instance.DeleteMetaFilesWithMissingFiles();

            UserProxy.instance.Logout(true);
        }

        OpenWebErrorPopup("Data Corrupted", $"Missing file {System.IO.Path.GetFileName(path)}. Trying to repair the corrupted data.",
            new ViewError.ButtonData[] { new ViewError.ButtonData("Repair", () => RepairData()), new ViewError.ButtonData("Ignore", () => { }) });
    }
    public void RemoveCurrentPopup(UView.ViewController viewController, ViewError viewError)
    {
        // Set before the overlay closes so IsPopupOpen turns false immediately; CurrentPopup is
        // then cleared.
        isClosingPopup = true;

        viewController.CloseOverlay(viewError);
        this.CurrentPopup = null;
    }

    /// <summary>
    /// Clears isClosingPopup and opens a ViewError overlay on the current view controller, which is
    /// returned through the out parameter for the later Initialise call.
    /// </summary>
    private ViewError GeneratePopup(out UView.ViewController currentViewController)
    {
        isClosingPopup = false;

        currentViewController = ViewControllerProxy.instance.GetViewController();
        var popup = (currentViewController.OpenOverlay<ViewError>() as ViewError);
        return popup;
    }

    private bool GoOfflineAllowed(RemoteBackendRequest request)
    {
        // Refused when the request path without parameters contains the Solrarel bucket name for
        // Solrarel platform users, or the NAVIO_MEP bucket name for everyone else.
        return !request.backendRequest.PathNoParameters.Contains(EndpointProxy.IsSolrarelPlatformUser ? EndpointProxy.SOLRAREL_CDN_BUCKET_NAME : EndpointProxy.NAVIO_MEP_CDN_BUCKET_NAME);
    }

    private void RemoveKMLIToUnblockUser(bool removeSession)
    {
        // Runs only when WebServicesProxy.instance evaluates to true.
        if (WebServicesProxy.instance)
        {
            WebServicesProxy.instance.Webservices.RemoveKMLI(removeSession);
        }
    }

    private void RetryAction(RemoteBackendRequest request, Action retryRequestInternally)
    {
        // retry will have internal return handling on fail or success
        request.backendRequest.failureHistory.Clear();
        retryRequestInternally();
    }

    private void GoOfflineAction(RemoteBackendRequest request, Action retryRequestInternally)
    {
        // BackendProxy is switched offline before the retry, so the retried request runs in
        // offline mode.
        BackendProxy.instance.SetOnline(false);
        request.backendRequest.failureHistory.Clear();
        retryRequestInternally();
    }

    private void GoBackAction(Action<BackendProxy.FrontEndAction> sendResponse)
    {
        // abort all in the current list
        WebServicesProxy.instance.AbortAllCallbacks();

        // respond
        sendResponse(BackendProxy.FrontEndAction.Cancel);

        // remove KMLI to unblock user
        RemoveKMLIToUnblockUser(true);
    }
}
