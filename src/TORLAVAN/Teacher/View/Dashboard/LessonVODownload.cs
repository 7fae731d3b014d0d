using System;
using System.Collections.Generic;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;

namespace TORLAVAN.Teacher.View.Dashboard
{
	/// <summary>
	/// Tracks one lesson's activity data and images as a single download, with progress from 0 to
	/// 1.
	/// </summary>
	public class LessonVODownload : IDownloadManager
	{
		public DownloadMode State { get; private set; }
		public bool Downloading { get; private set; }
		public bool ManualDownload { get; private set; }
		public float Progress { get; private set; }
		public long Size { get; private set; }
		public bool Complete { get; private set; }

		// Event dispatcher
		public event Action<bool> DownloadComplete = (a) => { return; };

		// Event dispatcher.
		public event Action<DownloadManagerError.DownloadErrorType> DownloadFailed = (a) => { return; };

		// ActivitySet downloads by their name
		private readonly List<RCFContent> RcfDependencies;
		// Parent lesson
		private readonly LessonVO Lesson;

		// Current request data for RCFs.
		private TORLAVAN.RCF.RCFDataRequest currentRCFDataRequest;
		// Current request data for images.
		private ImageRequest currentImageRequest;

		public LessonVODownload(LessonVO lesson)
		{
			this.RcfDependencies = RCFProxy.instance.GetUniqueDependencies(lesson.activitySets);
			this.Lesson = lesson;

			// Size has to exist before the first status update.
			this.CalculateLessonSize();
			this.UpdateStatus();
		}

		/// <summary>
		/// Counts only the RCF file sizes, not the lesson images.
		/// </summary>
		private void CalculateLessonSize()
		{
			long size = 0L;

			for (int i = 0; i < this.RcfDependencies.Count; i++)
			{
				size += this.RcfDependencies[i].FileSize;
			}

			Size = size;
		}

		// Mark download done! Invoke signals.
		private void Done()
		{
			this.currentRCFDataRequest = null;
			this.Downloading = false;

			this.UpdateStatus();
			this.DownloadComplete(true);
		}

		#region IDownloadManager implementation

		/// <summary>
		/// Averages RCF and image progress over the parts still requested. With no RCF
		/// dependencies, isDone then depends on the images alone.
		/// </summary>
		public float UpdateStatus()
		{
			// Find number of features we need to track to be complete
			float requested = 2;
			// Current downloaded progress.
			float rcfProgress = 0;
			// Done state?
			bool isDone = false;

            // Buffer zero count features.
            if (this.RcfDependencies.Count == 0)
            {
                // With no dependencies the divisor drops to 1.
                requested--;
                isDone = true;
            }
            else
            {
                // Get rcf progress.
                rcfProgress = RCFProxy.instance.GetStatus(this.RcfDependencies);
                isDone = rcfProgress == 1;
            }

			float imageProgress = RCFProxy.instance.GetImageStatus(this.Lesson);
            
            //Until every image has been downloaded we are not done.
            if(imageProgress != 1)
            {
                isDone = false;
            }

			// isDone forces exactly 1. Otherwise, for example, RCF 0.5 and images 1 give (0.5 + 1)
			// / 2 = 0.75.
			this.Progress = isDone ? 1 : (rcfProgress + imageProgress) / requested;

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
				// Downloading or paused.
				this.State = this.Downloading ? DownloadMode.Downloading : DownloadMode.Paused;
			}

			return this.Progress;
		}

		public void UpdateDownload()
		{
			// Get status on all dependencies
			this.UpdateStatus();
		}

		/// <summary>
		/// Does nothing unless a download is running.
		/// </summary>
		public void Pause()
		{
			// Stop downloading current flag.
			if (this.Downloading)
			{
				// Mark downloading complete.
				this.Downloading = false;
				// cancel pending downloads.
				if(this.currentRCFDataRequest != null) { this.currentRCFDataRequest.Cancel(); }
				// Stop image downloads.
				if (this.currentImageRequest != null) { this.currentImageRequest.Cancel(); }

				this.currentRCFDataRequest = null;

				// Update dl status.
				this.UpdateStatus();
			}
		}

		/// <summary>
		/// Deletes the lesson content, then its RCFs by lesson id, then recomputes the state.
		/// </summary>
		public void Delete()
		{
			// Mark as done.
			this.Downloading = false;

            // Remove lesson content.
            RCFProxy.instance.Delete(this.Lesson);

            // Remove all RCFs
            RCFProxy.instance.Delete(this.RcfDependencies, this.Lesson.lessonID);

			// Update
			this.UpdateStatus();
		}

		public void Start()
		{
			// Mark as manually downloading
			this.ManualDownload = true;

			// Prevent reset if already downloading.
			if(!this.Downloading)
			{
				// Downloading all lesson content.
				this.Downloading = true;
				// Update status.
				this.UpdateStatus();

				// Lesson images and activity data each report once; both together mark the lesson done.
				int count = 0;
				// Counts both callbacks, and Done runs on the second whichever order they arrive
				// in.
				Action done = () =>
				{
					count++;

					if (count == 2)
					{
						this.Done();
					}
				};

                this.currentImageRequest = RCFProxy.instance.EnsureLessonDependencies
                (
                    this.Lesson,
                    a  =>
                    {
                        // Image failures are reported but do not count towards the two callbacks.
                        DownloadFailed(a);
                    },
                    null,
                    done,
                    BackendRequest.FailureResponse.BlockNoPopup
                );

                this.currentRCFDataRequest = RCFProxy.instance.EnsureActivityDataIsPresent
                (
                    this.Lesson.lessonID,  // Level identifier.
                    this.RcfDependencies,  // Dependency RCFs.
                    null,                  // Do not track progress on lesson activities.
                    (errorType) =>
                    {
                        // A failed activity-data request still counts towards the two, so Done and
                        // DownloadComplete(true) can fire before DownloadFailed is raised.
                        done();
                        this.DownloadFailed(errorType);
                    },
                    () =>
                    {
                        // Stories done!
                        done();
                    },
                    BackendRequest.FailureResponse.BlockNoPopup
                );
			}
		}

		#endregion IDownloadManager implementation
	}
}
