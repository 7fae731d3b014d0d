/*
 * Tracks one asset bundle: its local file under the content store, its stored hash, a reference
 * count, and the state of an optional download. There are three constructors: an already-stored
 * placeholder, a record to download with a known remote size, and a decoder for the
 * comma-separated form written by Encode. Download is a coroutine that streams the file to a temp
 * file, then replaces the local file at localPath, updating progress, IsDone and error along the
 * way. Stop marks the object done with the cancel message and cancels its web requests. Equality
 * and hashing use only assetBundleName, so sets and dictionaries treat two downloaders for the
 * same bundle as one.
 */
using System;
using System.Collections;
using System.Net;
using TORLAVAN.Model.Services;
using UnityEngine;

namespace TORLAVAN.Model.Data
{
	/// <summary>
	/// Interface for communication with <see cref="AssetBundleLoader"/> to load bundles
	/// </summary>
	public class AssetBundleDownloader {
		public const string CANCELED = "Download canceled";

		/// <summary>
		/// Raw download fraction from 0 to 1; the progress property overrides it with 1 once the
		/// download succeeds or the bundle is of type Stored.
		/// </summary>
		private float _progress = 0f;

		public int referenceCount { get; set; }
		public AssetBundleDownloadType type { get; private set; }
		public string assetBundleName { get; set; }
		public string assetHash { get; private set; }
		public string localPath { get; private set; }
		public long remoteFileSize { get; private set; }
		public long localFileSize { get; private set; }
		bool stopped;
		BaseWebFrontEndServiceProxy.RequestTracker currentRequestTracker;

		public bool IsDone { get; private set; }

		/// <summary>
		/// Requires both IsDone and an empty error, so a stopped download, whose error is CANCELED,
		/// never counts as a success.
		/// </summary>
		public bool Success {
			get{ return IsDone && string.IsNullOrEmpty(error); }
		}

		public string error{ get; private set; }

		public float progress { 
			get{
				if(Success || type == AssetBundleDownloadType.Stored)
					return 1f;

				return _progress;
			}
		}

		public AssetBundleDownloader(){
			type = AssetBundleDownloadType.Stored;
			localFileSize = 0;
			remoteFileSize = 0;
			referenceCount = 0;
			_progress = 1f;
		}

		public AssetBundleDownloader(string assetBundleName, AssetBundleDownloadType type, long fileSize){
			this.type = type;
			this.remoteFileSize = fileSize;
			this.referenceCount = 0;
			this._progress = 0f;

			SetAssetBundleName (assetBundleName);
		}

		/// <summary>
		/// Decodes Encode output. For example, "a.bundle,ab12,3" gives the name "a.bundle", the
		/// hash "ab12" and a reference count of 3. A two-field string gives a count of 0. At least
		/// two fields are required, and a non-numeric third field makes int.Parse throw.
		/// </summary>
		public AssetBundleDownloader(string data){
			type = AssetBundleDownloadType.Stored;
			localFileSize = 0;
			remoteFileSize = 0;
			referenceCount = 0;
			_progress = 1f;

			var rawList = data.Split (',');

			SetAssetBundleName (rawList [0]);

			assetHash = rawList [1];

			referenceCount = rawList.Length > 2 ? int.Parse(rawList[2]) : 0;
		}

		public override string ToString ()
		{
			return string.Format ("{0}", progress);
		}

		/// <summary>
		/// Also recomputes localPath from the content store path and reads the current size of that
		/// file, so rename and size always stay in step.
		/// </summary>
		public void SetAssetBundleName(string assetBundleName){
			this.assetBundleName = assetBundleName;
			localPath = ContentDownloadProxy.instance.assetStorePath + assetBundleName;
			localFileSize = FileSystemProxy.instance.FileSize (localPath);
		}

		/// <summary>
		/// Returns the record to the Download type with zero sizes, zero references and zero
		/// progress; name, path and hash are kept.
		/// </summary>
		public void Delete(){
			type = AssetBundleDownloadType.Download;
			localFileSize = 0;
			remoteFileSize = 0;
			referenceCount = 0;
			_progress = 0f;
		}

		/// <summary>
		/// The stopped flag makes a completion callback that arrives later skip moving the file and
		/// skip changing IsDone or progress. Both the context-based cancel and the current request
		/// tracker are cancelled.
		/// </summary>
		public void Stop(){
			stopped = true;
			IsDone = true;
			error = CANCELED;
			_progress = 0f;

			WebServicesProxy.instance.Webservices.CancelDownloadsForContext (this);

			if(currentRequestTracker!=null)
				currentRequestTracker.Cancel ();
		}

		/// <summary>
		/// Clears the previous state first, so a stopped or failed downloader can be started again.
		/// </summary>
		public IEnumerator Download(string rootFolder){
			stopped = false;
			error = null;
			IsDone = false;
			_progress = 0f;
			var remoteURL = AssetBundleUtils.DownloadPath (rootFolder) + assetBundleName;

			yield return BaseWebFrontEndServiceProxy.WaitForServerCallback ((tracker) => {
				currentRequestTracker = tracker;
				CdnProxy.instance.GetManagedDependencyStreaming(remoteURL,(percentage)=>{
					// The CDN reports whole percentages, for example 45 becomes 0.45.
					_progress = (float)percentage/100f;
				},(error)=>{
					IsDone = true;
					this.error = "Complete failure";

					Debug.LogWarningFormat("<color=red>[AssetBundleDownloader] Failed to load : {0}, {1}</color>",error, remoteURL);

					tracker.Finish(HttpStatusCode.NotFound);
				},(tempFile)=>{
					Debug.Log("Download finished for: "+assetBundleName);

					// After Stop, the temp file is not moved, but the tracker is still finished
					// with OK so the wait ends.
					if (!stopped) {
						if(FileSystemProxy.instance.IsFileLocked(localPath)){
							Debug.LogError("File is locked: "+localPath);
							error = "File is locked";
						}else{
							// The old local file is deleted before the temp file is moved onto
							// localPath.
							FileSystemProxy.instance.Delete(localPath);
							FileSystemProxy.instance.Move(tempFile,localPath,FileSystemProxy.ErrorResponse.ShowPopup); //ErrorResponse.CheckToolsLogError doesn't work here since GameObjects can't be instantiated on a background thread
							error = null;
						}

						// Runs in the locked-file case too, so progress reaches 1 and IsDone is
						// set. Success stays false there because error holds "File is locked".
						_progress = 1f;
						IsDone = true;
					}

					tracker.Finish(HttpStatusCode.OK);
				},this,BackendRequest.FailureResponse.Block,ErrorCode.AssetBundle);
			});
		}

		/// <summary>
		/// Marks the bundle as stored with its hash, after which progress reports 1 whatever
		/// _progress holds.
		/// </summary>
		public void SetComplete(string hash){
			type = AssetBundleDownloadType.Stored;
			assetHash = hash;

		}

		/// <summary>
		/// Hash and Equals both depend only on assetBundleName, which must be non-null before
		/// hashing.
		/// </summary>
		public override int GetHashCode ()
		{
			return assetBundleName.GetHashCode ();
		}

		public override bool Equals (object obj)
		{
			var downloader = obj as AssetBundleDownloader;
			return downloader != null && downloader.assetBundleName == assetBundleName;
		}

		/// <summary>
		/// Writes the name, hash and reference count separated by commas, the format the string
		/// constructor reads back.
		/// </summary>
		public string Encode ()
		{
			return assetBundleName + "," + assetHash + "," + referenceCount;
		}
	}
}
