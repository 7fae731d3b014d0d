using System;

namespace TORLAVAN.Teacher.View.Dashboard
{
    /// <summary>
    /// One download of content that the dashboard can start, pause and delete.
    /// </summary>
    public interface IDownloadManager
    {
        DownloadMode State { get; }
        bool Downloading { get; }
        /// <summary>
        /// Progress from 0 to 1.
        /// </summary>
        float Progress { get; }
        /// <summary>
        /// Size in bytes.
        /// </summary>
        long Size { get; }

        event Action<DownloadManagerError.DownloadErrorType> DownloadFailed;

        /// <summary>
        /// Recomputes Progress and State and returns the progress.
        /// </summary>
        float UpdateStatus();
        void UpdateDownload();
        void Start();
        void Pause();
        void Delete();
    }
}
