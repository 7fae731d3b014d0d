/*
 * Shows a classroom-reward popup for one award and returns a coroutine that ends only when the
 * player closes it, so callers can show awards one after another. Start hides the canvas and
 * begins loading the guide character. DisplayReward activates the object, blocks input, fills in
 * the date and points, then waits for the guide, plays the intro, counts the profile badge's craft
 * points up and waits for popupHiddenEvent. Closing plays the outro, re-enables the profile
 * button, releases the input blocker and raises that event.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.UMA;
using TORLAVAN.Model;
using TORLAVAN.Student.View.Components;
using System;

namespace TORLAVAN.Student.View
{
    public class ClassroomRewardsPopup : MonoBehaviour
    {
        /// <summary>
        /// Starts with an empty handler so raising it in CloseImpl needs no null check; subscribers
        /// remove themselves once called.
        /// </summary>
        event Action popupHiddenEvent = () => { };

        private const float COUNT_UP_TIME = 1f;

        [Header( "Components" )]
        [SerializeField] private Text dateField;
        [SerializeField] private Text pointsField;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button newCloseButton;
        [SerializeField] private ScreenAnimator screenAnimator;
        [SerializeField] private GameObject profileBadgeContainer;
        [SerializeField] private UMACharacterController guideCharacter;

        private ProfileBadge profileBadge;
        /// <summary>
        /// Looked up lazily among the container's children and cached; stays null, and is searched
        /// again, until a badge exists.
        /// </summary>
        private ProfileBadge ProfileBadge
        {
            get
            {
                if (profileBadge == null )
                {
                    profileBadge = profileBadgeContainer.GetComponentInChildren<ProfileBadge>();
                }

                return profileBadge;
            }
        }

        private Button profileButton;
        /// <summary>
        /// Only searched once a badge exists; callers poll this until it is non-null.
        /// </summary>
        private Button ProfileButton
        {
            get
            {
                if (profileButton == null && ProfileBadge != null )
                {
                    profileButton = ProfileBadge.GetComponentInChildren<Button>();
                }

                return profileButton;
            }
        }

        private void Start()
        {
            closeButton.onClick.AddListener( OnCloseButton );

            if( newCloseButton )
            {
                newCloseButton.onClick.AddListener( OnCloseButton );
            }

            canvasGroup.alpha = 0f;

            // Loading starts here, and DisplayPopupImpl waits on HasCharacterLoaded before playing
            // the intro.
            StartCoroutine( LoadGuide( UMADefsGuides.GetRecipeForGuide( StudentProxy.instance.guide, ItemProxy.instance.CurrentGuideType ) ) );
        }

        public YieldInstruction DisplayReward( int points, string dateString )
        {
            gameObject.SetActive( true );
            // Paired with UnregisterBlocker in CloseImpl, so input stays blocked until the popup
            // is closed.
            InputBlockerProxy.instance.RegisterBlocker( this );

            dateField.text = FormatDate( dateString );
            pointsField.text = FormatPoints( points );

            return StartCoroutine( DisplayPopupImpl( points ) );
        }

        private IEnumerator LoadGuide( UMACharacterRecipe recipe )
        {
            guideCharacter.LoadCharacter( recipe, true );

            while( guideCharacter.HasCharacterLoaded == false )
            {
                yield return null;
            }
        }

        private IEnumerator DisplayPopupImpl( int pointsToAdd )
        {
            yield return WaitForGuideToLoad();
            yield return screenAnimator.PlayIntro();
            guideCharacter.PlayAnimation( "TwoThumbsUp" );

            // Waits frame by frame for the badge's button, then disables it while the popup is up.
            while( ProfileButton == null )
            {
                yield return null;
            }

            ProfileButton.enabled = false;

            // Started without waiting, so the counter runs while the loop below waits for the
            // close.
            StartCoroutine( Countup( pointsToAdd ) );

            bool popupVisible = true;
            Action callback = null;
            // Removes itself when called, so a later popup's close does not reach this finished
            // coroutine.
            callback = () =>
            {
                popupVisible = false;
                popupHiddenEvent -= callback;
            };
            popupHiddenEvent += callback;

            while( popupVisible )
            {
                yield return null;
            }

            ProfileButton.enabled = true;
        }

        private IEnumerator Countup( int pointsToAdd )
        {
            float start = Time.timeSinceLevelLoad;
            float now = start;
            float stop = now + COUNT_UP_TIME;

            while( ProfileButton == null )
            {
                yield return null;
            }

            int startAmount = ProfileBadge.CraftPoints;
            int targetAmount = startAmount + pointsToAdd;

            bool interrupted = false;
            Action interrupt = null;
            interrupt = () =>
            {
                interrupted = true;
                popupHiddenEvent -= interrupt;
            };

            while( now < stop && interrupted == false )
            {
                now = Time.timeSinceLevelLoad;
                // InverseLerp clamps to 0..1, so once now passes stop the value is exactly the
                // target; for 100 points plus 50, half a second in gives (int)125.0 = 125.
                float normalizedValue = Mathf.InverseLerp( start, stop, now );
                int displayValue = (int)Mathf.Lerp( startAmount, targetAmount, normalizedValue );

                ProfileBadge.SetCraftPoints( displayValue, animateCraftpoints: true );

                yield return null;
            }

            popupHiddenEvent -= interrupt;
        }

        private void OnCloseButton()
        {
            StartCoroutine( CloseImpl() );
        }

        private IEnumerator CloseImpl()
        {
            // The event fires only after the outro, so a caller yielding on DisplayReward starts
            // the next popup once this one has animated out.
            yield return screenAnimator.PlayOutro();

            if( ProfileButton != null )
            {
                ProfileButton.enabled = true;
            }

            InputBlockerProxy.instance.UnregisterBlocker( this );

            popupHiddenEvent();
        }

        private YieldInstruction WaitForGuideToLoad()
        {
            return StartCoroutine( DoWaitForGuide() );
        }

        private IEnumerator DoWaitForGuide()
        {
            while( guideCharacter.HasCharacterLoaded == false )
            {
                yield return null;
            }
        }

        private string FormatDate( string dateString )
        {
            return dateString;
        }

        private string FormatPoints( int points )
        {
            // Positive values and zero use the first section, negatives the second: 25 gives
            // "+25", 0 gives "+0", -5 gives "-5".
            return points.ToString( "+0;-#" );
        }
    }
}
