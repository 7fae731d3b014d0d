/*
 * A classroom overlay that lets a teacher narrow the current lesson's activity sets by source
 * type, and also lists buttons for the lesson's printed books. OnCreateCo builds one card per
 * activity set and one toggle button per distinct source type. User toggles go through
 * OnFilterSelectedEvent, which rewrites ClassLessonProxy.ActiveFilters and then shows or hides
 * cards in UpdateCardsToCurrentFilters. When a card is clicked or the overlay hides, ApplyFilters
 * stores the still-visible cards' activities as ClassLessonProxy.FilteredActivities. The first
 * filter button is special throughout: while its toggle is on, every card is shown.
 */
namespace TORLAVAN.Classroom.View
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Analytics;
    using Classroom.Model;
    using Classroom.View.Components;
    using TORLAVAN.Model;
    using TORLAVAN.Model.Data.Content;
    using TORLAVAN.Model.Services;
    using TORLAVAN.RCF;
    using UnityEngine;
    using UnityEngine.UI;
    using UView;
    using TORLAVAN.View;

    public class OverlayActivityFilter : AbstractTORLAVANView
    {
        /// <summary>
        /// Source types listed here are left out of every activity's filter list; while the array
        /// is empty, every source type passes.
        /// </summary>
        static readonly string[] FILTER_EXCEPTIONS = new string[] { };

        /// <summary>
        /// One card per entry in ClassLessonProxy.ActivitySets, in the same order; ApplyFilters
        /// reads their visibility.
        /// </summary>
        private List<FilterCard> cards;

        [SerializeField]
        private List<FilterButton> filterButtons;

        // RCF
        private RCFInputBlocker RCFInputBlocker { get; set; }

        [SerializeField]
        private FilterButton filterButtonPrefab;
        [SerializeField]
        private Transform filterButtonParent;

        [SerializeField]
        private RectTransform cardParent;
        [SerializeField]
        private FilterCard cardPrefab;

        [SerializeField]
        private Text titleText;
        [SerializeField]
        private Button closeButon;

        [SerializeField]
        private Button printedBookButtonPrefb;
        [SerializeField]
        private Transform printBookButtonParent;

        [SerializeField]
        private GameObject bottomCount;
        [SerializeField]
        private Text bottomCountText;

        [SerializeField]
        private Camera filterCam;
        /// <summary>
        /// Filled by OnShowStart and emptied again in OnDestroy.
        /// </summary>
        private List<Button> bookButtons;

        /// <summary>
        /// Both containers come from the show data, are hidden while the overlay is open, and are
        /// re-enabled in OnHideStart.
        /// </summary>
        private GameObject toolsContainer;
        private GameObject navContainer;

        protected override void OnCreate()
        {
            base.OnCreate();
            StartCoroutine(OnCreateCo());
        }

        /// <summary>
        /// Requires a GameObject named "UnityOverlay" holding a UnityOverlay component, and a
        /// mapping entry in CourseProxy.SourceTypeMapping for every source type. Button handlers
        /// are attached only after the starting toggle states are set, so that restoring those
        /// states does not count as user input.
        /// </summary>
        public IEnumerator OnCreateCo()
        {
            var unityOverlay = GameObject.Find("UnityOverlay").GetComponent<UnityOverlay>();

            unityOverlay.AddCamera(filterCam);

            titleText.text = ClassLessonProxy.instance.GetCurrentUnitAndLessonLabel();

            var rCFLoader = FindFirstObjectByType<RCFLoader>();
            RCFInputBlocker = new RCFInputBlocker(rCFLoader, this);

            cards = new List<FilterCard>();

            // Each source type is collected once, in first-seen order, before the sort below.
            var filterSourceTypes = new List<string>();
            for (int i = 0; i < ClassLessonProxy.instance.ActivitySets.Count; i++)
            {
                ActivitySetVO activity = ClassLessonProxy.instance.ActivitySets[i];

                var filters = GetFilters(activity);
                var card = Instantiate(cardPrefab, cardParent, false);
                card.Setup(i, filters.ToArray(), activity);
                card.onClickedEvent += OnCardClickedEvent;
                cards.Add(card);

                foreach (var filter in filters)
                {
                    if (!filterSourceTypes.Contains(filter))
                    {
                        filterSourceTypes.Add(filter);
                    }
                }
            }

            // Buttons appear in ascending SortOrder; the lowest becomes button 0. For example,
            // source types with orders 3, 1 and 2 produce buttons in the order 1, 2, 3.
            filterSourceTypes.Sort((a, b) => CourseProxy.instance.SourceTypeMapping[a].SortOrder.CompareTo(CourseProxy.instance.SourceTypeMapping[b].SortOrder));

            foreach (var filter in filterSourceTypes)
            {
                GameObject filterGO = Instantiate(filterButtonPrefab.gameObject, filterButtonParent);
                string filterText = CourseProxy.instance.SourceTypeMapping[filter].Text;

                // For the "DP" source type, the word "Student" in the label becomes the
                // subscription's StudentOrPupil value; with no subscription the label is kept as
                // it is.
                if (filter.ToUpper() == "DP")
                {
                    var subscription = SubscriptionProxy.instance.GetCurrentStudentSubscription();

                    if (subscription != null)
                    {
                        string role = subscription.StudentOrPupil;
                        filterText = filterText.Replace("Student", role);
                    }
                    else
                    {
                        Debug.LogWarning("Subscription is null! Not replacing name.");
                    }
                }

                filterGO.name = filterText;
                filterGO.GetComponentInChildren<Text>().text = filterGO.name;

                var button = filterGO.GetComponent<FilterButton>();
                button.FilterType = filter;

                filterButtons.Add(button);
            }

            // Need to wait a frame for cards to set up their categories
            Canvas.ForceUpdateCanvases();
            yield return new WaitForEndOfFrame();

            // Set default filters
            if (ClassLessonProxy.instance.ActiveFilters.Count == 0)
            {
                filterButtons[0].Toggle.isOn = true;
            }
            else
            {
                foreach (var button in filterButtons)
                {
                    button.Toggle.isOn = ClassLessonProxy.instance.ActiveFilters.Contains(button.FilterType);
                }
            }

            UpdateCardsToCurrentFilters();

            foreach (var button in filterButtons)
            {
                button.onFilterToggled += OnFilterSelectedEvent;
            }
        }

        /// <summary>
        /// Rebuilds FilteredActivities from ActiveFilters alone, without any card objects. It keeps
        /// each activity set that shares at least one filter with ActiveFilters, in the original
        /// order. Example: activities with filters [A], [B] and [A,C] under ActiveFilters [C] leave
        /// only the third. Unlike ApplyFilters, it gives button 0 no special meaning, so an empty
        /// ActiveFilters leaves the list empty.
        /// </summary>
        public static void ApplyFiltersStatic()
        {
            var filters = ClassLessonProxy.instance.ActiveFilters;

            var filteredActivities = new List<ActivitySetVO>(ClassLessonProxy.instance.ActivitySets);

            for (int i = 0; i < ClassLessonProxy.instance.ActivitySets.Count; i++)
            {
                var activityFilters = GetFilters(ClassLessonProxy.instance.ActivitySets[i]);

                bool contains = true;
                foreach (var filter in ClassLessonProxy.instance.ActiveFilters)
                {
                    if (activityFilters.Contains(filter))
                    {
                        contains = false;
                        break;
                    }
                }

                if (contains)
                {
                    filteredActivities.Remove(ClassLessonProxy.instance.ActivitySets[i]);
                }
            }

            ClassLessonProxy.instance.FilteredActivities = filteredActivities;
        }

        /// <summary>
        /// Detaches the filter camera if the overlay object and component still exist, then
        /// unsubscribes and removes the filter and book buttons.
        /// </summary>
        public void OnDestroy()
        {
            var unityOverlay = GameObject.Find("UnityOverlay");

            if (unityOverlay)
            {
                var unityOverlayComponent = unityOverlay.GetComponent<UnityOverlay>();

                if (unityOverlayComponent)
                {
                    unityOverlayComponent.RemoveCamera(filterCam);
                }
            }

            while (filterButtons.Count > 0)
            {
                filterButtons[0].onFilterToggled -= OnFilterSelectedEvent;
                Destroy(filterButtons[0]);
                filterButtons.RemoveAt(0);
            }

            for (int i = 0; i < bookButtons.Count; ++i)
            {
                bookButtons[i].onClick.RemoveAllListeners();
                Destroy(bookButtons[i].gameObject);
            }

            bookButtons.Clear();
        }

        /// <summary>
        /// data must be a GameObject array whose first two entries are the tools container and the
        /// navigation container.
        /// </summary>
        protected override void OnShowStart(object data = null)
        {
            base.OnShowStart(data);

            AnalyticsTrackerProxy.instance.RegisterScreenView("Activity Filter");

            toolsContainer = (data as GameObject[])[0];
            toolsContainer.SetActive(false);
            navContainer = (data as GameObject[])[1];
            navContainer.SetActive(false);

            // This listener is removed in OnHideStart, so showing the overlay again does not stack
            // listeners.
            closeButon.onClick.AddListener(OnCloseButtonClicked);

            bookButtons = new List<Button>();

            // One button per printed page reference. Each foreach iteration gets a fresh
            // printPageRef variable, so every lambda opens its own reference.
            foreach (PrintPageReference printPageRef in ClassLessonProxy.instance.currentLesson.printPageReferences)
            {
                var printBookButton = Instantiate(printedBookButtonPrefb, printBookButtonParent);

                printBookButton.onClick.AddListener(() => OpenBook(printPageRef));

                printBookButton.GetComponentInChildren<Text>().text = printPageRef.Book.BookName;

                bookButtons.Add(printBookButton.GetComponent<Button>());
            }

            // Input stays blocked until OnHideComplete, and the blocker is disposed in
            // DestroyView.
            this.RCFInputBlocker.BlockInput();
        }

        protected override void OnHideStart()
        {
            base.OnHideStart();

            AnalyticsTrackerProxy.instance.CloseOverlayScreen("Activity Filter");

            toolsContainer.SetActive(true);
            navContainer.SetActive(true);

            closeButon.onClick.RemoveListener(OnCloseButtonClicked);

            // Saving here keeps the filter result that was on screen when the overlay closed.
            ApplyFilters();
        }

        protected override void OnHideComplete()
        {
            base.OnHideComplete();

            this.RCFInputBlocker.UnblockInput();
        }

        public override void DestroyView()
        {
            base.DestroyView();
            this.RCFInputBlocker.Dispose();
        }

        void OnCloseButtonClicked()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Close Filter");
            CloseOverlay(this);
        }

        /// <summary>
        /// The filtered list is stored before the jump, so JumpToActivity already sees the current
        /// filter result.
        /// </summary>
        void OnCardClickedEvent(FilterCard card)
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Filter Card", cards.IndexOf(card));

            ApplyFilters();
            ClassLessonProxy.instance.JumpToActivity(card.Activity);
            CloseOverlay(this);
        }

        /// <summary>
        /// Builds the list from card visibility rather than from ActiveFilters, so while button 0
        /// is on, every activity set is kept.
        /// </summary>
        void ApplyFilters()
        {
            var filteredActivities = new List<ActivitySetVO>();

            foreach (var card in cards)
            {
                if (card.gameObject.activeSelf)
                {
                    filteredActivities.Add(card.Activity);
                }
            }

            ClassLessonProxy.instance.FilteredActivities = filteredActivities;
        }

        /// <summary>
        /// Returns the activity's source types minus FILTER_EXCEPTIONS, in order. Flashcard-mode
        /// activities also get CourseProxy.FLASHCARD_LITERAL, so they can be filtered as a group of
        /// their own.
        /// </summary>
        private static List<string> GetFilters(ActivitySetVO activity)
        {
            List<string> list = new List<string>();

            for (int i = 0; i < activity.SourceTypes.Count; i++)
            {
                if (Array.IndexOf(FILTER_EXCEPTIONS, activity.SourceTypes[i]) < 0)
                {
                    list.Add(activity.SourceTypes[i]);
                }
            }

            if (activity.Mode == ActivitySetVO.ActivityMode.Flashcard)
            {
                list.Add(CourseProxy.FLASHCARD_LITERAL);
            }

            return list;
        }

        /// <summary>
        /// Rewrites ActiveFilters, resyncs every toggle from it, and refreshes the cards. The first
        /// matching branch wins. With button 0 = A: [A] plus B switched on gives [B]; switching A
        /// on gives [A]; [B] with B switched off falls back to [A]; [B,C] with B off gives [C]; [B]
        /// plus C on gives [B,C]. Between them, the first three branches keep button 0 from being
        /// combined with other filters, and they never leave the list empty.
        /// </summary>
        void OnFilterSelectedEvent(string filter, bool value)
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Filter Toggle");

            if (value && !String.IsNullOrEmpty(filter))
            {
                AnalyticsTrackerProxy.instance.SendTapAndTeachFilterSelect(filter);
            }

            var currentFilters = ClassLessonProxy.instance.ActiveFilters;

            if (currentFilters.Count == 1 && currentFilters[0] == filterButtons[0].FilterType && value && filter != filterButtons[0].FilterType)
            {
                currentFilters.Clear();
                currentFilters.Add(filter);
            }
            else if (filter == filterButtons[0].FilterType && value)
            {
                currentFilters.Clear();
                currentFilters.Add(filterButtons[0].FilterType);
            }
            else if (currentFilters.Count == 1 && currentFilters[0] == filter && !value)
            {
                currentFilters.Clear();
                currentFilters.Add(filterButtons[0].FilterType);
            }
            else if (currentFilters.Contains(filter) && !value)
            {
                currentFilters.Remove(filter);
            }
            else if (!currentFilters.Contains(filter) && value)
            {
                currentFilters.Add(filter);
            }

            foreach (var button in filterButtons)
            {
                button.Toggle.isOn = currentFilters.Contains(button.FilterType);
            }

            ClassLessonProxy.instance.ActiveFilters = currentFilters;

            UpdateCardsToCurrentFilters();
        }

        /// <summary>
        /// A card is shown if it shares a category with ActiveFilters, or if button 0 is on.
        /// Example: cards with categories [A], [B,C] and [C], with ActiveFilters [C] and button 0
        /// off, show the last two cards and count 2.
        /// </summary>
        void UpdateCardsToCurrentFilters()
        {
            var count = 0;

            foreach (var card in cards)
            {
                bool matchesFilter = false;

                foreach (var filter in ClassLessonProxy.instance.ActiveFilters)
                {
                    if (Array.IndexOf(card.Categories, filter) > -1)
                    {
                        matchesFilter = true;
                        break;
                    }
                }

                if (matchesFilter)
                {
                    count++;
                }

                card.gameObject.SetActive((filterButtons[0].Toggle.isOn) || matchesFilter);
            }

            var layout = cardParent.GetComponent<GridLayoutGroup>();
            // Switching the grid layout off and on again makes it rearrange the cards that remain
            // active.
            layout.enabled = false;
            layout.enabled = true;

            // The count of matching activities is shown only while button 0 is off.
            bottomCount.SetActive(!filterButtons[0].Toggle.isOn);

            if(bottomCount.activeSelf)
            {
                bottomCountText.text = count.ToString() + " " + LocalisationController.instance.GetString("teacherFilteredActivities");
            }
        }

        protected override void OnViewUpdate()
        {
            base.OnViewUpdate();

            // On Android, the Escape key (the back button) closes the overlay.
            if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
            {
                CloseOverlay(this);
            }
        }

        void OpenBook(PrintPageReference printedBook)
        {
            // Passes -1 as the index argument; the book name is read null-safely for the analytics
            // call.
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Open Printed Book", -1, printedBook?.Book?.BookName);
            OpenOverlay<OverlayBookSpreadView>(printedBook);
        }
    }
}
