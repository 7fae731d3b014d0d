/*
 * Serves browser requests for RCF pages from local files. Each URL is stripped of its query and
 * host prefix, then resolved against the content folder, or against the cache folder for the
 * player and its shared style files. The file is then sent back for the request id.
 */
using Analytics;
using System;
using System.IO;
using UnityEngine.SceneManagement;
using ZenFulcrum.v3.EmbeddedBrowser;

namespace TORLAVAN.RCF
{
  public class RCFWebResources : WebResources
    {
        private enum PathType
        {
            CACHE,
            CONTENT
        }

        string basePath;
        string baseCachePath;

        private Action<string> _OnFailedToLoadResource;

        public RCFWebResources(string baseContentPath, string baseCachePath, Action<string> OnFailedToLoadResource = null)
        {
            basePath = baseContentPath;
            this.baseCachePath = baseCachePath;
            _OnFailedToLoadResource = OnFailedToLoadResource;
            // Only the content path loses a trailing slash, and only one; baseContentPath must be
            // non-empty.
            if (basePath[basePath.Length - 1] == '/')
            {
                basePath = basePath.Substring(0, basePath.Length - 1);
            }
        }

        public void Destroy()
        {
            _OnFailedToLoadResource = null;
        }

        string GetPath(string path)
        {
            PathType pathType = PathType.CONTENT;
            int qmIdx = path.IndexOf('?');
            if (qmIdx > -1)
            {
                path = path.Substring(0, qmIdx);
            }

            path = path.Replace("https://game.local/", "");
            if (path.Contains("libcss.json")
                || path.Contains("actcss.json")
                || path.Contains("RCFPlayer/"))
            {
                pathType = PathType.CACHE;
            }

            var currentBasePath = basePath;
            if (pathType == PathType.CACHE)
            {
                currentBasePath = baseCachePath;
            }

            path = path[0] == '/' ? currentBasePath + path : currentBasePath + '/' + path;

            return path;
        }

        public override void HandleRequest(int id, string url)
        {
            var path = GetPath(url);

            SendFile(id, new FileInfo(path), false);
        }
      
        void OnErrorEvent(string path)
        {
            // Runs the failure callback and the data corruption popup on the main thread; the
            // callback must have been supplied and not cleared by Destroy.
            MainThreadCallbackService.instance.SubscribeCallback(() =>
            {
                _OnFailedToLoadResource(path);
                ErrorPopupProxy.instance.OnDataCorruption(path);
            });
        }
    }
}
