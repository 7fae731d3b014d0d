/*
 * Tracks one pass of downloading a content group's asset bundles, for preview screens and loading
 * bars. Start takes a list of downloaders, removes null entries, and adds up the remote sizes. The
 * caller then pulls downloaders one at a time with GetNextDownloader, which moves each into
 * current. The caller ends the pass with Finish, or interrupts it with Stop, and each of these
 * steps raises its UnityEvent. Progress is worked out from how many downloaders are left plus the
 * fraction done of the current one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TORLAVAN.Model.Data
{
	/// <summary>Load unit data - does not actually load the unit. Used for the preview screen and loading bars.</summary>
	public class ContentGroupDownload
	{
		public readonly IContentGroup data;

		public readonly bool IsAutoDownload;
		
		public AssetBundleDownloader current { get; private set; }
		
		/// <summary>
		/// This is the list passed to Start itself, not a copy, so GetNextDownloader shrinks the
		/// caller's list as it takes items.
		/// </summary>
		protected List<AssetBundleDownloader> _downloads;

		public bool Started { get; private set; }
		public bool Success { get; private set; }
		public bool Complete { get; private set; }

		public DownloadGroupEvent EventStart;
		public DownloadGroupEvent EventComplete;
		public DownloadGroupEvent EventFailed;
		public DownloadGroupEvent EventStopped;

		/// <summary>
		/// Count after null entries were removed; this is the denominator used by progress.
		/// </summary>
		protected int _totalDownloads;

		public long bytesTotal { get; private set; }

		/// <summary>
		/// Adds up remoteFileSize for every entry; a null entry would throw here, unlike Start,
		/// which removes nulls.
		/// </summary>
		public static long GetTotalSizeRemote(List<AssetBundleDownloader> assets){
			var counter = 0L;
			foreach(var a in assets)
				counter += a.remoteFileSize;
			return counter;
		}

		public ContentGroupDownload(IContentGroup data, bool isAutoDownload) {
			IsAutoDownload = isAutoDownload;
			this.data = data;
			Started = false;
			Complete = false;
			Success = false;	            
			EventStart = new DownloadGroupEvent ();
			EventComplete = new DownloadGroupEvent ();
			EventFailed = new DownloadGroupEvent ();
			EventStopped = new DownloadGroupEvent ();
		}

		/// <summary>
		/// Example: with 4 downloads in total, 2 still queued and current at 0.5, remaining is 3,
		/// so progress is (4 - 3 + 0.5) / 4 = 0.375. A failed or unstarted pass reports 0.
		/// </summary>
		public float progress {
			get {
				if (Complete && !Success) {
					return 0f;
				}
				if (_downloads == null || !Started) {
					return 0f;
				}
				var remaining = _downloads.Count;
				var portionOfCurrent = 0f;

				if (current != null) {
					remaining += 1; // For the current item
					portionOfCurrent = current.progress;
				}

				return (_totalDownloads - remaining + portionOfCurrent) / _totalDownloads;
			}
		}

		public void Start(List<AssetBundleDownloader> assets){
			Started = true;
			Complete = false;
			Success = false;
			current = null;
			bytesTotal = 0L;

			// The loop walks backwards so that RemoveAt does not shift the entries that are still
			// to be checked.
			for (int i = assets.Count - 1; i >= 0; i--) {
				var a = assets [i];
				if (a != null)
					bytesTotal += a.remoteFileSize;
				else
					assets.RemoveAt (i);
			}
			_downloads = assets;
			_totalDownloads = assets.Count;
			
            if (EventStart != null) {
                EventStart.Invoke(this);
            }

		}
		/// <summary>
		/// Clears current and raises EventComplete or EventFailed depending on the flag; the
		/// remaining queue is left as it is.
		/// </summary>
		public void Finish(bool successful = true){
			Success = successful;
			Complete = true;
			current = null;
			if (successful) {
                if (EventComplete != null) {
                    EventComplete.Invoke(this);
                }
			} else {
			    if (EventFailed != null) {
			        EventFailed.Invoke(this);
			    }
			}
		}

		/// <summary>
		/// Unlike Finish, this leaves Complete false and resets Started. GetNextDownloader then
		/// returns null until Start runs again.
		/// </summary>
		public void Stop(){
			if (current != null)
				current.Stop ();
			Success = false; //Can't be successful when interrupted
			Complete = false;
			current = null;
			Started = false;
            if (EventStopped != null) {
                EventStopped.Invoke(this);
            }
		}

		public void ClearListeners(){
			EventStart.RemoveAllListeners ();
			EventComplete.RemoveAllListeners ();
			EventFailed.RemoveAllListeners ();
			EventStopped.RemoveAllListeners ();
		}

		/// <summary>
		/// Takes from the front, so downloads run in list order. Before Start, the Started check
		/// stops _downloads from being read while it is still null.
		/// </summary>
		public AssetBundleDownloader GetNextDownloader(){
			if (Started && _downloads.Count > 0) {
				var result = _downloads [0];
				_downloads.RemoveAt (0);
				current = result;
				return result;
			}
			return null;
		}

		/// <summary>
		/// A concrete, non-generic subclass so that Unity can serialize the event, which it can't
		/// do for UnityEvent&lt;T&gt; directly.
		/// </summary>
		[Serializable]
		public class DownloadGroupEvent : UnityEvent<ContentGroupDownload>
		{
			
		}
	}
}
