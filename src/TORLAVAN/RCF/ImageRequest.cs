/*
 * Downloads a lesson's images (the first thumbnail of each activity set and every unique page
 * spread) and reports when all of them are in place. The constructor fills imageDownloads with the
 * expected local paths. LoadThumbs and LoadPages then walk the same items: an image
 * RCFMetaDataCache already knows is struck off at once, and any other image gets a CDN download
 * started with this instance as its context. Each success or failure removes its path, and
 * whichever removal empties the list queues onSuccess on MainThreadCallbackService, so the
 * callbacks run from that service's Update.
 */
using System;
using System.Collections.Generic;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;

namespace TORLAVAN.RCF {
    public class ImageRequest {
        /// <summary>
        /// Pairs a hash with a file list. FileName is the hash plus ".meta", and the parameterless
        /// constructor uses the "&lt;NULL&gt;" text with an empty list.
        /// </summary>
        [System.Serializable]
        private class MetaData {
            public readonly string MetaHash;
            public readonly List<string> Files;

            public string FileName {
                get {
                    return MetaHash + ".meta";
                }
            }

            public MetaData() {
                MetaHash = "<NULL>";
                Files = new List<string>();
            }

            public MetaData(string metaHash, List<string> files) {
                MetaHash = metaHash;
                Files = files;
            }
        }

        /// <summary>
        /// Lists the local paths a lesson needs: the first activity's thumbnail for each activity
        /// set that has at least one activity, then the local path of each unique page spread. Sets
        /// with no activities add nothing; e.g. three sets (one empty) and four spreads give six
        /// paths.
        /// </summary>
        public static List<string> GetDependencies(LessonVO lesson) {
            List<string> toDownload = new List<string>();

            // Calculate what page spreads need to be downloaded
            List<PageSpreadVO> toDownloadSpreads = lesson.GetAllUniquePageSpreads();

            for(int i = 0; i < lesson.activitySets.Count; i++) {
                TORLAVAN.Model.Data.Content.ActivitySetVO activitySet = lesson.activitySets[i];

                if(activitySet.Activities.Count > 0) {
                    toDownload.Add(activitySet.Activities[0].LocalThumbnailPath);
                }
            }

            for(int i = 0; i < toDownloadSpreads.Count; i++) {
                toDownload.Add(toDownloadSpreads[i].LocalPath);
            }

            return toDownload;
        }

        /// <summary>
        /// Local paths still outstanding for this request. Entries are removed as each image is
        /// found, stored or fails, and an empty list is the completion signal.
        /// </summary>
        private List<string> imageDownloads = new List<string>();

        public ImageRequest(LessonVO lesson, Action<DownloadManagerError.DownloadErrorType> onError, Action onSuccess, Action<int> percentageUpdate, TORLAVAN.Model.Data.BackendRequest.FailureResponse responseType) {
            // Calculate what page spreads need to be downloaded
            List<PageSpreadVO> toDownloadSpreads = lesson.GetAllUniquePageSpreads();

            imageDownloads = GetDependencies(lesson);

            // With no dependencies, onSuccess runs here directly, before the constructor returns.
            // Both loops below then have nothing to walk, so no later removal would ever empty the
            // list.
            if(imageDownloads.Count == 0 && onSuccess != null) {
                onSuccess.Invoke();
            }

            // Thumbnails are started before pages, but both loops share the one list, so success
            // fires on the last completion from either loop, whatever the order.
            LoadThumbs(lesson, onError, onSuccess, percentageUpdate, responseType);
            LoadPages(toDownloadSpreads, onError, onSuccess, percentageUpdate, responseType);
        }

        /// <summary>
        /// Stops the downloads started by LoadThumbs and LoadPages, since each was registered with
        /// this instance as its context.
        /// </summary>
        public void Cancel() {
            WebServicesProxy.instance.Webservices.CancelDownloadsForContext(this);
        }

        /// <summary>
        /// Download thumbnails for this lesson.
        /// </summary>
        void LoadThumbs(LessonVO lesson, Action<DownloadManagerError.DownloadErrorType> onError, Action onSuccess, Action<int> percentageUpdate, TORLAVAN.Model.Data.BackendRequest.FailureResponse responseType) {
            // activitySet is declared inside the loop body, so each download delegate captures its
            // own set rather than the last one.
            for(int j = 0; j < lesson.activitySets.Count; j++) {
                var activitySet = lesson.activitySets[j];
                if(activitySet.Activities.Count > 0) {
                    string getImageDependency = activitySet.Activities[0].RemoteThumbnailPath;

                    // A cached image is struck off without a download; if that empties the list,
                    // onSuccess is queued rather than called directly.
                    if(RCFMetaDataCache.instance.DoesImageExist(activitySet.Activities[0].LocalThumbnailPath)) {
                        imageDownloads.Remove(activitySet.Activities[0].LocalThumbnailPath);
                        // if all images loaded, run onSuccess
                        if(imageDownloads.Count == 0 && onSuccess != null) {
                            MainThreadCallbackService.instance.SubscribeCallback(onSuccess);
                        }
                    } else {

                        // Thumbnail downloads report progress through percentageUpdate; the page
                        // downloads below pass null instead.
                        CdnProxy.instance.GetManagedDependencyStreaming(getImageDependency, percentageUpdate, delegate (DownloadManagerError.DownloadErrorType errorType) {
                            imageDownloads.Remove(activitySet.Activities[0].LocalThumbnailPath);
                            // onError is queued before the list is checked, so a failing last
                            // image yields both callbacks, error first.
                            MainThreadCallbackService.instance.SubscribeCallback(() => {
                                onError(errorType);
                            });

                            // if all images loaded, run onSuccess
                            if(imageDownloads.Count == 0 && onSuccess != null) {
                                MainThreadCallbackService.instance.SubscribeCallback(onSuccess);
                            }
                        }, delegate (string tempFile) {
                            string storePath = activitySet.Activities[0].LocalThumbnailPath;
                            imageDownloads.Remove(activitySet.Activities[0].LocalThumbnailPath);

                            // Any existing file at the store path is deleted before the temporary
                            // download is moved onto it.
                            FileSystemProxy.instance.Delete(storePath);
                            FileSystemProxy.instance.Move(tempFile, storePath, FileSystemProxy.ErrorResponse.ShowPopup);

                            // if all images loaded, run onSuccess
                            if(imageDownloads.Count == 0 && onSuccess != null) {
                                MainThreadCallbackService.instance.SubscribeCallback(onSuccess);
                            }
                        }, this, responseType, TORLAVAN.Model.Data.ErrorCode.None);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as LoadThumbs, applied to page spreads and keyed by each spread's local path.
        /// </summary>
        void LoadPages(List<PageSpreadVO> toDownloadSpreads, Action<DownloadManagerError.DownloadErrorType> onError, Action onSuccess, Action<int> percentageUpdate, TORLAVAN.Model.Data.BackendRequest.FailureResponse responseType) {
            for(int i = 0; i < toDownloadSpreads.Count; i++) {
                PageSpreadVO spread = toDownloadSpreads[i];

                if(RCFMetaDataCache.instance.DoesImageExist(spread.LocalPath)) {
                    imageDownloads.Remove(spread.LocalPath);
                    // if all images loaded, run onSuccess
                    if(imageDownloads.Count == 0 && onSuccess != null) {
                        MainThreadCallbackService.instance.SubscribeCallback(onSuccess);
                    }
                } else {
                    CdnProxy.instance.GetManagedDependencyStreaming(
                        spread.RemotePath,
                        null,
                        delegate (DownloadManagerError.DownloadErrorType errorType) {
                            // A failed page also leaves the outstanding list, and its onError
                            // is queued before any onSuccess, as a failed thumbnail does.
                            imageDownloads.Remove(spread.LocalPath);
                            MainThreadCallbackService.instance.SubscribeCallback(() => {
                                onError(errorType);
                            });

                            // if all images loaded, run onSuccess
                            if(imageDownloads.Count == 0 && onSuccess != null) {
                                MainThreadCallbackService.instance.SubscribeCallback(onSuccess);
                            }
                        },
                        delegate (string tempFile) {
                            imageDownloads.Remove(spread.LocalPath);

                            FileSystemProxy.instance.Delete(spread.LocalPath);
                            FileSystemProxy.instance.Move(tempFile, spread.LocalPath, FileSystemProxy.ErrorResponse.ShowPopup);

                            // if all images loaded, run onSuccess
                            if(imageDownloads.Count == 0 && onSuccess != null) {
                                MainThreadCallbackService.instance.SubscribeCallback(onSuccess);
                            }
                        },
                        this,
                        responseType,
                        TORLAVAN.Model.Data.ErrorCode.None
                    );
                }
            }
        }
    }
}
