/*
 * Prepares USB installers for each platform flagged in the USB settings. For each platform it
 * compares a cached ETag with the CDN ETag from a header request. When they differ, it streams the
 * zip into a per-platform cache folder; in either case it then unzips the cached zip and copies
 * every file to the selected drive. Platforms run one after another as nested coroutines, so the
 * index and count fields describe the whole batch for progress. Progress, status text and the done
 * flag are published on USBProxy. A failed unzip clears the cached ETag and retries once, then
 * cancels everything and shows an error popup.
 */
using TORLAVAN.Core;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.RCF;
using TORLAVAN.Teacher.View.Dashboard;
using TORLAVAN.View;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class USBDownloadProxy : AbstractLoadableProxy
{
    /// <summary>
    /// Zero-based position of the platform being processed. Together with selectedPlatformCount it
    /// turns per-platform progress into a fraction of the whole batch.
    /// </summary>
    private int selectedPlatformIndex = 0;

    private int selectedPlatformCount = 0;

    public static USBDownloadProxy instance => GetOrCreateProxy<USBDownloadProxy>();

    /// <summary>
    /// Cache root under the application's cache data path. Each platform gets its own subfolder
    /// below it.
    /// </summary>
    private string baseUSBFolderPath => $"{ApplicationProxy.instance.CacheDataPath}/USB/";

    public string GetLocalInstallationCacheFolder(USBSettingsProxy.USBSelectionPlatform platform)
    {
        string path = baseUSBFolderPath;

        // A platform outside these three cases falls through and gets the bare USB root.
        switch (platform)
        {
            case USBSettingsProxy.USBSelectionPlatform.Linux32:
                path += "Linux32/";
                break;
            case USBSettingsProxy.USBSelectionPlatform.Linux64:
                path += "Linux64/";
                break;
            case USBSettingsProxy.USBSelectionPlatform.Windows:
                path += "Windows/";
                break;
        }

        return path;
    }

    /// <summary>
    /// The stored ETag file sits in the same platform folder as the cached zip.
    /// </summary>
    public string GetLocalInstallationETagPath(USBSettingsProxy.USBSelectionPlatform platform)
    {
        return GetLocalInstallationCacheFolder(platform) + "etag.dat";
    }

    /// <summary>
    /// The cached zip keeps the same file name as the remote object from GetRemoteServerPath.
    /// </summary>
    public string GetLocalInstallationZipCachePath(USBSettingsProxy.USBSelectionPlatform platform)
    {
        var path = GetLocalInstallationCacheFolder(platform);

        switch (platform)
        {
            case USBSettingsProxy.USBSelectionPlatform.Linux32:
                path += "NAVIO_Linux32_usb.zip";
                break;
            case USBSettingsProxy.USBSelectionPlatform.Linux64:
                path += "NAVIO_Linux64_usb.zip";
                break;
            case USBSettingsProxy.USBSelectionPlatform.Windows:
                path += "Navio_Setup_USB.zip";
                break;
        }
        return path;
    }

    public string GetRemoteServerPath(USBSettingsProxy.USBSelectionPlatform platform)
    {
        // Live-stream builds read installers from a different CDN folder prefix.
        string endpoint = EndpointProxy.IsLiveStreamBuild
            ? "NavioProdApps/"
            : "NavioApps/";

        switch (platform)
        {
            case USBSettingsProxy.USBSelectionPlatform.Linux32:
                return endpoint += "NAVIO_Linux32_usb.zip";
            case USBSettingsProxy.USBSelectionPlatform.Linux64:
                return endpoint += "NAVIO_Linux64_usb.zip";
            case USBSettingsProxy.USBSelectionPlatform.Windows:
                return endpoint += "Navio_Setup_USB.zip";
            // Any other platform value returns null, and that null is passed as is into the header
            // and download requests.
            default:
                return null;
        }
    }

    /// <summary>
    /// Starts the whole check-and-write pass. Cancel stops it by halting every coroutine on this
    /// proxy.
    /// </summary>
    public void ValidateUSBInstaller()
    {
        StartCoroutine(CheckForUpdates());
    }

    public void Cancel()
    {
        // Downloads deliver their data through web-service callbacks, which StopAllCoroutines
        // alone would not halt.
        WebServicesProxy.instance.AbortAllCallbacks();
        StopAllCoroutines();
    }

    private IEnumerator CheckForUpdates()
    {
        var platforms = new List<USBSettingsProxy.USBSelectionPlatform>();
        // Collects every platform whose flag is set in the selected platforms, in ascending enum
        // value order.
        foreach (USBSettingsProxy.USBSelectionPlatform platform in System.Enum.GetValues(typeof(USBSettingsProxy.USBSelectionPlatform)))
        {
            if (USBSettingsProxy.instance.SelectedPlatforms.HasFlag(platform))
            {
                platforms.Add(platform);
            }
        }

        // Resetting the index and count makes each run report progress from zero.
        selectedPlatformIndex = 0;
        selectedPlatformCount = platforms.Count;

        foreach (var platform in platforms)
        {
            Debug.Log("Checking installer for platform " + platform.ToString());

            // Waiting on the nested coroutine keeps platforms strictly in sequence, so
            // selectedPlatformIndex matches the platform being reported.
            yield return StartCoroutine(CheckForUSBInstallationUpdate(platform, false));

            Debug.Log($"Done with platform {platform}");
            selectedPlatformIndex++;
        }

        Debug.Log("Done downloading and writting all installers.");
        // Reached only after every platform routine returns. A cancel stops this routine before
        // the flag is set.
        USBProxy.instance.InstallerWrittingDone = true;
        USBProxy.instance.InstallerDescription = "Done";
    }

    private IEnumerator CheckForUSBInstallationUpdate(USBSettingsProxy.USBSelectionPlatform platform, bool retrying)
    {
        bool updated = false;
        // Null when no local ETag file exists.
        string currentETagVersion = GetLocalSetupETag(platform);
        string newestETagVersion = null;
        USBProxy.instance.InstallerDescription = "Check For Installer Update " + platform.ToString();

        Debug.Log("Checking for Installer Update...");
        // GetRemoteSetupETag invokes this callback from the request's response handler on every
        // response path, passing null when the request did not continue or has no ETag header. The
        // loop below polls each frame until the callback runs.
        GetRemoteSetupETag(platform, (string md5) => {

            newestETagVersion = md5;

            updated = true;
        });
        while (!updated)
        {
            yield return null;
        }

        Debug.Log($"Checked for Installer Update. Should update: {currentETagVersion != newestETagVersion}.");

        // Any difference between the two strings starts a download, including null on either side.
        // Example: with no local file (null) and a remote tag, the zip is downloaded fresh.
        if (currentETagVersion != newestETagVersion)
        {
            Debug.LogWarning($"Required new USB version available: Old:'{currentETagVersion}' New:'{newestETagVersion}'");

            // Ensures the drive path ends with a separator, because OnUSBDownloadComplete joins it
            // to relative paths by plain string concatenation.
            string destinationFolderPath = FileSystemProxy.instance.ValidateEndOfDirectorySeperator(USBSettingsProxy.instance.SelectedDrive.Path);

            yield return StartCoroutine(DownloadInstallerFromCDN (platform, destinationFolderPath, newestETagVersion, retrying));
        }
        else
        {
            Debug.LogWarning($"No new version found on the CDN still use the Old:'{currentETagVersion}' version.");

            string destinationFolderPath = FileSystemProxy.instance.ValidateEndOfDirectorySeperator(USBSettingsProxy.instance.SelectedDrive.Path);

            // When the tags match, the cached zip is reused and only unpacked and copied again.
            yield return StartCoroutine(OnUSBDownloadComplete(platform, destinationFolderPath, retrying));
        }
    }

    private void WriteLocalSetupETag(USBSettingsProxy.USBSelectionPlatform platform, string etag)
    {
        // An empty tag is not written, so any older tag file stays in place.
        if (string.IsNullOrEmpty(etag))
        {
            return;
        }
        string path = GetLocalInstallationETagPath(platform);
        if (FileSystemProxy.instance.Exists(path))
        {
            FileSystemProxy.instance.Delete(path);
        }
        FileSystemProxy.instance.WriteAllText(path, etag);
    }

    private string GetLocalSetupETag(USBSettingsProxy.USBSelectionPlatform platform)
    {
        string etag = null;

        if (FileSystemProxy.instance.Exists(GetLocalInstallationETagPath(platform)))
        {
            etag = FileSystemProxy.instance.ReadAllText(GetLocalInstallationETagPath(platform), FileSystemProxy.ErrorResponse.LogErrorAndIgnore);
        }

        return etag;
    }

    private void RemoveLocalSetupETag(USBSettingsProxy.USBSelectionPlatform platform)
    {
        if (FileSystemProxy.instance.Exists(GetLocalInstallationETagPath(platform)))
        {
            FileSystemProxy.instance.Delete(GetLocalInstallationETagPath(platform));
        }
    }

    private void GetRemoteSetupETag(USBSettingsProxy.USBSelectionPlatform platform, System.Action<string> callback)
    {
        // Stays null unless the request continues and carries an ETag header.
        var result = default(string);
        CdnProxy.instance.GetHeadersForDependency(GetRemoteServerPath(platform), (desiredAction, backendResponse, headers) =>
        {
            if (desiredAction == BackendProxy.FrontEndAction.Continue && headers != null) {
                // Header names are matched ignoring case, and the first value of the first ETag
                // header is taken. If the header is missing, FirstOrDefault returns a default pair
                // with a null Value, and the result is null.
                result = headers.FirstOrDefault(x => string.Equals(x.Key, "ETag", System.StringComparison.OrdinalIgnoreCase)).Value?.FirstOrDefault();
            }
            // Runs on every response path inside the request's callback.
            callback.Invoke(result);
        }, this, BackendRequest.FailureResponse.Ignore);
    }

    private void SetInstallationProgress(InstallerState state, float progress)
    {
        // Downloading fills the first half of a platform's share and copying fills the second
        // half. That share is 1/count of the bar, offset by the platforms already finished.
        // Example: 2 platforms, index 1, downloading at 0.5 gives 0.25/2 + 1/2 = 0.625.
        float subProgress = 0;

        if (state == InstallerState.Downloading)
            subProgress = (progress / 2);
        if (state == InstallerState.Copying)
            subProgress = (progress / 2 + 0.5f);

        // Every call comes from a platform routine, which only runs when the count is at least
        // one.
        float totalInstallProgress = subProgress / (selectedPlatformCount);
        totalInstallProgress += (float)selectedPlatformIndex / (float)selectedPlatformCount;
        USBProxy.instance.InstallerProgress = totalInstallProgress;
    }

    private IEnumerator DownloadInstallerFromCDN(USBSettingsProxy.USBSelectionPlatform platform, string destinationFolderPath, string newestETagVersion, bool retrying)
    {
        var serverPath = GetRemoteServerPath(platform);
        var zipFolder = GetLocalInstallationCacheFolder(platform);
        var zipPath   = GetLocalInstallationZipCachePath(platform);

        FileStream fileStream = default;
        BinaryWriter binaryStream = default;
        bool writeFailed = false;

        // File setup runs through CanThrowExceptionFunction, so an exception here cancels all USB
        // operations and opens an error popup instead of propagating. In that case the streams
        // stay null.
        USBProxy.instance.CanThrowExceptionFunction(() =>
        {
            FileSystemProxy.instance.EnsureFolder(zipFolder);

            // Removes any old zip before File.Create opens a new one.
            if (FileSystemProxy.instance.Exists(zipPath))
                FileSystemProxy.instance.Delete(zipPath);

            fileStream = File.Create(zipPath);
            binaryStream = new BinaryWriter(fileStream);
        });

        USBProxy.instance.InstallerDescription = "Downloading Installer " + platform.ToString();
        // WaitForServerCallback suspends this coroutine until one of the branches below calls
        // tracker.Finish.
        yield return BaseWebFrontEndServiceProxy.WaitForServerCallback ((tracker) => {
            CdnProxy.GetDependencyStreaming(serverPath,
                (frontEndAction, response) =>
                {
                    // After a write failure, later chunks are ignored because the streams are
                    // already closed.
                    if (writeFailed)
                        return;
                    if (frontEndAction == BackendProxy.FrontEndAction.Continue)
                    {
                        // PercentageComplete runs from 0 to 100 and is scaled to 0 to 1 for the
                        // download half of the bar.
                        SetInstallationProgress(InstallerState.Downloading, response.PercentageComplete / 100f);

                        if (response.byteData != null)
                        {
                            try
                            {
                                binaryStream.Write(response.byteData);
                            }
                            catch
                            {
                                writeFailed = true;
                                tracker.Finish(System.Net.HttpStatusCode.NotFound);
                                binaryStream.Close();
                                fileStream.Dispose();
                                return;
                            }
                        }

                        // The file is flushed and closed only when the response reports exactly
                        // 100; the tracker then finishes with OK.
                        if (response.PercentageComplete == 100)
                        {
                            binaryStream.Flush();
                            binaryStream.Close();
                            fileStream.Dispose();
                            Debug.Log("Done downloading new installer " + platform.ToString());
                            tracker.Finish(System.Net.HttpStatusCode.OK);
                        }
                    }
                    else
                    {
                        // The streams can be null here if file setup threw, hence the
                        // null-conditional calls.
                        binaryStream?.Close();
                        fileStream?.Dispose();
                        tracker.Finish(System.Net.HttpStatusCode.NotFound);
                    }
                },
                instance,
                BackendRequest.FailureResponse.Block, ErrorCode.None);
        });

        Debug.Log("Start writting installer " + platform.ToString());
        // The new tag is saved before unpacking. If unpacking fails, OnUSBDownloadComplete removes
        // it so the retry must download again.
        WriteLocalSetupETag(platform, newestETagVersion);

        yield return instance.StartCoroutine(OnUSBDownloadComplete(platform, destinationFolderPath, retrying));
    }

    private IEnumerator OnUSBDownloadComplete(USBSettingsProxy.USBSelectionPlatform platform, string destinationPath, bool retrying)
    {
        var zipFolder = GetLocalInstallationCacheFolder(platform);
        var zipPath = GetLocalInstallationZipCachePath(platform);

        Debug.Log("Unpacking installer... " + platform.ToString());
        USBProxy.instance.InstallerDescription = "Unpacking Installer " + platform.ToString();
        // Yields one frame after setting the unpacking description, before the unzip call.
        yield return null;

        List<string> files = null;
        var hasError = false;

        // The error callback sets hasError and the success callback supplies the extracted file
        // paths; both values are read after one more frame.
        ZipHelper.Unzip(zipPath, zipFolder, (e) => {

            UnityEngine.Debug.LogError("Failed unzipping installer: " + zipPath + " retry.");
            hasError = true;

        }, (f) => { files = f; }, false);

        yield return null;

        // First failure: drop the cached ETag so the recheck cannot match and must download again.
        // Retrying is set so that a second failure is final.
        if (hasError && !retrying)
        {
            RemoveLocalSetupETag(platform);
            // Yielding the IEnumerator directly makes Unity run the recheck as a nested coroutine
            // and wait for it.
            yield return CheckForUSBInstallationUpdate(platform, true);
        }
        else if (hasError && retrying)
        {

            UnityEngine.Debug.LogError($"Retried downloading installer for {platform} USB installer failed again. Show try again popup.");

            // All USB work is cancelled before the popup opens; the popup's back action closes the
            // progress overlay.
            USBProxy.CancelAllOperations();
            ErrorPopupProxy.instance.OpenProxyErrorPopup($"Failed downloading {platform} USB installer from the server.", this,
                $"Tried downloading the {platform} USB installer but it failed two times. Try again later.", () =>
                {
                    ViewControllerProxy.instance.GetViewController().CloseOverlay<OverlayUSBProgress>();
                });
        }
        else
        {
            Debug.Log("Done unpacking installer " + platform.ToString());

            foreach (var currentFilePath in files)
            {
                // Removing the cache folder text makes each extracted path relative to the zip
                // root, because the folder path ends with a slash. Example: cacheFolder +
                // "sub/a.bin" becomes "sub/a.bin", which is then appended to the drive path.
                var tempPath = currentFilePath.Replace($"{zipFolder}", "");
                var destinationFilePath = destinationPath + tempPath;

                // Any existing file on the drive is deleted first, so each copy starts from
                // scratch.
                if (FileSystemProxy.instance.Exists(destinationFilePath))
                {
                    FileSystemProxy.instance.Delete(destinationFilePath);
                }

                Debug.Log("Copying file " + tempPath + " to USB. " + platform.ToString());
                USBProxy.instance.InstallerDescription = "Writing Installer " + platform.ToString();

                // Each file copy is awaited before the next starts. Its progress callback feeds
                // the copying half of the bar, which starts again for every file.
                yield return FileSystemProxy.instance.CopyAllBytesInterval(currentFilePath, destinationFilePath, 100,
                    (progress) => { SetInstallationProgress(InstallerState.Copying, progress); });
            }

            // Sets the platform's share to full, since per-file progress only covers the last file
            // copied.
            SetInstallationProgress(InstallerState.Copying, 1);
            USBProxy.instance.InstallerDescription = "Done " + platform.ToString();
        }
    }

    /// <summary>
    /// Chooses which half of a platform's progress share SetInstallationProgress fills.
    /// </summary>
    private enum InstallerState
    {
        Downloading,
        Copying
    }
}
