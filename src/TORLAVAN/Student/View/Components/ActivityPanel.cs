/*
 * Shows one activity set as a tile. Setup stores the set, loads the first activity's local
 * thumbnail into a texture and sets the title from the course proxy. It then picks an animator
 * state and button availability in SetState, and turns on at most one medal badge. The panel owns
 * the texture it creates and destroys it in OnDestroy. Show and Hide only change the alpha of the
 * CanvasGroup found in Awake, so Awake must run before either of them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.Components
{
	public class ActivityPanel : MonoBehaviour
	{
		[Header("Components")]
		[SerializeField] Text _textTitle = null;
		[SerializeField] RawImage _imageTexture = null;
		[SerializeField] Image _imageBadgeBlue = null;
		[SerializeField] Image _imageBadgeGreen = null;
		[SerializeField] Image _imageBadgeGold = null;
		[SerializeField] Image _imageBadgeSilver = null;
		[SerializeField] Image _imageBadgeBronze = null;
		[SerializeField] Image _imageBadgeBase = null;
		[SerializeField] Image challengeIcon;

		[SerializeField] Button _button = null;
		[SerializeField] Animator stateAnimator;
		[SerializeField] Color idleColor = new Color(216, 216, 216, 255);
		/// <summary>
		/// The trigger hashes are computed once per instance, and the names must match trigger
		/// parameters on stateAnimator.
		/// </summary>
		readonly int COMPLETED_HASH = Animator.StringToHash("completed");
		readonly int BEING_GRADED_HASH = Animator.StringToHash("beingGraded");
		readonly int UNLOCKED_HASH = Animator.StringToHash("unlocked");

		CanvasGroup canvasGroup;
		/// <summary>
		/// Texture created by Setup and owned by this panel; it is released in OnDestroy.
		/// </summary>
		Texture2D loadedTexture;

		public TORLAVAN.Model.Data.Content.ActivitySetVO activity { get; private set; }
		public RectTransform rectTransform { get; private set; }
		public Button button { get { return _button; } }

		private void Awake()
		{
			// Takes the first CanvasGroup on this object or its children, which Show and Hide
			// depend on.
			canvasGroup = gameObject.GetComponentInChildren<CanvasGroup>();
		}

		void OnDestroy()
		{
			if (loadedTexture != null)
				Destroy(loadedTexture);
		}


		public void Setup(TORLAVAN.Model.Data.Content.ActivitySetVO activitySet)
		{

			activity = activitySet;
			rectTransform = GetComponent<RectTransform>();
			string texturePath;
			if(activitySet.Activities.Count>0)
			{
				// Only the first activity's thumbnail is used for the whole set.
				texturePath= activitySet.Activities[0].LocalThumbnailPath;
				if(!string.IsNullOrEmpty(texturePath))
				{
					// The texture is created and kept for destruction even when no bytes are read;
					// in that case the RawImage keeps whatever texture it had.
					Texture2D texture2D = new Texture2D(0, 0);
					loadedTexture = texture2D;
					
					byte[] imageBytes = TORLAVAN.Model.FileSystemProxy.instance.ReadAllBytes(texturePath, TORLAVAN.Model.FileSystemProxy.ErrorResponse.Ignore);
					if(imageBytes.Length > 0)
					{
						
						texture2D.LoadImage(imageBytes);
						_imageTexture.texture = texture2D;
					}
					
				}
			}
			else
			{
				Debug.LogError("ActivitySet: " + activitySet.ActivitySetID + " has no activities!");
			}

			SetState(activitySet);

			_textTitle.text = TORLAVAN.Model.CourseProxy.instance.GetActivityName(activitySet);


			// Update progress
			_imageBadgeBronze.gameObject.SetActive(false);
			_imageBadgeSilver.gameObject.SetActive(false);
			_imageBadgeGold.gameObject.SetActive(false);
			_imageBadgeBlue.gameObject.SetActive(false);
			_imageBadgeGreen.gameObject.SetActive(false);

			// The base badge gets idleColor only when no medal is held, and white otherwise. All
			// colored badges were hidden just above, so the switch shows only the matching one;
			// Medal.None matches no case and leaves all of them hidden.
			_imageBadgeBase.color = (TORLAVAN.RCF.StudentProgressProxy.instance.GetCurrentMedal(activitySet) == TORLAVAN.RCF.Medal.None) ? idleColor : Color.white;
			switch (TORLAVAN.RCF.StudentProgressProxy.instance.GetCurrentMedal(activitySet))
			{
				case TORLAVAN.RCF.Medal.Gold:
					_imageBadgeGold.gameObject.SetActive(true);
					break;

				case TORLAVAN.RCF.Medal.Silver:
					_imageBadgeSilver.gameObject.SetActive(true);
					break;

				case TORLAVAN.RCF.Medal.Bronze:
					_imageBadgeBronze.gameObject.SetActive(true);
					break;
				case TORLAVAN.RCF.Medal.Blue:
					_imageBadgeBlue.gameObject.SetActive(true);
					break;
				case TORLAVAN.RCF.Medal.Green:
					_imageBadgeGreen.gameObject.SetActive(true);
					break;

			}

		}

		public void Show()
		{
			canvasGroup.alpha = 1;
		}

		public void Hide()
		{
			canvasGroup.alpha = 0;
		}


		public void Unload()
		{
		
		}

		void SetState(TORLAVAN.Model.Data.Content.ActivitySetVO activitySet)
		{
			// Starts non-interactable so that a locked set stays disabled when the method returns
			// early.
			button.interactable = false;
			challengeIcon.enabled = (activitySet.Mode == TORLAVAN.Model.Data.Content.ActivitySetVO.ActivityMode.ItemBasedChallenge);

			if (TORLAVAN.RCF.StudentProgressProxy.instance.IsActivityLocked(activitySet))
			{
				button.interactable = false;
				return;
			}
			// Open-gradable sets get the being-graded trigger before the passed check, so they
			// never receive the completed trigger here.
			if(activitySet.gradableType == TORLAVAN.Model.Data.Content.ActivityVO.GradableType.OpenGradable)
			{
				stateAnimator.SetTrigger(BEING_GRADED_HASH);	
			}
			else if (TORLAVAN.RCF.StudentProgressProxy.instance.IsActivityPassed(activitySet, false))
			{
				//animator trigger COMPLETED
				stateAnimator.SetTrigger(COMPLETED_HASH);
				
			}
			else
			{
				stateAnimator.SetTrigger(UNLOCKED_HASH);
			}
			// Reached only for unlocked sets, after exactly one of the three triggers has been
			// set.
			button.interactable = true;

		}
	}
}
