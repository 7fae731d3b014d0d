/*
 * Writes a USB installation to the selected drive as one coroutine sequence: gather the file list
 * from the chosen subscriptions, write the encoded drive token and install count, copy the
 * manifests, then write the content. Content is either copied file by file inside the coroutine,
 * or grouped by project, zipped and copied on background threads whose completions are counted in
 * completedTaskCount. Every step reads its settings from USBSettingsProxy.instance and reports
 * through USBProxy.instance's description, progress and done flags. CancelAllOperations stops the
 * coroutines, but threads that have already started keep running.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using TORLAVAN.RCF;
using TORLAVAN;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.Core;

public class USBWriteProxy : AbstractLoadableProxy
{
    /// <summary>
    /// Time in milliseconds of the last frame yielded for progress in the unzipped copy, so that
    /// copy yields roughly every 100 ms.
    /// </summary>
    private long lastProgressUpdate = 0;

    /// <summary>
    /// Number of task completions the zipped path waits for, and the divisor of the progress
    /// fraction.
    /// </summary>
    private int TotalTaskCount;
    private const int NUMBER_OF_RCF_DIRECTORIES = 1;
    private int completedTaskCount;
    /// <summary>
    /// Setting the count through this property refreshes progress; background threads increment the
    /// field directly with Interlocked and refresh progress themselves.
    /// </summary>
    private int CompletedTaskCount
    {
        get
        {
            return completedTaskCount;
        }
        set
        {
            completedTaskCount = value;
            UpdateContentWritingProgress();
        }
    }

    /// <summary>
    /// The USB model instance.
    /// </summary>
    public static USBWriteProxy instance
    {
        get { return GetOrCreateProxy<USBWriteProxy>(); }
    }

    public void CreateUSBInstallation()
    {
        StartCoroutine(CreateUSBStepByStep());
    }

    public void CancelAllOperations()
    {
        StopAllCoroutines();
    }

    private IEnumerator CreateUSBStepByStep()
    {
        // Later steps append file names straight onto rootPath, and the steps run strictly in
        // order because WriteUSBContent needs the FileList filled by PrepareData.
        string rootPath = FileSystemProxy.instance.ValidateEndOfDirectorySeperator(USBSettingsProxy.instance.SelectedDrive.Path);
        yield return StartCoroutine(PrepareData());
        yield return StartCoroutine(SaveUSBToken(rootPath));
        yield return StartCoroutine(SaveUSBAmountOfInstalls(rootPath));
        yield return StartCoroutine(SaveUSBManifestList(rootPath));
        yield return StartCoroutine(WriteUSBContent(rootPath));
    }

    private IEnumerator PrepareData()
    {
        // FileList is cleared first so that a repeated run does not copy the previous selection
        // again.
        USBSettingsProxy.instance.FileList.Clear();
        
        USBProxy.instance.ContentDescription = "Preparing data";
        yield return new WaitForFrames(3);


        //The list of RCF files that represent the RCF versions of the manifests
        List<RCFContent> filesToCopy = new List<RCFContent>();

        PlatformType[] selectedPlatFormTypes = USBSettingsProxy.instance.GetSelectedPlatforms();

        //Compile list of asset bundles to write to USB
        foreach (SubscriptionVO subscription in USBSettingsProxy.instance.SelectedSubscriptions)
        {
            // A subscription without a course for the selected platforms adds no files.
            CourseVO subscriptionCourse = ManifestManager.GetCourseForSubscription(subscription, selectedPlatFormTypes);
            if (subscriptionCourse == null)
            {
                continue;
            }
            // RCF dependencies from all subscriptions are gathered first and resolved to files in
            // one call at the end, after a frame yield.
            filesToCopy.AddRange(RCFProxy.instance.GetUniqueDependencies(subscriptionCourse));

            //Only libraries have all of the files for a specific subscription
            for (int libraryCount = 0; libraryCount < subscriptionCourse.Libraries.Count; libraryCount++)
            {
                USBSettingsProxy.instance.FileList.AddRange(RCFMetaDataCache.instance.GetFileList(subscriptionCourse.Libraries[libraryCount]));
            }
            USBSettingsProxy.instance.FileList.AddRange(RCFProxy.GetAllImageDependencies(subscriptionCourse));
        }

        yield return null;
        USBSettingsProxy.instance.FileList.AddRange(RCFMetaDataCache.instance.GetFileList(filesToCopy));
    }

    private IEnumerator SaveUSBToken(string destinationFolderPath)
    {
        USBProxy.instance.ContentDescription = "Saving Token";
        yield return null;

        USBProxy.instance.CanThrowExceptionFunction(() =>
        {
            // The drive serial number is stored Base64-encoded in devicetoken.dat at the drive
            // root.
            string tokenString = USBSettingsProxy.instance.SelectedDrive.SerialNumber;
            string usbTokenPath = destinationFolderPath + "devicetoken.dat";
            string encodedToken = Base64Proxy.Base64Encode(tokenString);

            FileSystemProxy.instance.WriteAllText(usbTokenPath, encodedToken);
            DebugUtility.Log("Saved token to the USB: " + encodedToken);
        });
    }

    private IEnumerator SaveUSBAmountOfInstalls(string destinationFolderPath)
    {
        USBProxy.instance.ContentDescription = "Saving Configuration";
        yield return null;

        USBProxy.instance.CanThrowExceptionFunction(() =>
        {
            int installCount = USBSettingsProxy.instance.NumberOfInstalls;
            // The count is stored as Base64 of its decimal text, so 5 becomes the encoding of "5".
            string encodedInstalls = Base64Proxy.Base64Encode(installCount.ToString());

            string usbinstallationFilePath = destinationFolderPath + "installation.dat";
            FileSystemProxy.instance.WriteAllText(usbinstallationFilePath, encodedInstalls);

            DebugUtility.Log("Saved amount of installs to the USB: " + installCount.ToString());
        });
    }

    private IEnumerator SaveUSBManifestList(string destinationFolderPath)
    {
        USBProxy.instance.ContentDescription = "Saving Manifests";
        yield return null;

        USBProxy.instance.CanThrowExceptionFunction(() =>
        {
            List<SubscriptionVO> subscriptions = USBSettingsProxy.instance.SelectedSubscriptions;

            string usbSubscriptionFolderPath = destinationFolderPath + "content/manifests/";
            System.IO.Directory.CreateDirectory(usbSubscriptionFolderPath);

            // The subscription list is saved as Base64-encoded JSON beside the copied manifests.
            string encodedSubscriptions = Base64Proxy.Base64Encode(SubscriptionVO.SubscriptionListToJSON(subscriptions));
            FileSystemProxy.instance.WriteAllText(usbSubscriptionFolderPath + "usbsubscriptions.dat", encodedSubscriptions);

            string localManifestDirectory = USBManager.GetManifestFullPath();
            foreach (SubscriptionVO subscription in subscriptions)
            {
                string localManifestPath = localManifestDirectory + subscription.ExternalId + ".dat";
                string destinationManifestPath = destinationFolderPath + "/content/manifests/" + subscription.ExternalId + ".dat";
                // A manifest already present on the drive is left as it is, not overwritten.
                if (!FileSystemProxy.instance.Exists(destinationManifestPath))
                {
                    FileSystemProxy.instance.Copy(localManifestPath, destinationManifestPath, FileSystemProxy.ErrorResponse.Exception);
                }
            }

            DebugUtility.Log("Saved " + subscriptions.Count.ToString() + " manifests to the USB");
        });
    }

    private IEnumerator WriteUSBContent(string usbDriveFolderPath)
    {
        USBProxy.instance.ContentDescription = "Writing Content";
        yield return null;

        RCFContentPath[] filePaths = RCFContentPath.ConvertAll(USBSettingsProxy.instance.FileList);
        
        if (USBSettingsProxy.instance.ZipContent)
        {
            // Stays null unless GroupContent finishes and hands back its groups.
            Dictionary<string, List<RCFContentPath>> contentGroups = null;
            yield return StartCoroutine(GroupContent(filePaths, (groups) =>
            {
                contentGroups = groups;
            }));

            if (contentGroups == null)
            {
                DebugUtility.LogError("Error occured while grouping the usb content");
                yield break;
            }
            yield return null;
            USBProxy.instance.ContentDescription = "Compressing and Copying content to the disk ";

            // Each project group counts twice (compress, then copy the zip) and the rcf group
            // counts once. For example, rcf plus 3 projects gives 3 + 3 + 1 = 7. Without an rcf
            // group the helpers' rcf assumption is corrected below.
            int missingRcfDirectories = contentGroups.ContainsKey("rcf") ? 0 : NUMBER_OF_RCF_DIRECTORIES;
            // With no files at all the sum is -1 + -1 + 1 + 1 = 0, so the wait loop below ends at
            // once.
            TotalTaskCount = GetNumberOfDirectoriesToBeCompressed(contentGroups) +
                             GetNumberOfCompressedFilesToBeCopied(contentGroups) +
                             GetNumberOfDirectoriesToBeCopied() + missingRcfDirectories;
            CompletedTaskCount = 0;
            // CompressAndCopyContent returns once every group's work has been started, not
            // finished, so this loop polls each frame until the threads' increments reach the
            // total.
            yield return StartCoroutine(CompressAndCopyContent(usbDriveFolderPath, contentGroups));
            while (TotalTaskCount > CompletedTaskCount)
            {
                yield return null;
            }
            // In the zipped path, FilesCopied is set once to the full file count rather than per
            // file.
            USBProxy.instance.FilesCopied = USBSettingsProxy.instance.FileList.Count;
        }
        else
        {
            DebugUtility.LogWarning("USB file write count : " + filePaths.Length);

            for (int i = 0; i < filePaths.Length; i++)
            {
                // Progress is the share of files done before this one, e.g. file 250 of 500 shows
                // 0.5.
                USBProxy.instance.ContentProgress = 1f / (float)filePaths.Length * (float)i;

                long milliSeconds = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                // If USB installer is still copying in the background and the status is now "installation", yield a frame
                if (USBProxy.instance.ContentDescription == "Writing Installer" && !USBProxy.instance.InstallerWrittingDone)
                    yield return null;
                // A frame is yielded when another status has replaced the description or more than
                // 100 ms have passed, so the copy does not yield after every file; the description
                // is then set back to Writing Content.
                if (USBProxy.instance.ContentDescription != "Writing Content" || (milliSeconds - lastProgressUpdate) > 100)
                {
                    lastProgressUpdate = milliSeconds;
                    USBProxy.instance.ContentDescription = "Writing Content";
                    yield return null;
                }

                RCFContentPath source = filePaths[i];
                string dest = usbDriveFolderPath + "/content/rcf/" + filePaths[i].RelativePath;
                // An existing file at the destination is deleted so the copy writes a fresh one.
                if (FileSystemProxy.instance.Exists(dest))
                {
                    FileSystemProxy.instance.Delete(dest);
                }

                USBProxy.instance.CanThrowExceptionFunction(() =>
                {
                    FileSystemProxy.instance.Copy(source.AbsolutePath, dest, FileSystemProxy.ErrorResponse.Exception);
                });

                USBProxy.instance.FilesCopied++;
            }
        }
        
        yield return null;

        // Both paths end by marking content writing done, which is the last step of the sequence.
        DebugUtility.LogWarning("Written " + USBProxy.instance.FilesCopied + " to the USB");
        USBProxy.instance.ContentDescription = "Done";
        USBProxy.instance.ContentWrittingDone = true;
        yield return null;
    }

    /// <summary>
    /// Runs the rcf group's copy on its own thread; its single completion callback accounts for the
    /// one rcf task in the total.
    /// </summary>
    private void CopyRCFVersions(string usbDriveFolderPath, KeyValuePair<string, List<RCFContentPath>> contentGroup)
    {
        Thread thread = new Thread(() =>
        {
            USBWriter.CopyRCFVersions(usbDriveFolderPath, contentGroup.Value, () =>
            {
                Interlocked.Increment(ref completedTaskCount);
                UpdateContentWritingProgress();
            });
        });
        thread.Start();
    }

    /// <summary>
    /// Copies one finished zip to the drive on a new thread and calls onComplete from that thread.
    /// </summary>
    private void CopyContent(string usbDriveFolderPath, string compressedFileName, string compressedFileLocalPath, Action onComplete)
    {
        Thread thread = new Thread(() =>
        {
            USBWriter.CopyContent(usbDriveFolderPath, compressedFileName, compressedFileLocalPath, onComplete);
        });
        thread.Start();
    }

    /// <summary>
    /// One directory per project group is compressed; subtracting NUMBER_OF_RCF_DIRECTORIES takes
    /// the rcf group out of the group count.
    /// </summary>
    private int GetNumberOfDirectoriesToBeCompressed(Dictionary<string, List<RCFContentPath>> usbContentGroups)
    {
        return usbContentGroups.Count - NUMBER_OF_RCF_DIRECTORIES;
    }

    private int GetNumberOfCompressedFilesToBeCopied(Dictionary<string, List<RCFContentPath>> usbContentGroups)
    {
        return usbContentGroups.Count - NUMBER_OF_RCF_DIRECTORIES;
    }

    private int GetNumberOfDirectoriesToBeCopied()
    {
        return NUMBER_OF_RCF_DIRECTORIES;
    }

    /// <summary>
    /// Groups file paths by their top-level folder and passes the result to onGroupingComplete,
    /// yielding one frame per file.
    /// </summary>
    private IEnumerator GroupContent(IEnumerable<RCFContentPath> rcfContentPath, Action<Dictionary<string, List<RCFContentPath>>> onGroupingComplete)
    {

        Dictionary<string, List<RCFContentPath>> contentGroups = new Dictionary<string, List<RCFContentPath>>();
        
        foreach (RCFContentPath filePath in rcfContentPath)
        {
            string usbContentGroup;

            if(filePath.RelativePath.StartsWith("/rcf"))
            {
                usbContentGroup = "rcf";
            }
            else
            {
                // For /projects/abc/img/a.png this leaves abc/img/a.png and the group is abc;
                // Replace removes every /projects/ in the path, and a path with no later slash
                // makes Substring throw on index -1.
                string projectRelativePath = filePath.RelativePath.Replace("/projects/", "");

                int groupEndIndex = projectRelativePath.IndexOf('/');

                usbContentGroup = projectRelativePath.Substring(0, groupEndIndex);
            }
            
            if (contentGroups.ContainsKey(usbContentGroup))
            {
                contentGroups[usbContentGroup].Add(filePath);
            }
            else
            {
                List<RCFContentPath> newList = new List<RCFContentPath>(new[] { filePath });
                contentGroups.Add(usbContentGroup, newList);
            }
            yield return null;
        }

        onGroupingComplete(contentGroups);
    }

    /// <summary>
    /// Starts every group's work without waiting for it: the rcf group is copied directly, and each
    /// project group is zipped into the temporary folder as key.zip and then copied to the drive.
    /// </summary>
    private IEnumerator CompressAndCopyContent(string usbDriveFolderPath, Dictionary<string, List<RCFContentPath>> contentGroups)
    {
        string tempCompressFolder = USBDirectory.GetTempUsbDirectoryPath();

        foreach (KeyValuePair<string, List<RCFContentPath>> contentGroup in contentGroups)
        {
            if(contentGroup.Key == "rcf")
            {
                CopyRCFVersions(usbDriveFolderPath, contentGroup);
            }
            else
            {
                string compressedFileName = contentGroup.Key + ".zip";
                string compressedFileLocalPath = tempCompressFolder + compressedFileName;

                // The callback counts the compression as one task, pauses the thread running it
                // for 10 seconds, then starts the copy whose completion counts as the second task.
                ContentCompressor.Compress(contentGroup.Value, compressedFileLocalPath, () => {
                    Interlocked.Increment(ref completedTaskCount);
                    UpdateContentWritingProgress();
                    Thread.Sleep(10000);
                    CopyContent(usbDriveFolderPath, compressedFileName, compressedFileLocalPath, () =>
                    {
                        Interlocked.Increment(ref completedTaskCount);
                        UpdateContentWritingProgress();
                    });
                }, "rcf");
            }

            yield return null;
        }
    }

    private void UpdateContentWritingProgress()
    {
        // Progress is completed over total, e.g. 3 of 7 gives about 0.43; a total of 0 gives
        // infinity times 0, which is NaN.
        USBProxy.instance.ContentProgress = (1f / TotalTaskCount) * completedTaskCount;
    }
}
