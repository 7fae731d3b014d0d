/*
 * Downloads one course manifest per subscription inside Unity coroutines, one at a time. Each loop
 * step resets the global web headers for that subscription's platform, calls DownloadManifest,
 * then waits on a local isDone flag that either callback sets. DownloadManifest uses the cached
 * file when offline. Otherwise it sends the version found in the cached file and rewrites the file
 * only when the reply is longer than the no-update threshold. onSuccess fires once, when the
 * shared counter of successful downloads reaches zero. The student variant also remembers the
 * subscription with the latest start ticks and switches to it after the loop if one was just
 * activated.
 */
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TORLAVAN.Core
{
    public class ManifestDownloader
    {
        /// <summary>
        /// A reply of this many characters or fewer is treated as "no update", and the cached
        /// manifest file is kept.
        /// </summary>
        private const int NO_UPDATE_RESPONSE_MESSAGE_LENGTH = 100;

        /// <summary>
        /// Walks the list from last to first. A failed download is reported through onFail and the
        /// loop moves on to the next subscription. Because the counter only drops on success,
        /// onSuccess runs only when every manifest succeeded.
        /// </summary>
        public static IEnumerator DownloadStudentManifests(IList<SubscriptionVO> subscriptions, Action onSuccess, Action<string,bool> onFail)
        {
            SubscriptionVO latestActivatedSubscription = null;
            long latestActivatedSubscriptionTicks = 0;
            int numberOfManifestsTobeDownloaded = subscriptions.Count;
            // The WaitUntil at the end of the loop body keeps downloads sequential, so the global
            // headers set here apply to one request at a time.
            for (int i = subscriptions.Count - 1; i >= 0; i--)
            {
                bool isDone = false;
                // Swap Global Headers
                WebServicesProxy.instance.ResetHeaders(subscriptions[i].IsSOLRARELPlatform);
                DownloadManifest(subscriptions[i], ManifestManager.GetManifestStoragePath(subscriptions[i].ExternalId), 
                    (externalID)=> 
                    {
                        MemoryUtilities.ForceGarbageCollection();
                        // The counter is captured by every success closure and counts successes
                        // only. With three subscriptions, onSuccess runs on the third success.
                        numberOfManifestsTobeDownloaded -= 1;                        
                        if (numberOfManifestsTobeDownloaded <= 0)
                        {
                            DebugUtility.Log("ManifestProxy> Loading complete");
                            onSuccess();
                        }
                        isDone = true;
                    },
                    (failString, isFail) =>
                    {
                        onFail?.Invoke(failString, isFail);
                        isDone = true;
                    });

                // The first visited subscription is always taken. After that, a subscription
                // replaces the current pick only with strictly larger start ticks. Example: ticks
                // 500, then 700 (taken), then 600 (ignored). On a tie, the earlier-visited one
                // (higher index) stays.
                if (latestActivatedSubscription == null || subscriptions[i] != null && subscriptions[i].History.StartData.Ticks > latestActivatedSubscriptionTicks)
                {
                    latestActivatedSubscription = subscriptions[i];
                    latestActivatedSubscriptionTicks = subscriptions[i].History.StartData.Ticks;
                }
                // WaitUntil re-checks isDone each frame until either callback sets it.
                yield return new WaitUntil(() => isDone);
            }

            // Runs only after every download has finished. The flag is cleared first so that the
            // switch is not repeated on a later run.
            if (SubscriptionProxy.instance.HasActivatedSubscription && latestActivatedSubscription != null)
            {
                SubscriptionProxy.instance.HasActivatedSubscription = false;
                SubscriptionProxy.instance.SetActiveSubscription(latestActivatedSubscription, (done) =>
                {
                    DebugUtility.Log($"Recently activated a subscription so we are switching to {latestActivatedSubscription.ID}. Swapped: {done}.");
                });
            }
        }

        /// <summary>
        /// Same sequential download loop as the student path, but it does not switch the active
        /// subscription. It first logs how many classes the class proxy holds.
        /// </summary>
        public static IEnumerator DownloadTeacherManifests(IList<SubscriptionVO> subscriptions, Action onSuccess, Action<string, bool> onFail)
        {
            const string logFormat = "Download and parse all manifests for teacher: {0}";
            int classesAmount = ClassProxy.instance.GetClasses().Count;
            DebugUtility.Log(string.Format(logFormat, classesAmount));

            int numberOfManifestsTobeDownloaded = subscriptions.Count;

            // An empty list reports success at once, because no callback would ever reach the
            // counter check.
            if (numberOfManifestsTobeDownloaded == 0)
            {
                const string noClassesFoundTeacherText = "No Classes found for teacher!";
                DebugUtility.LogWarning(noClassesFoundTeacherText);
                onSuccess();
                yield break;
            }

            for (int i = subscriptions.Count - 1; i >= 0; i--)
            {          
                bool isDone = false;
                // Swap Global Headers
                WebServicesProxy.instance.ResetHeaders(subscriptions[i].IsSOLRARELPlatform);
                DownloadManifest(subscriptions[i], ManifestManager.GetManifestStoragePath(subscriptions[i].ExternalId),
                    (externalID) => 
                    {
                        MemoryUtilities.ForceGarbageCollection();
                        numberOfManifestsTobeDownloaded -= 1;
                        if (numberOfManifestsTobeDownloaded <= 0)
                        {
                            DebugUtility.Log("ManifestProxy> Loading complete");
                            onSuccess();
                        }
                        isDone = true; 
                    }, 
                    (failString, isFail) => 
                    {
                        onFail?.Invoke(failString, isFail);
                        isDone = true;
                    });

                yield return new WaitUntil(() => isDone);
            }
        }

        /// <summary>
        /// Calls exactly one of done (with the subscription's external id) or onFail. Offline, only
        /// the presence of the cached file decides which.
        /// </summary>
        private static void DownloadManifest(SubscriptionVO subscription, string filePath, Action<string> done, Action<string,bool> onFail)
        {
            // If we are online, then download Manifest from web and update if necessary
            if (BackendProxy.instance.IsOffline)
            {
                DebugUtility.Log("<color=yellow>Looking for " + filePath + "</color>");
                // We are off line, there are two possible situations
                if (FileSystemProxy.instance.Exists(filePath))
                {
                    done(subscription.ExternalId);
                }
                else
                {
                    // Offline with no cached file, there is nothing to fall back on, so the
                    // failure is reported with the flag set to true.
                    onFail("[RCF Proxy] finding offline manifest failed! " + subscription.ExternalId, true);
                }
                return;
            }

            // We are online, Get the latest manifest, and save it with platform specific name
            var versioningUrl = ManifestManager.GetManifestVersionString(filePath);

            // The cached version string lets the server answer with a short no-update reply
            // instead of the full manifest.
            AceProxy.instance.GetCourseContent(subscription.ExternalId, versioningUrl, subscription.IsHybrid,
                (frontEndAction, response, json) =>
                {
                    if (frontEndAction == BackendProxy.FrontEndAction.Continue)
                    {
                        string manifestText = response.data;

                        // Example: a 40-character reply counts as no update, while a
                        // multi-kilobyte manifest body is written to disk.
                        if (manifestText.Length <= NO_UPDATE_RESPONSE_MESSAGE_LENGTH)
                        {
                            DebugUtility.Log("<color=lime>No Update required</color>");
                            done(subscription.ExternalId);
                        }
                        else
                        {
                            DebugUtility.Log("<color=yellow>Writing manifest to " + filePath + "</color>");
                            // The old file is deleted before the new text is written. The
                            // subscription is then marked as modified so that later code can tell
                            // its content changed.
                            FileSystemProxy.instance.Delete(filePath);
                            FileSystemProxy.instance.WriteAllText(filePath, manifestText);

                            SubscriptionProxy.instance.AddToModifiedSubscriptions(subscription);

                            done(subscription.ExternalId);
                        }
                    }
                    else
                    {
                        // Any action other than Continue is reported as a failure, carrying the
                        // response's error text.
                        onFail(response.error, true);
                    }
                });
        }
    }
}
