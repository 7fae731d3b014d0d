/*
 * Base class for dashboard rows that show and control one IDownloadManager. Setup binds the row's
 * icon buttons and failure handler, then Update refreshes status at most once every 15 frames per
 * row. Each refresh shows one of four icons and calls the UpdateProgress() hook so subclasses can
 * sync their own visuals. Download, pause and delete presses go to the manager, with delete first
 * opening a confirmation popup. In USB mode all four icons are hidden and no refresh ever runs.
 */
using TORLAVAN.Core;
using TORLAVAN.Model;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public abstract class ComponentDownloadBase : MonoBehaviour
    {
        [SerializeField]
        private GameObject downloadedIcon = default(GameObject);
        [SerializeField]
        private GameObject inProgressIcon = default(GameObject);
        [SerializeField]
        private GameObject notDownloadedIcon = default(GameObject);
        [SerializeField]
        private GameObject noInternetIcon = default(GameObject);
        [SerializeField]
        private GameObject deletePopupPrefab = default(GameObject);
        [SerializeField]
        private Image progressBar = default(Image);

        /// <summary>
        /// Assigned by Setup; outside USB mode the throttled refresh dereferences it, so Setup must
        /// run before that refresh first fires.
        /// </summary>
        protected IDownloadManager download;
        private Button downloadButton;
        private Button pauseButton;
        private Button deleteButton;
        private Button noInternetButton;
        private RectTransform spawnRoot;
        /// <summary>
        /// Rows are spread over 15 frame buckets. A row with index 17 gets bucket 2 and refreshes
        /// only on frames where Time.frameCount % 15 == 2, so a long list doesn't poll every row
        /// each frame.
        /// </summary>
        private const int FRAME_BUCKETS = 15;
        private int frameDistributionNumber;
        
        /// <summary>
        /// Set when a download fails for lack of connectivity and cleared only by Setup or
        /// Download(). While it is set and the download isn't complete, the no-internet icon takes
        /// priority over the other two.
        /// </summary>
        private bool showNoInternetIcon;

        /// <summary>
        /// Starts with an empty handler so Invoke never meets a null delegate; it is raised for
        /// every failure, before the connectivity check.
        /// </summary>
        public event System.Action<DownloadManagerError.DownloadErrorType> DownloadFailed = (DownloadManagerError.DownloadErrorType a) => { };

        /// <summary>
        /// Listeners and the DownloadFailed handler replace earlier ones, so pooled items can call
        /// this again.
        /// </summary>
        public void Setup(RectTransform spawnRoot, IDownloadManager download, int index)
        {
            // Detach from the previous manager first, so a recycled row stops reacting to the old
            // download's failures.
            if (this.download != null)
            {
                this.download.DownloadFailed -= OnDownloadFailed;
            }
            this.download = download;
            this.spawnRoot = spawnRoot;

            showNoInternetIcon = false;
            frameDistributionNumber = index % FRAME_BUCKETS;

            downloadButton = notDownloadedIcon.GetComponent<Button>();
            pauseButton = inProgressIcon.GetComponent<Button>();
            deleteButton = downloadedIcon.GetComponent<Button>();
            noInternetButton = noInternetIcon.GetComponent<Button>();

            // Each RemoveListener before AddListener keeps repeated Setup calls from stacking
            // duplicate handlers.
            downloadButton.onClick.RemoveListener(OnDownloadPressed);
            downloadButton.onClick.AddListener(OnDownloadPressed);
            noInternetButton.onClick.RemoveListener(OnDownloadPressed);
            noInternetButton.onClick.AddListener(OnDownloadPressed);
            pauseButton.onClick.RemoveListener(OnPausePressed);
            pauseButton.onClick.AddListener(OnPausePressed);
            deleteButton.onClick.RemoveListener(OnDeletePressed);
            deleteButton.onClick.AddListener(OnDeletePressed);
            download.DownloadFailed += OnDownloadFailed;
            // Forced refresh so the icons are correct immediately instead of waiting for this
            // row's frame bucket.
            UpdateProgress(true);

            // In USB mode UpdateProgress returned early, so these lines hide all four icons;
            // otherwise each icon keeps the state the forced refresh gave it.
            downloadedIcon.SetActive(downloadedIcon.activeSelf && !USBManager.IsUSBEnabled);
            inProgressIcon.SetActive(inProgressIcon.activeSelf && !USBManager.IsUSBEnabled);
            notDownloadedIcon.SetActive(notDownloadedIcon.activeSelf && !USBManager.IsUSBEnabled);
            noInternetIcon.SetActive(noInternetIcon.activeSelf && !USBManager.IsUSBEnabled);
        }

        protected void Update()
        {
            UpdateProgress(false);
        }

        /// <summary>
        /// Deletes without confirmation and then has the manager update itself; the popup's confirm
        /// path also ends here.
        /// </summary>
        public void DeleteImmediately()
        {
            download.Delete();
            download.UpdateDownload();
        }

        public void Download()
        {
            // Clearing the flag first lets a retry show progress or the not-downloaded icon
            // instead of the stale offline icon.
            showNoInternetIcon = false;
            download.Start();
            download.UpdateDownload();
        }

        public void DeletePopupConfirm()
        {
            // The popup is created under the downloaded icon, offset 18 units below it, then moved
            // to spawnRoot keeping its world position, so it appears by the icon but lives outside
            // this row's hierarchy.
            GameObject popup = Instantiate(deletePopupPrefab, downloadedIcon.transform);
            popup.transform.localPosition = new Vector2(0, -18);
            popup.transform.SetParent(spawnRoot, true);
            DeletePopup deletePopup = popup.GetComponentInChildren<DeletePopup>();
            deletePopup.Initialize(download.Size);
            // Confirming goes through DeleteClickConfirm, which logs the analytics click before
            // deleting.
            deletePopup.OnDeleteContentPressed += DeleteClickConfirm;
        }

        private void OnDownloadFailed(DownloadManagerError.DownloadErrorType errorType)
        {
            DownloadFailed.Invoke(errorType);

            // Only these two error types switch the row to the no-internet icon; any other failure
            // only reaches DownloadFailed listeners.
            if (errorType == DownloadManagerError.DownloadErrorType.NoInternet || errorType == DownloadManagerError.DownloadErrorType.NoServerConnection)
            {
                showNoInternetIcon = true;
            }
        }

        protected void OnDownloadPressed()
        {
            // Ignored while already downloading, so a repeated tap neither restarts the download
            // nor logs a second analytics click.
            if (download.State != DownloadMode.Downloading)
            {
                // Exact runtime-type checks, so a further subclass of these types logs no click.
                if (GetType() == typeof(ComponentLevelPlan))
                {
                    Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Download Level");
                }
                else if (GetType() == typeof(ComponentLessonPlanUnit))
                {
                    Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Download Unit");
                }
                else if (GetType() == typeof(ComponentLessonPlan))
                {
                    Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Download Lesson");
                }

                Download();
            }
        }

        protected void OnPausePressed()
        {
            // Toggle: pause a running download, otherwise start or resume it, then ask the manager
            // to update.
            if (download.State == DownloadMode.Downloading)
            {
                download.Pause();
            }
            else
            {
                download.Start();
            }

            download.UpdateDownload();
        }

        protected void OnDeletePressed()
        {
            DeletePopupConfirm();
        }

        /// <summary>
        /// Hook for subclasses, called after the icons are refreshed, on the same throttled
        /// schedule, and never in USB mode.
        /// </summary>
        virtual protected void UpdateProgress()
        {
            
        }

        private void DeleteClickConfirm()
        {
            if (GetType() == typeof(ComponentLevelPlan))
            {
                Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Delete Level");
            }
            else if (GetType() == typeof(ComponentLessonPlanUnit))
            {
                Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Delete Unit");
            }
            else if (GetType() == typeof(ComponentLessonPlan))
            {
                Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Delete Lesson");
            }
            DeleteImmediately();
        }

        private void UpdateProgress(bool force)
        {
            if (USBManager.IsUSBEnabled)
            {
                return;
            }

            // Forced calls skip the throttle; otherwise only frames matching this row's bucket do
            // any work.
            if (force || Time.frameCount % FRAME_BUCKETS == frameDistributionNumber)
            {
                // Status is refreshed before State, Downloading and Progress are read below.
                download.UpdateStatus();

                // Everything is hidden first so that exactly one icon ends up active.
                downloadedIcon.SetActive(false);
                inProgressIcon.SetActive(false);
                notDownloadedIcon.SetActive(false);
                noInternetIcon.SetActive(false);

                // Priority: complete, then no-internet, then not downloading, then in progress
                // with the bar filled to download.Progress.
                if (download.State == DownloadMode.Complete)
                {
                    downloadedIcon.SetActive(true);
                }
                else
                {
                    if (showNoInternetIcon)
                    {
                        noInternetIcon.SetActive(true);
                    }
                    else if (!download.Downloading)
                    {
                        notDownloadedIcon.SetActive(true);
                    }
                    else
                    {
                        inProgressIcon.SetActive(true);
                        progressBar.GetComponent<Image>().fillAmount = download.Progress;
                    }
                }

                UpdateProgress();
            }
        }
    }
}
