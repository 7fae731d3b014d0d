/*
 * A slide-up strip of CarouselCards, one for each entry in
 * ClassLessonProxy.instance.FilteredActivities, rebuilt whenever that list changes. Show tweens
 * the panel up, blocks input, hides objectsToDisable and centers the current activity. ScrollOfset
 * moves a browsing offset without changing the activity, and Hide jumps to that offset if it
 * differs before tweening back down. Clicking a card jumps straight to it and hides without the
 * offset jump. While the 0.4 second slide runs, the tweening flag makes Show and Hide ignore
 * calls.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Serialization;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model;
using TORLAVAN.Classroom.Model;
using TORLAVAN.RCF;

namespace TORLAVAN.Classroom.View.Components
{
    public class ControlbarCarousel : MonoBehaviour
    {
        private bool visibile;
        /// <summary>
        /// Static, so every instance shares it and the last one to set it wins; other code can read
        /// it without a reference. OnDestroy resets it to false.
        /// </summary>
        public static bool CarouselVisible { get; set; }

        public bool Visible
        {
            get { return visibile; }
            private set
            {
                visibile = value;
                CarouselVisible = visibile;
            }
        }


        [SerializeField]
        private CarouselCard cardPrefab;

        [SerializeField]
        private RectTransform cardParent;
        
        [SerializeField]
        private RectTransform content;

        [SerializeField]
        private RectTransform bottomBar;

        [SerializeField]
        private GameObject[] objectsToDisable;

        [SerializeField]
        private Text titleText;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private MouseInfoComponent closeClickZone;

        [SerializeField]
        private ScrollRect carouselScrollRect;

        [SerializeField]
        private Image OpenedIcon;

        [SerializeField]
        private Image ClosedIcon;

        /// <summary>
        /// Kept in the same order as FilteredActivities, so cards[i] is the card for filtered index
        /// i.
        /// </summary>
        private List<CarouselCard> cards;
        private CarouselCard selected;
        private RCFInputBlocker inputBlocker;

        /// <summary>
        /// Filtered index being browsed. Show and SlideChanged set it from the current activity,
        /// ScrollOfset moves it, and Hide resets it to 0.
        /// </summary>
        private int offset;

        /// <summary>
        /// True while a slide tween runs; it is cleared in the tween's OnComplete.
        /// </summary>
        private bool tweening;


        protected void Awake()
        {
            cards = new List<CarouselCard>();

            closeButton.onClick.AddListener(() => Hide());

            ClassLessonProxy.instance.EventActivityChanged += SlideChanged;
            ClassLessonProxy.instance.EventFilteredActivitiesChanged += RefreshCollection;

            // Builds the first set of cards right away, since the filtered-list event only fires
            // on later changes.
            RefreshCollection();

            inputBlocker = new RCFInputBlocker(FindFirstObjectByType<RCFLoader>(), this);
        }

        protected void OnDestroy()
        {
            closeButton.onClick.RemoveAllListeners();

            // The proxy may already be gone during teardown, so unsubscribing is skipped then.
            if (ClassLessonProxy.instance != null)
            {
                ClassLessonProxy.instance.EventActivityChanged -= SlideChanged;
                ClassLessonProxy.instance.EventFilteredActivitiesChanged -= RefreshCollection;
            }

            foreach (CarouselCard x in cards)
            {
                x.onClickedEvent -= OnCarouselCardClickedEvent;
            }

            inputBlocker.Dispose();

            CarouselVisible = false;
        }

        /// <summary>
        /// Calculates the bounds of the card list to fit the width of the child content inside the scroll rect's content
        /// </summary>
        protected void LateUpdate()
        {
            float maxContentWidth = 0;

            foreach (CarouselCard x in cards)
            {
                RectTransform xRect = (RectTransform)x.transform;

                // Treats anchoredPosition as the card's center, so this is its far edge. For
                // example, a card at x = 300 that is 200 wide gives 400, and the content width
                // becomes 420 with the 20 padding.
                float width = Mathf.Abs(xRect.anchoredPosition.x) + xRect.sizeDelta.x / 2;
                if (width > maxContentWidth)
                {
                    maxContentWidth = width;
                }
            }

            content.sizeDelta = new Vector2(maxContentWidth + 20, content.sizeDelta.y);

            // Checked every frame: a left click inside closeClickZone while the carousel is open
            // closes it.
            if (Visible && closeClickZone.MouseInside)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    Hide();
                }
            }
        }

        public void Show()
        {
            if (Visible || tweening)
            {
                return;
            }

            Visible = true;

            inputBlocker.BlockInput();

            ToggleObjectVisibility(false);

            ToggleColors(true);

            // The panel's top target is its own height plus the top of the bottom bar. For
            // example, 300 + 60 moves the anchored y to 360.
            float height = ((RectTransform)transform).sizeDelta.y + bottomBar.rect.yMax;
            Vector2 topPos = ((RectTransform)transform).anchoredPosition;
            topPos.y = height;

            ((RectTransform)transform).DOAnchorPos(topPos, 0.4f, false)
                .SetEase(Ease.OutBack).OnComplete(()=>{ tweening = false; });
            // Set after the tween starts; the OnComplete above clears it 0.4 seconds later.
            tweening = true;

            closeClickZone.StartChecking();

            // Starting the offset at the current filtered index means Hide makes no jump unless
            // the user scrolled. The index must be within cards, or the lookup below throws.
            offset = ClassLessonProxy.instance.currentActivityFilteredIndex;
            CenterOnItem(cards[ClassLessonProxy.instance.currentActivityFilteredIndex]);

            OpenedIcon.gameObject.SetActive(true);
            ClosedIcon.gameObject.SetActive(false);
        }

        public void Hide(System.Action onComplete = null, bool changeToOffset = true)
        {
            if (!Visible || tweening)
            {
                return;
            }

            inputBlocker.UnblockInput();

            Visible = false;

            // With changeToOffset set, closing jumps to the browsed filtered index offset. The
            // current index means no jump.
            if (changeToOffset && offset != ClassLessonProxy.instance.currentActivityFilteredIndex)
            {
                ClassLessonProxy.instance.JumpToActivity(offset, true);
            }

            ToggleObjectVisibility(true);

            ToggleColors(false);

            Vector2 bottomPos = ((RectTransform)transform).anchoredPosition;
            // Slides back to the resting y of 0.
            bottomPos.y = 0;

            ((RectTransform)transform).DOAnchorPos(bottomPos, 0.4f, false)
                .SetEase(Ease.InBack).OnComplete(() =>
                {
                    // The caller's callback runs only after the slide-down finishes, before
                    // tweening is cleared.
                    if (onComplete != null)
                    {
                        onComplete();
                    }

                    tweening = false;
                });

            tweening = true;


            OpenedIcon.gameObject.SetActive(false);
            ClosedIcon.gameObject.SetActive(true);

            closeClickZone.StopChecking();

            offset = 0;
        }

        /// <summary>
        /// Needs at least one card, because with none the % 0 throws a DivideByZeroException.
        /// Adding cards.Count keeps the sum non-negative for direction of -1. With 5 cards, offset
        /// 4 and +1 gives (4+1+5)%5 = 0, and offset 0 and -1 gives 4. The new activity is returned
        /// but not jumped to.
        /// </summary>
        public ActivitySetVO ScrollOfset(int direction)
        {
            // offset wraps around at both ends: past the last card to 0, before 0 to the last card.
            offset = (offset + direction + cards.Count) % cards.Count;

            CenterOnItem(cards[offset]);

            return ClassLessonProxy.instance.FilteredActivities[offset];
        }

        private void ToggleObjectVisibility(bool state)
        {
            foreach (GameObject x in objectsToDisable)
            {
                x.SetActive(state);
            }
        }

        private void ToggleColors(bool state)
        {
            
        }

        /// <summary>
        /// Jumps directly to the card's index, then hides with changeToOffset false so the browsed
        /// offset is not jumped to a second time. If Hide returns early because it is hidden or
        /// tweening, the jump has still happened.
        /// </summary>
        private void OnCarouselCardClickedEvent(CarouselCard card)
        {
            ClassLessonProxy.instance.JumpToActivity(card.Index, true);
            Hide(null, false);
        }

        /// <summary>
        /// Resets the previously selected card's border to white, tweens the horizontal scrollbar
        /// toward the target over 0.2 seconds, then marks the target's border blue.
        /// </summary>
        private void CenterOnItem(CarouselCard target)
        {
            Image border = null;

            if(selected != null)
            {
                border = selected.gameObject.GetComponent<CarouselCard>().Border;
                if(border != null)
                {
                   border.color = Color.white;
                }
            }
            RectTransform targetTransform = target.GetComponent<RectTransform>();
            
            RectTransform itemsRect = carouselScrollRect.content;
            float pos = itemsRect.anchoredPosition.x;

            // Target offset puts the card's center, shifted by three quarters of its width, at the
            // left. For example, a card at x = 500 that is 200 wide gives -500 + 150 = -350.
            pos = -targetTransform.anchoredPosition.x + (targetTransform.sizeDelta.x / 2) * 1.5f;

            // Only content wider than the viewport can scroll. Continuing the example, with
            // content 1400 and viewport 800 the value is 350 / 600 ≈ 0.58, clamped to 0..1.
            // Otherwise the scrollbar goes to 0.
            if (itemsRect.rect.width > carouselScrollRect.viewport.rect.width)
            {
                float clampPos = Mathf.Clamp01(-pos / (itemsRect.rect.width - carouselScrollRect.viewport.rect.width));

                DOTween.To(() => carouselScrollRect.horizontalScrollbar.value, x => {carouselScrollRect.horizontalScrollbar.value = x; }, clampPos, 0.2f);
            }
            else
            {
                DOTween.To(() => carouselScrollRect.horizontalScrollbar.value, x => { carouselScrollRect.horizontalScrollbar.value = x; }, 0, 0.2f);
            }

            selected = target;

            selected.gameObject.GetComponent<CarouselCard>().Border.color = Color.blue;
        }

        private void SlideChanged()
        {
            // Keeps the browsing offset in step with activity changes made elsewhere, so a later
            // Hide does not jump back.
            offset = ClassLessonProxy.instance.currentActivityFilteredIndex;

            CarouselCard target = cards[ClassLessonProxy.instance.currentActivityFilteredIndex];

            Debug.Log("Index: " + ClassLessonProxy.instance.currentActivityFilteredIndex.ToString() + " - > " + target);
            CenterOnItem(target);
        }

        

        /// <summary>
        /// Updates the title, destroys every existing card, then creates one card per filtered
        /// activity in list order.
        /// </summary>
        private void RefreshCollection()
        {
            titleText.text = ClassLessonProxy.instance.GetCurrentUnitAndLessonLabel();

            // Clean cardList
            int limit = cards.Count;
            // The count is captured first because each pass removes cards[0] and shrinks the list.
            for (int i = 0; i < limit; i++)
            {
                // Unsubscribes before destroying so the destroyed card holds no handler back to
                // this carousel.
                cards[0].onClickedEvent -= OnCarouselCardClickedEvent;
                Destroy(cards[0].gameObject);
                cards.Remove(cards[0]);
            }
            
            for (int i = 0; i < ClassLessonProxy.instance.FilteredActivities.Count; i++)
            {
                CarouselCard card = Instantiate(cardPrefab, cardParent, false);

                ActivitySetVO activitySet = ClassLessonProxy.instance.FilteredActivities[i];
                // The thumbnail comes from the set's first activity, so each set needs at least
                // one activity.
                ActivityVO activity = activitySet.Activities[0];

                string name = activitySet.Title;
                List<string> sourceTypes = activitySet.SourceTypes;
                string thumbnailPath = activity.LocalThumbnailPath;
                Texture2D thumbnailTexture = null;

                if (!string.IsNullOrEmpty(thumbnailPath))
                {
                    byte[] bytes = FileSystemProxy.instance.ReadAllBytes(thumbnailPath, FileSystemProxy.ErrorResponse.Ignore);
                    if (bytes.Length != 0)
                    {
                        // LoadImage resizes the 0×0 texture to the image's own dimensions. The
                        // texture is handed to the card, which destroys it.
                        thumbnailTexture = new Texture2D(0, 0);
                        thumbnailTexture.LoadImage(bytes);
                    }
                }

                // i is the card's position in FilteredActivities, and JumpToActivity later
                // receives it. A card without a thumbnail is kept, so cards stays in step with it.
                card.Setup(i, name, sourceTypes, thumbnailTexture);
                card.onClickedEvent += OnCarouselCardClickedEvent;

                cards.Add(card);
            }
        }
    }
}
