/*
 * Makes sure shared libraries are downloaded and extracted, tracking each EnsureRCFLibrary call as
 * one batch of progress entries. Each library is either found in RCFMetaDataCache or fetched from
 * the CDN, moved to its filePath and unzipped under ContentPath/rcf/version, after which its entry
 * is marked Done and recorded in the cache. When every entry of a batch is Done, the batch leaves
 * the downloads list and onSuccess runs.
 */
using System.Collections.Generic;
using TORLAVAN.Model;
using TORLAVAN.RCF;
using TORLAVAN.Model.Data;

namespace TORLAVAN.RCF
{
    public class RCFLibraryManager : AbstractLoadableProxy
    {
        /// <summary>
        /// One dictionary per EnsureRCFLibrary call; a batch is removed on success or on its first
        /// extraction error.
        /// </summary>
        private List<Dictionary<RCFLibrary, DownloadProgress>> downloads = new List<Dictionary<RCFLibrary, DownloadProgress>>();

        public static RCFLibraryManager instance
        {
            get { return AbstractProxy.GetOrCreateProxy<RCFLibraryManager>(); }
        }

        /// <summary>
        /// Averages Progress over every entry of every open batch, e.g. entries at 0.2 and 0.4 give
        /// 0.3; with no entries it returns 100.
        /// </summary>
        public double Progress
        {
            get
            {
                double progress = 0;
                double count = 0;
                for (int i = 0; i < downloads.Count; i++)
                {
                    foreach (KeyValuePair<RCFLibrary, DownloadProgress> download in downloads[i])
                    {
                        progress += download.Value.Progress;
                        count++;
                    }
                }
                if (count >= 0.5) return progress / count;
                return 100;
            }
        }

        public void EnsureRCFLibrary(IList<RCFLibrary> rcfLibraries, System.Action<DownloadManagerError.DownloadErrorType> onError = null, System.Action onSuccess = null)
        {
            var progress = new Dictionary<RCFLibrary, DownloadProgress>(); 
            downloads.Add(progress);
            var subPath = RCFConstants.CompressedPath;
            // An empty list calls onSuccess right away.
            if (rcfLibraries.Count == 0 && onSuccess != null)
            {
                onSuccess();
            }
            // Every library gets its entry before any check runs, so DownloadingDone cannot report
            // true until the last library in the list is Done.
            foreach (var rcf in rcfLibraries)
            {
                progress.Add(rcf, new DownloadProgress());
            }
            foreach (var rcf in new List<RCFLibrary>(rcfLibraries))
            {
                // Removes this batch from downloads before calling the caller's onSuccess.
                System.Action success= () => {
                    downloads.Remove(progress);
                    if (onSuccess != null)
                        onSuccess();
                };
                // Cached libraries, or USB mode, skip the download, and their entry is marked
                // Done at once.
                if (RCFMetaDataCache.instance.DoesLibraryExist(rcf))
                {
                    UnityEngine.Debug.Log("<color=magenta>Cached library found: " + rcf.filePath + "</color>");
                    progress[rcf].Done = true;
                    if (DownloadingDone(progress))
                        success();

                }
                else
                {
                    UnityEngine.Debug.Log("<color=red>Cached library not found, downloading: " + rcf.filePath + "</color>");
                    DownLoadLibrary(progress, rcf, subPath, success, onError);
                }
            }
        }

        private void DownLoadLibrary(Dictionary<RCFLibrary, DownloadProgress> progress, RCFLibrary library, string subpath, System.Action onSuccess, System.Action<DownloadManagerError.DownloadErrorType> onError)
        {
            // No progress callback is passed, so entries keep the Progress they were created with
            // during the transfer.
            CdnProxy.instance.GetManagedDependencyStreaming(
            library.rcfPath,
            null
            , (error) =>
            {
                // A transfer failure leaves this entry not Done and is reported through
                // DispatchFailedToLoad, not onError.
                UnityEngine.Debug.LogError("[RCF Proxy] download dependency failed! ");
                if(DownloadingDone(progress) && onSuccess!=null)
                    onSuccess();
                DispatchFailedToLoad(error.ToString(),true);
            },
            (tempFile) =>
            {
                // Replaces any earlier copy at filePath before moving the new file there.
                FileSystemProxy.instance.Delete(library.filePath);
                FileSystemProxy.instance.Move(tempFile, library.filePath, FileSystemProxy.ErrorResponse.ShowPopup);
                string dependencyPath = System.IO.Path.Combine(System.IO.Path.Combine(RCFConstants.ContentPath, "rcf"), library.version);
                string filePath = library.filePath;
                string extractPath = dependencyPath; 
                ZipHelper.Unzip(filePath, extractPath, (error)=>
                {
                    UnityEngine.Debug.LogError(error);
                    // Reported once per batch; the failed entry is never Done, so onSuccess does
                    // not run.
                    if (downloads.Remove(progress) && onError!=null)
                        onError(error);
                },(files)=>
                {
                    // Done and the metadata write happen only when Unzip delivers the file list;
                    // extraction errors are logged and passed to onError.
                    progress[library].Done = true;
                    RCFMetaDataCache.instance.CacheLibrary(library,files);
                }, true);

                // Runs onSuccess only if every entry in the batch is Done by the time Unzip
                // returns.
                if (DownloadingDone(progress) && onSuccess!=null)
                    onSuccess();
                
            }, this, BackendRequest.FailureResponse.Block, ErrorCode.None);
        }

        /// <summary>
        /// True when every entry is Done, including for an empty dictionary.
        /// </summary>
        private static bool DownloadingDone(Dictionary<RCFLibrary, DownloadProgress> progress)
        {
            foreach (var d in progress)
            {
                if (!d.Value.Done)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
