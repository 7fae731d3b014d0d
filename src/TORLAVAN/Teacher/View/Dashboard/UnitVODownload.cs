using System;
using System.Collections.Generic;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using UnityEngine.Events;

namespace TORLAVAN.Teacher.View.Dashboard {
	/// <summary>
	/// Tracks one unit, its asset bundle, its unit images and every lesson download, combined into
	/// one progress value.
	/// </summary>
	public class UnitVODownload : IDownloadManager {
		public DownloadMode State { get; private set; }
		public bool Downloading { get; private set; }
		public bool ManualDownload { get; private set; }
		public float Progress { get; private set; }
		public long Size { get; private set; }
		
		private readonly UnitVO Unit;

		// Asset bundles, uses this version.
		private UnitPreloadVO AssetBundlePreload;
		private ContentGroupDownload AssetBundleDownload;

		// Download all lessons and content.
		private List<LessonVODownload> Lessons;

		// Invoked when all downloads are done! singleton per unit.
		public event Action<bool> DownloadComplete = (a) => { return; };
        // Event dispatcher.
        public event Action<DownloadManagerError.DownloadErrorType> DownloadFailed = (a) => { return;};

		public UnitVODownload( UnitVO unit )
		{
			this.Lessons = new List<LessonVODownload>();

			for (int i = 0; i < unit.lessons.Count; i++)
			{
				// Lesson downloads come from the proxy rather than being created here.
				this.Lessons.Add(UnitVODownloadProxy.instance.GetDownloadVO(unit.lessons[i]));
			}

			this.Unit = unit;

			// The lesson list and the preload must both exist before CalculateUnitSize, which
			// reads them.
			this.AssetBundlePreload = new UnitPreloadVO(unit);

			// Get the estimated unit size.
			this.CalculateUnitSize();
			
			// AssetBundleDownload is still null here, so the first status leaves the bundle out of
			// the average.
			this.UpdateStatus();
		}

		private void CalculateUnitSize()
		{
			// Get asset bundle size!
			long assetBundleBytes = ContentDownloadProxy.instance.GetBytesTotal(this.AssetBundlePreload, true);
			long rcfBundleBytes = 0L;

			for (int i = 0; i < this.Lessons.Count; i++)
			{
				rcfBundleBytes += this.Lessons[i].Size;
			}

			// For example, a 400-byte bundle plus lessons of 100 and 150 bytes gives 650.
			Size = assetBundleBytes + rcfBundleBytes;
		}

		/// <summary>
		/// Requires AssetBundleDownload to be set, because it is dereferenced directly.
		/// </summary>
		private void RemoveListeners()
		{
			// Remove all!
			this.AssetBundleDownload.EventComplete.RemoveListener(this.HandleDownloadComplete);
			this.AssetBundleDownload.EventStart.RemoveListener(this.HandleDownloadStart);
			this.AssetBundleDownload.EventFailed.RemoveListener(this.HandleDownloadFailed);
		}

		// Called when download is complete!
		private void HandleDownloadComplete(ContentGroupDownload sender)
		{
			if (sender == this.AssetBundleDownload)
			{
                this.RemoveListeners();

				// Update status.
				this.UpdateStatus();

				// Lessons may already be finished, or there may be none.
				bool lessonsDone = true;
				for (int i = 0; i < this.Lessons.Count; i++)
				{
					if (this.Lessons[i].Progress < 1) { lessonsDone = false; }
				}

				if (lessonsDone && this.Downloading)
				{
					this.Done();
				}
			}
		}

        // Called when download has failed!
        private void HandleDownloadFailed(ContentGroupDownload sender)
        {
            if (sender == this.AssetBundleDownload)
            {
                // Every bundle failure is reported as NoInternet.
                DownloadFailed(DownloadManagerError.DownloadErrorType.NoInternet);
            }
        }

		// Download all content in lessons.
		private void HandleDownloadStart(ContentGroupDownload sender)
		{
            // Lessons start only once the bundle download starts, and that needs UpdateDownload to
            // have attached this listener.
            this.UpdateStatus();

			// First download of a Unit Preload causes it to be stored in the AssetBundleDownload.
			if (sender == this.AssetBundleDownload)
			{
				// Bundle downloaded!
				int count = 0;

				// Listen to each individual rcf download.
				Action<bool> lessonDone = (a) => {
					// Done fires here on the lesson completion that brings the count to
					// Lessons.Count while the bundle is already complete.
					count++;

					// Download done!
					if (count == this.Lessons.Count && AssetBundleDownload.Complete && this.Downloading)
					{
						this.Done();
					}
				};

				// Run with the lesson downloads!
				for (int i = 0; i < this.Lessons.Count; i++)
				{
					this.Lessons[i].DownloadComplete += lessonDone;
					this.Lessons[i].Start();
				}
			}
		}

		private void Done()
		{
			// Remove listeners - we're done!
			this.RemoveListeners();

			this.Downloading = false;
			this.UpdateStatus();
			this.DownloadComplete(true);
		}

		#region IDownloadManager implementation

		/// <summary>
		/// Averages lesson, bundle and unit-image progress over the parts still tracked. For
		/// example, lessons at 0.5 and 1.0 average 0.75; with the bundle at 0.4 and images at 1,
		/// progress is (0.75 + 0.4 + 1) / 3 ≈ 0.72.
		/// </summary>
		public float UpdateStatus()
		{
			// Find number of features we need to track to be complete
			// One more for image pack & asset bundle
			float requested = 3;
			// With no lessons the divisor drops and this term stays 0.
			float currentLessonProgress = 0;
			float currentAssetBundleProgress = 0;
			float currentImageProgress = 0;
			
			// Buffer of zero lessons.
			if(this.Lessons.Count == 0) { requested--; }
			else
			{
				// Find progress over all lesson downloads.
				for (int i = 0; i < this.Lessons.Count; i++)
				{
					currentLessonProgress += this.Lessons[i].Progress;
				}

				currentLessonProgress /= this.Lessons.Count;
			}

			// Check asset bundle not downloaded.
			if(this.AssetBundleDownload == null || ContentDownloadProxy.instance.IsDownloaded(this.AssetBundlePreload, true) || float.IsNaN(this.AssetBundleDownload.progress))
			{
				// Asset bundle already downloaded!
				requested--;
			}
			else
			{
				// The bundle counts only while a download object exists, is unfinished and reports
				// a real number.
				currentAssetBundleProgress += this.AssetBundleDownload.progress;
			}

			// Get image download progress.
			currentImageProgress = RCFProxy.instance.GetStatus(this.Unit);

			// Calculate comprehensive progress.
			this.Progress = (currentLessonProgress + currentAssetBundleProgress + currentImageProgress) / requested;

			// Set correct mode
			if (this.Progress <= 0 && !this.Downloading)
			{
				this.State = DownloadMode.NeedsDownload;
			}
			else if (this.Progress >= 1)
			{
				// Done!
				this.State = DownloadMode.Complete;
			}
			else if (this.Progress > 0 && !this.ManualDownload)
			{
				// So we don't continue to download content after a manual pause.
				this.State = DownloadMode.NeedsDownload;
			}
			else
			{
				// Downloading all set.
				this.State = this.Downloading ? DownloadMode.Downloading : DownloadMode.Paused;
			}

			return this.Progress;
		}

		public void UpdateDownload()
		{
			// Add the content group data if we can.
			if (ContentDownloadProxy.instance.IsEnabled)
			{
				// Check if there's an on-going download.
				ContentGroupDownload DownloadVO = ContentDownloadProxy.instance.GetDownload(this.AssetBundlePreload);

				// Download the content if it's not null.
				if (DownloadVO != null)
				{
					// Listeners attach only to a download the proxy already has. With downloads
					// disabled or none found, nothing changes.
					this.AssetBundleDownload = DownloadVO;

					// Map to complete function.
					this.AssetBundleDownload.EventComplete.AddListener(this.HandleDownloadComplete);
					this.AssetBundleDownload.EventFailed.AddListener(this.HandleDownloadFailed);
					this.AssetBundleDownload.EventStart.AddListener(this.HandleDownloadStart);

					// Update download size.
					this.UpdateStatus();
				}
			}
		}

		/// <summary>
		/// Listeners are removed first, so this unit stops reacting to the bundle download it then
		/// deletes. Each lesson is paused as well.
		/// </summary>
		public void Pause()
		{
			// Stop downloading current flag.
			if (this.Downloading)
			{
				// Remove all listeners.
				if (this.AssetBundleDownload != null)
				{
					this.RemoveListeners();
				}

				// Mark downloading complete.
				this.Downloading = false;

				// cancel pending downloads.
				ContentDownloadProxy.instance.Delete(this.AssetBundlePreload);

				// Cancel pending downloads.
				for (int i = 0; i < this.Lessons.Count; i++)
				{
					this.Lessons[i].Pause();
				}

				// Update dl status.
				this.UpdateStatus();
			}
		}

		public void Delete()
		{
			// Mark as done.
			this.Downloading = false;

			// Remove all assets present!
			ContentDownloadProxy.instance.Delete(this.AssetBundlePreload);
			// Cleared so UpdateStatus leaves the deleted bundle out of the average.
			AssetBundleDownload = null;

			// Remove unit asset images.
			RCFProxy.instance.Delete(this.Unit);

			// Remove all RCFs
			for (int i = 0; i < this.Lessons.Count; i++)
			{
				this.Lessons[i].Delete();
			}

			// Update
			this.UpdateStatus();
		}

		/// <summary>
		/// Only asks the proxy to download. UpdateDownload must then pick up that download before
		/// the lessons start.
		/// </summary>
		public void Start()
		{
			// Mark download as manually initiated
			this.ManualDownload = true;

			// Set downloading to true
			if(!this.Downloading)
			{
				// Downloading unit content now!
				this.Downloading = true;

				// Begin download via coroutine service
				ContentDownloadProxy.instance.Download<UnitDownloadVO>(this.AssetBundlePreload, false, false);
			}
		}

		#endregion IDownloadManager implementation
	}
}
