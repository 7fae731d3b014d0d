/*
 * Dashboard row for one level (a CourseVO) that can be selected once downloaded. Setup shows the
 * given name and colour, takes the course's download manager from UnitVODownloadProxy and hands it
 * to the base class. The tick root appears only when the download is complete and is refreshed
 * with it. Tapping starts a download that is needed, or toggles selection of a completed level and
 * calls onChange.
 */
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentLevelPlan : ComponentDownloadBase
    {
        public CourseVO Course { get; private set; }

        [SerializeField]private Text _textLessonNumber =default(Text);
        [SerializeField]private LayoutElement _layoutElement = default(LayoutElement);
        [SerializeField]private Image background = default(Image);
        [SerializeField]private GameObject tickRoot = default(GameObject);
        [SerializeField]private GameObject tickIcon = default(GameObject);
        [SerializeField]private Button startLessonButton = default(Button);

        private Color32 startBackgroundColor;

        /// <summary>
        /// Not reset by Setup, so a reused row keeps its selection; Setup only reflects it in the
        /// tick icon.
        /// </summary>
        public bool Selected { get; private set; }

        private System.Action onChange;

        public void Setup(CourseVO course, Color color, RectTransform spawnRoot, int index, string name, System.Action onChange) {
            
            Course = course;
            _textLessonNumber.text = name;
            startLessonButton.onClick.RemoveAllListeners();
            startLessonButton.onClick.AddListener(OnLevelClicked);
            startBackgroundColor = color;
            background.color = startBackgroundColor;
            
            var download = UnitVODownloadProxy.instance.GetDownloadVO(Course);

            this.tickRoot.SetActive(download.State == DownloadMode.Complete);
            
            Setup(spawnRoot, download, index);
            this.tickIcon.SetActive(this.Selected);
            // Stored after the base Setup; ToggleTick calls it on every selection change, so it
            // must be non-null before the first tap on a completed level.
            this.onChange = onChange;
        }

        private void ToggleTick()
        {
            Selected = !Selected;
            tickIcon.SetActive(Selected);

            onChange();
        }

        private void OnLevelClicked()
        {
            // Starts directly instead of through OnDownloadPressed, so no analytics click is
            // logged; paused or downloading levels ignore the tap.
            if (download.State == DownloadMode.NeedsDownload)
            {
                download.Start();
                download.UpdateDownload();
            }
            else if (download.State == DownloadMode.Complete)
            {
                ToggleTick();
            }
        }

        public void UpdateHeight(int items)
        {
            if (this._layoutElement != null) {
                this._layoutElement.preferredHeight = items > 0 ? items * 50 + 62 : 60;
            }
        }

        protected override void UpdateProgress()
        {
            this.tickRoot.SetActive(download.State == DownloadMode.Complete);
        }

        public void Highlight(bool highlight)
        {
            this.background.color = highlight ? new Color32(178, 212, 255, 255) : startBackgroundColor;
        }
    }
}
