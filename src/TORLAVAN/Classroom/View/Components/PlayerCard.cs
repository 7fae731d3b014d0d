/*
 * Drives one student card used on both the register and rewards screens. Setup fills the name
 * texts, avatars and animator, then SetOverlay fixes the screen mode, which gates dragging and the
 * reward badge. Selection is stored as the outline object's active state. SetRewards recolours the
 * badge and picks a floater animation from the score change. Clicks, flips and selection changes
 * go out through events, and drags are forwarded to the ScreenRewards view. Setup must run before
 * Flip or SkipAnimation, because it is where the animator is fetched.
 */
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Users;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace TORLAVAN.Classroom.View.Components
{
    public class PlayerCard : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public delegate void RegisterCardEvent(PlayerCard card);
        public event RegisterCardEvent onCardFlippedEvent = delegate { };
        public event Action<PlayerCard, bool> cardToggledEvent = delegate { };
        public event Action<PlayerCard> onButtonPressedEvent = delegate { };

        private ScreenRewards view;
        public ScreenRewards View
        {
            get { return view; }
            set { view = value; }
        }

        [Header("Register")]
        [SerializeField] private Text[] topNameText;
        [SerializeField] private Text[] bottomNameText;
        [SerializeField] private Text[] FullNameText;
        [SerializeField] private Image[] Avatar;
        [SerializeField] private Image[] TicksAndCrosses;
        [SerializeField] private GameObject largeCard;
        [SerializeField] private GameObject smallCard;

        [Header("Reward")]
        [SerializeField] private GameObject rewardContainer;
        [SerializeField] private Text rewardValue;
        [SerializeField] private GameObject outline;
        [SerializeField] private Color positiveColor;
        [SerializeField] private Color negativeColor;
        [SerializeField] private Color outlineColor;
        [SerializeField] private Image rewardImage;
        [SerializeField] private Button button;
        [SerializeField] private PlayerCardFloater floater;

        private Animator animator;
        private int score = 0;

        public Button Button { get { return button; } private set { button = value; } }

        /// <summary>
        /// Reads back from the outline's active state, so the outline object is the only record of
        /// selection; setting it also recolours the reward badge.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return outline.activeSelf;
            }

            set
            {
                outline.SetActive(value);
                UpdateColor(score, value);
            }
        }

        /// <summary>
        /// Has a public setter and is not assigned anywhere in this class, so OnDrag, OnEndDrag and
        /// click handling depend on whoever sets it.
        /// </summary>
        public bool IsDragging { get; set; }
        public RectTransform RectTrans { get; private set; }
        public StudentVO Student { get; private set; }
        public bool IsFlipped { get; private set; }

        private CurrentScreen _currentScreen = CurrentScreen.Register;
        private CurrentScreen currentScreen
        {
            get { return _currentScreen; }
            set { _currentScreen = value; }
        }


        public enum CurrentScreen
        {
            Rewards,
            Register
        }

        /// <summary>
        /// Dragging can only begin on the rewards screen; on the register screen all three drag
        /// callbacks do nothing.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if(currentScreen == CurrentScreen.Rewards)
            {
                View.StartDrag(this, eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (IsDragging && currentScreen == CurrentScreen.Rewards)
            {
                View.Dragging(this, eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (IsDragging && currentScreen == CurrentScreen.Rewards)
            {
                View.EndDrag(this, eventData);
            }
        }

        /// <summary>
        /// Raises cardToggledEvent only if the card was not already selected, so repeated calls
        /// notify once.
        /// </summary>
        public void Select()
        {
            var prevSelected = IsSelected;
            IsSelected = true;
            if(prevSelected == false)
                cardToggledEvent(this, IsSelected);
        }

        public void Deselect()
        {
            var prevSelected = IsSelected;
            IsSelected = false;
            if (prevSelected == true)
                cardToggledEvent(this, IsSelected);
        }


        public void ToggleSelected()
        {
            IsSelected = !IsSelected;
            cardToggledEvent(this, IsSelected);
        }
   
        protected void Awake()
        {
            RectTrans = GetComponent<RectTransform>();
        }

        protected void OnEnable()
        {
            // Removing first keeps a single listener even if OnEnable runs again without a
            // matching OnDisable.
            Button.onClick.RemoveListener(OnButtonClicked);
            Button.onClick.AddListener(OnButtonClicked);
        }

        protected void OnDisable()
        {
            Button.onClick.RemoveListener(OnButtonClicked);
        }

        private void OnButtonClicked()
        {
            if (!IsDragging)
            {
                onButtonPressedEvent(this);
            }
        }

        public void OnDestroy()
        {
            Button.onClick.RemoveAllListeners();
        }

        public void Setup(StudentVO student, CurrentScreen screen, bool flipped, bool useSmall)
        {
            largeCard.SetActive(!useSmall);
            smallCard.SetActive(useSmall);
            // Uses the score held before this call; a new card starts at 0, so its floater stays
            // hidden until SetRewards gives it a nonzero score.
            floater.gameObject.SetActive(score != 0);
            IsFlipped = flipped;
            outline.GetComponent<Image>().color = outlineColor;
            
            student.LoadProfileImageFromCache();

            foreach (Text t in topNameText)
            {
                // With ShowFirstBeforeLastName the top text gets the first name and the bottom
                // text the last name; otherwise they swap.
                t.text = GeneralSettingsProxy.instance.ShowFirstBeforeLastName ? student.firstName : student.lastName;
            }

            foreach (Text t in bottomNameText)
            {
                t.text = GeneralSettingsProxy.instance.ShowFirstBeforeLastName ? student.lastName : student.firstName;
            }

            foreach (Text t in FullNameText)
            {
                t.text = FormattedUsername(student, !useSmall);
            }

            foreach (Image i in Avatar)
            {
                i.sprite = student.ProfileImage;
            }

            animator = GetComponentInChildren<Animator>();
            animator.SetBool("Initialized", true);
            animator.SetBool("IsFlipped", IsFlipped);

            Student = student;

            // Fixes the screen mode, removes the tick and cross images outside the register screen
            // and reapplies whatever score the badge text holds.
            SetOverlay(screen);
        }

        public void SkipAnimation()
        {
            // Advancing the animator by one frame's delta right after the trigger makes the skip
            // take effect at once rather than on the next frame.
            animator.SetTrigger("Skip");
            animator.Update(Time.deltaTime);
        }

        /// <summary>
        /// Example: with ShowFirstBeforeLastName true, first name X and last name Y give "X Y", or
        /// X and Y on separate lines when multiLine is true; with the setting false the order is Y
        /// then X.
        /// </summary>
        private string FormattedUsername(StudentVO user, bool multiLine = false)
        {
            string retVal = "";
            retVal += GeneralSettingsProxy.instance.ShowFirstBeforeLastName ? user.firstName : user.lastName;

            if (multiLine)
            {
                retVal += Environment.NewLine;
            }
            else
            {
                retVal += " ";
            }


            retVal += GeneralSettingsProxy.instance.ShowFirstBeforeLastName ? user.lastName : user.firstName;

            return retVal;
        }

        public void Flip()
        {
            // Requests are ignored while layer 0 is not in a state tagged Idle, so the flag and
            // the event change only when no flip is animating.
            if (!animator.GetCurrentAnimatorStateInfo(0).IsTag("Idle"))
                return;

            IsFlipped = !IsFlipped;
            animator.SetBool("IsFlipped", IsFlipped);

            onCardFlippedEvent(this);
        }

        /// <summary>
        /// Example: going from 2 to 5 gives delta 3 and plays Reward, 5 to 1 plays Punish, and an
        /// unchanged score plays nothing; instant plays Display whatever the change.
        /// </summary>
        public void SetRewards(int score, bool instant = false)
        {
            var prevScore = this.score;
            this.score = score;
            rewardContainer.SetActive(currentScreen == CurrentScreen.Rewards && score != 0);
            rewardValue.text = score.ToString();
            UpdateColor(score, IsSelected);
            if (score != 0)
                floater.gameObject.SetActive(true);

            int delta = this.score - prevScore;

            if(instant)
            {
                floater.Display();
            }
            else
            {
                if (delta > 0)
                    floater.Reward();
                else if (delta < 0)
                    floater.Punish();
            }
        }

        private void UpdateColor(int score, bool outlined)
        {
            // A selected card takes the outline colour; otherwise a positive score uses
            // positiveColor and zero or negative uses negativeColor.
            rewardImage.color = outlined? outline.GetComponent<Image>().color : score > 0 ? positiveColor : negativeColor; 
        }

        private void SetOverlay(CurrentScreen value)
        {
            currentScreen = value;

            foreach (Image i in TicksAndCrosses)
            {
                // The null check skips entries already destroyed by an earlier call, since a
                // destroyed Unity object compares equal to null.
                if (value != CurrentScreen.Register && i != null)
                {
                    Destroy(i.gameObject);
                }
            }

            // Reapplies the score shown in the badge so its visibility follows the screen mode
            // just set; as a non-instant call it animates only if the parsed value differs from
            // the stored score.
            if(int.TryParse(rewardValue.text, out int s))
            {
                SetRewards(s);
            }          
        }
    }
}
