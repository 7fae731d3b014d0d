/*
 * A card for one activity set in a filter list. Setup stores its index, categories and activity,
 * then shows the title, the source-type icons and a thumbnail read from disk. A click logs an
 * analytics click carrying Index before raising onClickedEvent with the card. Unlike CarouselCard,
 * it loads its own thumbnail, and it only sets the image color to white when a thumbnail actually
 * loads. On destroy it destroys whatever texture the thumbnail holds.
 */
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using Analytics;

namespace TORLAVAN.Classroom.View.Components {
    public class FilterCard : MonoBehaviour {
        public event System.Action<FilterCard> onClickedEvent = delegate { };

        public int Index { get; private set; }
        public string[] Categories { get; private set; }
        public ActivitySetVO Activity { get; private set; }

        [SerializeField]
        private Button button = null;

        [SerializeField]
        private RawImage thumbnail = null;

        [SerializeField]
        private Text labelText = null;

        [SerializeField]
        private Image[] iconList = null;

        protected void OnEnable() {
            button.onClick.AddListener(OnClick);
        }

        protected void OnDisable() {
            button.onClick.RemoveListener(OnClick);
        }

        public void Setup(int index, string[] categories, ActivitySetVO activity) {
            Index = index;
            Categories = categories;
            Activity = activity;

            // Reads the first activity's thumbnail path, so the set must contain at least one
            // activity.
            string thumbnailPath = activity.Activities[0].LocalThumbnailPath;

            labelText.text = activity.Title;

            OverlayControlbar.SetActivityIcons(activity.SourceTypes, iconList);

            // With no path or an empty file, the thumbnail keeps the texture and color it already
            // had.
            if (!string.IsNullOrEmpty(thumbnailPath)) {
                byte[] bytes = FileSystemProxy.instance.ReadAllBytes(thumbnailPath, FileSystemProxy.ErrorResponse.Ignore);
                if (bytes.Length != 0) {
                    Texture2D thumbnailTexture = new Texture2D(0, 0);
                    thumbnailTexture.LoadImage(bytes);
                    thumbnail.texture = thumbnailTexture;
                    // White shows the loaded texture without a tint.
                    thumbnail.color = Color.white;
                }
            }
        }

        private void OnDestroy() {
            Destroy(thumbnail.texture);
        }

        private void OnClick() {
            // Register analytics here
            Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Filter Card", Index);

            // Listeners run after the analytics call.
            onClickedEvent(this);
        }
    }
}
