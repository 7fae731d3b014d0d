/*
 * Dashboard row for one lesson. Setup shows the title and background colour, takes the lesson's
 * download manager from UnitVODownloadProxy and hands it to the base class. Tapping a completed
 * lesson raises OnStartLesson, while tapping one that needs downloading or is paused raises
 * OnDownloadLesson and starts the download. The play icon tracks completion on each throttled
 * refresh, and Highlight swaps the background colour.
 */
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ComponentLessonPlan : ComponentDownloadBase
    {
        public LessonVO Lesson { get; private set; }
        [SerializeField]private Text _textLessonNumber = default(Text);
        [SerializeField]private LayoutElement _layoutElement = default(LayoutElement);
        [SerializeField]private Image background = default(Image);
        [SerializeField]private GameObject playIcon = default(GameObject);
        [SerializeField]private Button startLessonButton = default(Button);

        private Color32 startBackgroundColor;
        private Color32 highlightColor = new Color32(178, 212, 255, 255);

        public event System.Action<LessonVO> OnStartLesson = (LessonVO a) => { };
        public event System.Action<LessonVO> OnDownloadLesson = (LessonVO a) => { };

        public void Setup(LessonVO lesson, Color color, RectTransform spawnRoot, int index) {
            Lesson = lesson;
            _textLessonNumber.text = lesson.title;
            // Clearing before adding keeps repeated Setup calls to a single click handler.
            startLessonButton.onClick.RemoveAllListeners();
            
            startBackgroundColor = color;
            background.color = startBackgroundColor;
            startLessonButton.onClick.AddListener(OnLessonClicked);
            
            var download = UnitVODownloadProxy.instance.GetDownloadVO(lesson);
            
            // Uses the local manager because the base download field is assigned only by the Setup
            // call below.
            playIcon.SetActive(download.State == DownloadMode.Complete);
            
            Setup(spawnRoot, download, index);
        }

        private void OnLessonClicked()
        {
            // A lesson that is already downloading matches no branch, so the tap does nothing.
            if (download.State == DownloadMode.Complete)
            {
                OnStartLesson(Lesson);
            }
            else if (download.State == DownloadMode.NeedsDownload || download.State == DownloadMode.Paused)
            {
                OnDownloadLesson(Lesson);
                OnDownloadPressed();
            }
        }

        public void UpdateHeight(int items)
        {
            if (this._layoutElement != null) {
                // Example: 3 items give 3 * 50 + 62 = 212; zero or negative counts give 60.
                this._layoutElement.preferredHeight = items > 0 ? items * 50 + 62 : 60;
            }
        }

        protected override void UpdateProgress()
        {
            playIcon.SetActive(download.State == DownloadMode.Complete);
        }

        public void Highlight(bool highlight)
        {
            background.color = highlight ? highlightColor : startBackgroundColor;
        }

        public bool IsHighlighed()
        {
            // True whenever the current colour equals the highlight colour, including when the
            // start colour is that same colour.
            return background.color == highlightColor;
        }
    }
}
