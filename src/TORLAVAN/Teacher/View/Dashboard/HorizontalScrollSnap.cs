/*
 * Pages a horizontal ScrollRect. It lays each child of the scroll content side by side, one
 * PageStep apart, and records the content position that shows each page. After a drag or a button
 * press, it eases the content toward one of those recorded positions. DistributePages builds the
 * _positions list that every navigation method indexes, so Start must run it before any page
 * change. Update does the easing while _lerp is set, and keeps the pagination toggles and
 * _currentScreen in step once the content nears its target. Drags pass through OnDrag, OnBeginDrag
 * and OnEndDrag, which choose between a fast swipe to the neighbouring page and a snap to the
 * nearest page.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace TORLAVAN.Teacher.View.Dashboard {
    [RequireComponent(typeof(ScrollRect))]
    [AddComponentMenu("Layout/Extensions/Horizontal Scroll Snap")]
    public class HorizontalScrollSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler {
        private Transform _screensContainer;

        /// <summary>
        /// Page count, taken from the content's child count each time DistributePages runs.
        /// </summary>
        private int _screens = 1;
        /// <summary>
        /// While set, Update adds one to _fastSwipeCounter per frame, so the counter measures a
        /// drag's length in frames and not seconds; a drag counts as fast only if it ends within
        /// _fastSwipeTarget frames.
        /// </summary>
        private bool _fastSwipeTimer;
        private int _fastSwipeCounter = 0;
        private int _fastSwipeTarget = 30;

        /// <summary>
        /// Content localPosition for each page, in child order; the page index is the list index.
        /// </summary>
        private List<Vector3> _positions;
        private ScrollRect _scroll_rect;
        private Vector3 _lerp_target;

        /// <summary>
        /// Set while Update should ease the content toward _lerp_target; a drag or a close-enough
        /// arrival clears it.
        /// </summary>
        private bool _lerp;

        public UnityEvent OnPageChanged = new UnityEvent();

        [Tooltip("Transition speed between pages. (optional)")]
        public float transitionSpeed = 7.5f;

        public int CurrentPage
        {
            get { return _currentScreen; }
        }

        [Tooltip("The gameobject that contains toggles which suggest pagination. (optional)")]
        public GameObject Pagination;

        [Tooltip("Button to go to the next page. (optional)")]
        public GameObject NextButton;

        [Tooltip("Button to go to the previous page. (optional)")]
        public GameObject PrevButton;

        [Tooltip("The screen / page to start the control on")]
        [SerializeField]
        public int StartingScreen = 1;

        /// <summary>
        /// Starts as a multiplier and becomes a pixel distance in Start: a control 800.7 wide gives
        /// (int)800.7 * 3 = 2400.
        /// </summary>
        [Tooltip("The distance between two pages, by default 3 times the width of the control")]
        [SerializeField]
        public float PageStep = 3;

        [Tooltip("The currently active page")]
        private int _currentScreen;

        private Vector3 _startPosition = new Vector3();

        public int padWidth;

        /// <summary>
        /// Returns early if _scroll_rect is already set, so running Start a second time does not
        /// multiply PageStep again or add the button listeners twice.
        /// </summary>
        public void Start()
        {
            if (_scroll_rect != null) return;

            _scroll_rect = gameObject.GetComponent<ScrollRect>();

            if (_scroll_rect.horizontalScrollbar || _scroll_rect.verticalScrollbar)
                Debug.LogWarning("Warning, using scrollbors with the Scroll Snap controls is not advised as it causes unpredictable results");

            _screensContainer = _scroll_rect.content;

            PageStep = (int)_scroll_rect.GetComponent<RectTransform>().rect.width * PageStep;

            DistributePages();
            _lerp = false;

            _currentScreen = StartingScreen;
            // Places the content on the starting page without easing; with 3 pages and
            // StartingScreen 1 this gives 1 / 2 = 0.5, and a single page gives 0.
            _scroll_rect.horizontalNormalizedPosition = _screens - 1 <= 0 ? 0 : (float)_currentScreen / (_screens - 1);

            ChangeBulletsInfo(_currentScreen);

            if (NextButton)
            {
                NextButton.GetComponent<Button>().onClick.AddListener(() => { NextScreen(); });

            }
            if (PrevButton)
            {
                PrevButton.GetComponent<Button>().onClick.AddListener(() => { PreviousScreen(); });

            }


        }

        bool _startDrag = true;

        void Update()
        {
            // Lerp with a per-frame factor eases the content out: each frame covers a share of the
            // remaining distance, so it slows near the target and stops once within 0.005.
            if (_lerp)
            {
                _screensContainer.localPosition = Vector3.Lerp(_screensContainer.localPosition, _lerp_target, transitionSpeed * Time.deltaTime);
                if (Vector3.Distance(_screensContainer.localPosition, _lerp_target) < 0.005f)
                {
                    _lerp = false;
                }

                // Once the content is within 40% of a page step of its target, CurrentScreen
                // re-derives the page from the nearest recorded position. It updates
                // _currentScreen and raises OnPageChanged every frame until the easing ends, which
                // is how GoToScreen and the swipe commands finally update the current page.
                if (Vector3.Distance(_screensContainer.localPosition, _lerp_target) < PageStep * 0.4f)
                {
                    ChangeBulletsInfo(CurrentScreen());
                }
            }

            if (_fastSwipeTimer)
            {
                _fastSwipeCounter++;
            }
        }

        /// <summary>
        /// Moves the index first and then eases toward it. Nothing happens on the last page.
        /// </summary>
        public void NextScreen()
        {
            if (_currentScreen < _screens - 1)
            {
                _currentScreen++;
                _lerp = true;
                _lerp_target = _positions[_currentScreen];
                ChangeBulletsInfo(_currentScreen);
            }
        }

        public void PreviousScreen()
        {
            if (_currentScreen > 0)
            {
                _currentScreen--;
                _lerp = true;
                _lerp_target = _positions[_currentScreen];
                ChangeBulletsInfo(_currentScreen);
            }
        }

        /// <summary>
        /// Moves instantly and clears _lerp, so Update does no easing. Out-of-range indices are
        /// ignored.
        /// </summary>
        public void JumpToScreen(int screenIndex)
        {
            if (screenIndex < _screens && screenIndex >= 0)
            {
                _lerp = false;
                _currentScreen = screenIndex;
                _lerp_target = _positions[screenIndex];
                _screensContainer.localPosition = _lerp_target;
                ChangeBulletsInfo(screenIndex);
            }
        }

        /// <summary>
        /// Eases toward the page but leaves _currentScreen unchanged until Update's CurrentScreen
        /// call catches up.
        /// </summary>
        public void GoToScreen(int screenIndex)
        {
            if (screenIndex < _screens && screenIndex >= 0)
            {
                _lerp = true;
                _lerp_target = _positions[screenIndex];
                ChangeBulletsInfo(screenIndex);
            }
        }

        /// <summary>
        /// Like NextScreen but without changing _currentScreen, which Update sets once the content
        /// gets close.
        /// </summary>
        private void NextScreenCommand()
        {
            if (_currentScreen < _screens - 1)
            {
                _lerp = true;
                _lerp_target = _positions[_currentScreen + 1];
                ChangeBulletsInfo(_currentScreen + 1);
            }
        }

        private void PrevScreenCommand()
        {
            if (_currentScreen > 0)
            {
                _lerp = true;
                _lerp_target = _positions[_currentScreen - 1];
                ChangeBulletsInfo(_currentScreen - 1);
            }
        }

        /// <summary>
        /// Linear scan for the recorded page position nearest to start; returns Vector3.zero when
        /// no positions are recorded.
        /// </summary>
        private Vector3 FindClosestFrom(Vector3 start, System.Collections.Generic.List<Vector3> positions)
        {
            Vector3 closest = Vector3.zero;
            float distance = Mathf.Infinity;

            foreach (Vector3 position in _positions)
            {
                if (Vector3.Distance(start, position) < distance)
                {
                    distance = Vector3.Distance(start, position);
                    closest = position;
                }
            }

            return closest;
        }

        /// <summary>
        /// Has a side effect: it writes the nearest page into _currentScreen as well as returning
        /// it.
        /// </summary>
        public int CurrentScreen()
        {
            Vector3 closestPosition = FindClosestFrom(_screensContainer.localPosition, _positions);
            return _currentScreen = GetPageforPosition(closestPosition);
        }

        private void ChangeBulletsInfo(int currentScreen)
        {
            if (Pagination)
            {
                for (int i = 0; i < Pagination.transform.childCount; i++)
                {
                    // Exactly one pagination toggle is on, matching by child index; an index out
                    // of the child range turns them all off. Each pagination child needs a Toggle.
                    Pagination.transform.GetChild(i).GetComponent<Toggle>().isOn = (currentScreen == i) ? true : false;
                }
            }

            OnPageChanged.Invoke();
        }

        /// <summary>
        /// Sizes every page to this control's rect and left-anchors it, so anchoredPosition x is
        /// its left edge.
        /// </summary>
        public void DistributePages()
        {
            int offsetX = 0;
            int width = 0;
            Rect rect = gameObject.GetComponent<RectTransform>().rect;
            int currentXPosition = 0;

            _positions = new List<Vector3>();

            for (int i = 0; i < _screensContainer.transform.childCount; i++)
            {
                RectTransform child = _screensContainer.transform.GetChild(i).gameObject.GetComponent<RectTransform>();
                // For example, with PageStep 2400 the pages sit at x = 0, 2400, 4800.
                currentXPosition = offsetX + (int)(i * PageStep);
                child.sizeDelta = new Vector2(rect.width, rect.height);
                child.anchoredPosition = new Vector2(currentXPosition, 0f);
                child.anchorMin = new Vector2(0, child.anchorMin.y);
                child.anchorMax = new Vector2(0, child.anchorMax.y);
                child.pivot = new Vector2(0, child.pivot.y);

            }

            // The content is widened to reach one page step past the last page's left edge plus
            // padWidth: 2400 + padWidth + 4800 for three pages.
            width = (int)PageStep + padWidth + currentXPosition + (offsetX * -1);
            _screensContainer.GetComponent<RectTransform>().offsetMax = new Vector2(width, 0);

            _screens = _screensContainer.childCount;

            if (_screens > 0)
            {
                // Finds each page's position by moving the ScrollRect to normalized i / (n - 1)
                // and reading back the content localPosition. This moves the visible content, so
                // callers restore the scroll position afterwards.
                for (float i = 0; i < _screens; i++)
                {
                    _scroll_rect.horizontalNormalizedPosition = i / (_screens - 1);
                    _positions.Add(_screensContainer.localPosition);
                }
            }
        }

        /// <summary>
        /// Finds the index by exact equality with a recorded position, which holds for values from
        /// FindClosestFrom; it falls back to 0 when nothing matches.
        /// </summary>
        private int GetPageforPosition(Vector3 pos)
        {
            for (int i = 0; i < _positions.Count; i++)
            {
                if (_positions[i] == pos) return i;
            }
            return 0;
        }

        /// <summary>
        /// Editor-time clamp of StartingScreen to 0 to count-1; with no pages it first becomes -1
        /// and then 0.
        /// </summary>
        private void OnValidate()
        {
            var screens = gameObject.GetComponent<ScrollRect>().content.childCount;

            if (StartingScreen > screens - 1)
            {
                StartingScreen = screens - 1;
            }

            if (StartingScreen < 0)
            {
                StartingScreen = 0;
            }
        }

        /// <summary>
        /// Re-parents GO as the last page, re-lays out every page, then puts the scroll back on the
        /// current page, since DistributePages leaves it on the last one.
        /// </summary>
        public void AddChild(GameObject GO)
        {
            _scroll_rect.horizontalNormalizedPosition = 0;
            GO.transform.SetParent(_screensContainer);
            DistributePages();
            _scroll_rect.horizontalNormalizedPosition = (float)_currentScreen / (_screens - 1);
        }

        public void RemoveChild(int index, out GameObject ChildRemoved)
        {
            ChildRemoved = null;

            if (index < 0 || index > _screensContainer.childCount) return;

            _scroll_rect.horizontalNormalizedPosition = 0;
            int i = 0;
            foreach (Transform child in _screensContainer.transform)
            {
                if (i == index)
                {
                    // Detaches without destroying. The caller receives the object through
                    // ChildRemoved and owns it from then on.
                    child.SetParent(null);
                    ChildRemoved = child.gameObject;
                    break;
                }
                i++;
            }

            DistributePages();

            // Pulls the current page back onto the new last page if the removal left it past the
            // end.
            if (_currentScreen > _screens - 1)
                _currentScreen = _screens - 1;

            _scroll_rect.horizontalNormalizedPosition = (float)_currentScreen / (_screens - 1);
        }

        /// <summary>
        /// Records where the drag began and starts counting frames for fast-swipe detection.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            _startPosition = _screensContainer.localPosition;
            _fastSwipeCounter = 0;
            _fastSwipeTimer = true;
            _currentScreen = CurrentScreen();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _startDrag = true;
            if (_scroll_rect.horizontal)
            {
                if (UseFastSwipe)
                {
                    fastSwipe = false;
                    _fastSwipeTimer = false;
                    // Fast only if the drag lasted at most 30 frames and moved more than
                    // FastSwipeThreshold pixels horizontally, in either direction.
                    if (_fastSwipeCounter <= _fastSwipeTarget && System.Math.Abs(_startPosition.x - _screensContainer.localPosition.x) > FastSwipeThreshold)
                    {
                        fastSwipe = true;
                    }
                    if (fastSwipe)
                    {
                        // Content that moved left (start x larger than current x) reveals the next
                        // page, so it advances; any other movement goes back one page.
                        if (_startPosition.x - _screensContainer.localPosition.x > 0)
                        {
                            NextScreenCommand();
                        }
                        else
                        {
                            PrevScreenCommand();
                        }
                    }
                    else
                    {
                        // Slow drags snap to whichever recorded page position is nearest where the
                        // content was released.
                        _lerp = true;
                        _lerp_target = FindClosestFrom(_screensContainer.localPosition, _positions);
                        _currentScreen = GetPageforPosition(_lerp_target);
                    }
                }
                else
                {
                    _lerp = true;
                    _lerp_target = FindClosestFrom(_screensContainer.localPosition, _positions);
                    _currentScreen = GetPageforPosition(_lerp_target);
                }
            }
        }

        /// <summary>
        /// Any drag stops easing so the finger controls the content. The _startDrag flag runs
        /// OnBeginDrag once per gesture and is reset in OnEndDrag.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            _lerp = false;
            if (_startDrag) {
                OnBeginDrag(eventData);
                _startDrag = false;
            }

        }

        /// <summary>
        /// When off, every drag snaps to the nearest page whatever its speed; FastSwipeThreshold is
        /// measured in content local units.
        /// </summary>
        public bool UseFastSwipe = true;
        public int FastSwipeThreshold = 100;
        private bool fastSwipe = false;
    }
}
