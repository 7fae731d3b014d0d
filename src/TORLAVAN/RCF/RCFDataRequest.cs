/*
 * Downloads and extracts a list of content packages, reports averaged progress and signals one
 * completion once every package is cached. The constructor checks each package against
 * RCFMetaDataCache. Cached ones count as done at once, and ones already being fetched with the
 * same failure response only queue their success callback. The rest start a CDN download whose zip
 * is extracted and recorded by CacheRCFContent, which runs every success queued for that MetaHash,
 * this request's included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using UnityEngine;

namespace TORLAVAN.RCF
{
    public class RCFDataRequest
    {
        public float Progress { get; private set; }
        public bool Completed { get; private set; }
        public bool Cancelled { get; private set; }
        private readonly IList<RCFContent> rcfContent;
        /// <summary>
        /// Only packages this request downloads get an entry, keyed by content equality (Path and
        /// VersionHash); the percentage callback averages over these entries alone.
        /// </summary>
        private Dictionary<RCFContent, DownloadProgress> progress = new Dictionary<RCFContent, DownloadProgress>();
        public RCFDataRequest(string identifier, IList<RCFContent> rcfContent, Action<int> percentageUpdate, Action<DownloadManagerError.DownloadErrorType> onError, Action onSuccess = null, BackendRequest.FailureResponse response = BackendRequest.FailureResponse.Block)
        {
           
            this.rcfContent = rcfContent;
            var subPath = RCFConstants.CompressedPath;
            if (rcfContent.Count == 0)
            {
                Completed = true;
                if (onSuccess != null)
                {
                    onSuccess.Invoke();
                }
            }

             // Pending set keyed by AssetPath. Each package removes its own entry on success or
             // error, and completion fires when the set is empty and no package has failed.
             List<string> rcfIDS = new List<string>();
             bool anyFailed = false;
              foreach (var rcf in new List<RCFContent>(rcfContent))
              {
                      var assetPath = rcf.AssetPath;
                      // A list, not a set: two packages sharing an AssetPath each add an entry,
                      // and each Remove drops just one, so both must finish.
                      rcfIDS.Add(assetPath);
              }
            foreach (var rcf in new List<RCFContent>(rcfContent))
            {

                var id = rcf.AssetPath;
                // Packages already cached reach this synchronously during construction, so with
                // everything cached Completed is true and onSuccess has run before the constructor
                // returns.
                Action success= () => {

                    rcfIDS.Remove(id);
                    if (rcfIDS.Count == 0 && !anyFailed)
                    {
                        Completed = true;
                        if (onSuccess != null)
                        {
                            onSuccess.Invoke();
                        }
                    }
                };
                Action<DownloadManagerError.DownloadErrorType> errorCB=(err)=>{
                    anyFailed = true;
                    rcfIDS.Remove(id);
                    onError.Invoke(err);
                    RCFMetaDataCache.instance.CancelRCFDownload(rcf);
                };
                // Stored values are fractions, so this scales back to percent. Example: entries at
                // 0.5 and 1.0 give (50 + 100) / 2 = 75.
                Action<int> percentageCB=(p)=>{
                    if(percentageUpdate!=null)
                        percentageUpdate(
                            (int)( progress.Values.Sum((x)=>x.Progress*100d) / progress.Values.Count));
                };
                if (RCFMetaDataCache.instance.DoesRCFContentExist(rcf))
                {
                    Debug.Log("<color=cyan>Cached dependency found: " + rcf.Path + "</color>");
                    success();
                }
                else if (RCFMetaDataCache.instance.StartRCFContentDownload(rcf, identifier, success,response))
                {
                    Debug.LogWarning("<color=red>RCF not found, downloading: " + rcf.Path + "</color>");
                    Download(identifier, progress, rcf, subPath,percentageCB, errorCB, success,response);
                }
            }
           
           
           
        }

        /// <summary>
        /// Removing the queued entries drops every waiting success callback, and Cancelled stops a
        /// transfer that still completes from moving or extracting its file.
        /// </summary>
        public void Cancel()
        {
            for (int i = 0; i < rcfContent.Count; i++)
            {
                RCFMetaDataCache.instance.CancelRCFDownload(rcfContent[i]);
            }
            WebServicesProxy.instance.Webservices.CancelDownloadsForContext(this);
            Cancelled = true;
        }

        private void Download(string identifier, Dictionary<RCFContent, DownloadProgress> progress, RCFContent rcf, String subPath, Action<int> progressUpdate,
            Action<DownloadManagerError.DownloadErrorType> onError, Action onSuccess = null, BackendRequest.FailureResponse response = BackendRequest.FailureResponse.Block)
        {
            progress.Add(rcf,new DownloadProgress());
           
            var filePath = System.IO.Path.Combine(subPath, System.IO.Path.GetFileName(rcf.Path));
          
            string remotePath = System.IO.Path.Combine(rcf.RemoteRootPath, rcf.Path);
            // onSuccess is passed along but not called by StartDownloadRetry; completion comes
            // through the success callback registered in StartRCFContentDownload. 3 retries allow
            // up to four download attempts.
            StartDownloadRetry(progress, rcf, progressUpdate,onError, onSuccess, response, filePath, remotePath, 3);
           
        }

        private void StartDownloadRetry(Dictionary<RCFContent, DownloadProgress> progress, RCFContent rcf, Action<int> progressUpdate, Action<DownloadManagerError.DownloadErrorType> onError, Action onSuccess, BackendRequest.FailureResponse response, string filePath, string remotePath, int retriesLeft)
        {
            CdnProxy.instance.GetManagedDependencyStreaming(remotePath,
                (progressValue) =>
                {
                    // The CDN reports 0 to 100; the entry keeps a fraction, e.g. 40 becomes 0.4.
                    progress[rcf].Progress = (progressValue) / 100f;
                    progressUpdate(progressValue);
                }, (error) =>
                {
                    // A transfer failure is not retried; only extraction failures below trigger a
                    // new download.
                    onError(error);
                }, (tempFile) =>
                {
                    if (!Cancelled)
                    {
                        FileSystemProxy.instance.Delete(filePath);
                        FileSystemProxy.instance.Move(tempFile, filePath, FileSystemProxy.ErrorResponse.ShowPopup);

                        string dependencyPath = System.IO.Path.Combine(RCFConstants.ContentPath, rcf.LocalRootPath);

                        dependencyPath = System.IO.Path.Combine(dependencyPath, rcf.AssetPath);
                        bool hasError = false;
                        List<string> files = null;


                        // Extracts into ContentPath/LocalRootPath/AssetPath; on failure the whole
                        // package is downloaded again with one fewer retry, and once retriesLeft
                        // reaches zero the error goes to onError.
                        ZipHelper.Unzip(filePath,dependencyPath,
                            (error) =>
                            {
                                hasError = true;
                                if (retriesLeft > 0)
                                {
                                    Debug.LogError(
                                        "Error! RCF extracting failed! Retrying download for " + filePath + " retries left: " + retriesLeft + ".");
                                    retriesLeft--;
                                    StartDownloadRetry(progress, rcf, progressUpdate, onError, onSuccess, response, filePath, remotePath, retriesLeft);
                                    return;
                                }
                                onError(error);
                            }, (f) =>
                            {
                                files = f;
                            }, true);

                        // hasError is read right after Unzip returns, so it stops caching only
                        // when the error callback ran before that point.
                        if (hasError)
                        {
                            return;
                        }
                        progress[rcf].Done = true;
                       
                        // Records the files under MetaHash and runs the queued success callbacks,
                        // which remove this package from the pending list.
                        RCFMetaDataCache.instance.CacheRCFContent(rcf,files);
                  
                    }
                }, this, response, ErrorCode.RCFDataRequest);
        }
    }
}
