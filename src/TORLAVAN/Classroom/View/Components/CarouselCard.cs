/*
 * A clickable carousel tile that shows one filtered activity set's title, thumbnail and
 * source-type icons. Setup fills it in and stores its position in the filtered list. A click first
 * raises onClickedEvent with the card itself and then logs an analytics click carrying Index. On
 * destroy the card destroys whatever texture the thumbnail holds, so it takes ownership of the
 * texture passed to Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Classroom.Model;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace TORLAVAN.Classroom.View.Components {
    public class CarouselCard : MonoBehaviour {
        public event System.Action<CarouselCard> onClickedEvent = delegate { };

        /// <summary>
        /// Looks up the filtered list at Index each time it is read, so it is only correct while
        /// that list is still the one Index was taken from.
        /// </summary>
        public ActivitySetVO FilteredIndex { get { return ClassLessonProxy.instance.FilteredActivities[Index]; } }
        public int Index { get; private set; }
        public Image Border { get { return border; } }

        [SerializeField]
        private RawImage thumbnail;

        [SerializeField]
        private Button button;

        [SerializeField]
        private Image border;

        [SerializeField]
        private Image[] iconList;

        [SerializeField]
        private Text lessonNameText;

        protected void OnEnable() {
            border.enabled = false;
            border.enabled = true;

            button.onClick.AddListener(OnClick);
        }

        protected void OnDisable() {
            button.onClick.RemoveListener(OnClick);
        }

        private void OnDestroy() {
            // Destroys the texture that Setup assigned; a texture that is also used elsewhere
            // would be destroyed here too.
            Destroy(thumbnail.texture);
        }

        public void Setup(int index, string title, List<string> sourceTypes,Texture texture) {
            lessonNameText.text = title;

            thumbnail.texture = texture;

            Index = index;

            OverlayControlbar.SetActivityIcons(sourceTypes, iconList);
        }

        private void OnClick() {
            // Listeners run before the analytics call, so a listener that hides or rebuilds the
            // carousel still sees the click logged afterwards.
            onClickedEvent(this);
            Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Carousel Card", Index);
        }
    }
}
