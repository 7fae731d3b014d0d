/*
 * Turns three UI sliders into a body-shape value and reports it. Initialize must run first. It
 * stores the avatar editor, subscribes to its update event and loads the working recipe's shape
 * into the sliders. It does this with the recalibrating flag raised, so those writes raise
 * nothing. After that, any slider change while the component is enabled rebuilds a
 * CharacterDNAValues from all three sliders and raises BodyProportionsChangedEvent. OnDestroy
 * drops the avatar editor subscription.
 */
namespace TORLAVAN.Student.View.Components
{
    using System;
    using TORLAVAN.Content;
    using TORLAVAN.Model.Data.Content;
    using TORLAVAN.UMA;
    using UnityEngine;
    using UnityEngine.UI;

    public class CharacterEditor : MonoBehaviour
    {
        /// <summary>
        /// Starts with an empty delegate, so it can be raised without a null check.
        /// </summary>
        public event Action<CharacterDNAValues> BodyProportionsChangedEvent = delegate { };

        #region Public Variables
        public bool IsShowing {get; private set; }
        public Slider sliderHeight => _sliderHeight;
        public Slider sliderBelly => _sliderBelly;
        public Slider sliderJaw => _sliderJaw;
        #endregion

        #region Exposed Variables
        [Header("Components")]
        [SerializeField]
        private Slider _sliderHeight    = default;
        [SerializeField]
        private Slider _sliderBelly     = default;
        [SerializeField]
        private Slider _sliderJaw       = default;
        #endregion

        #region Private Variables
        /// <summary>
        /// True only inside Initialize; HandleSliderChanged skips the event while it is set,
        /// because assigning Slider.value triggers onValueChanged.
        /// </summary>
        private bool recalibrating;
        private IAvatarEditor AvatarEditor;
        #endregion

        
        
        /// <summary>
        /// Height drives three outputs: limbs and body both lerp across 0.1 to 0.5, and scaleY
        /// lerps across 0.2 to 0.6. At height 0.5 that gives 0.3, 0.3 and 0.4. Arguments go by
        /// position, so the struct's body field receives scaleY, arm receives body and leg receives
        /// limbs.
        /// </summary>
        public CharacterDNAValues GetCurrentDNAValues()
        {
            float height        = sliderHeight.value;
            float limbs         = Mathf.Lerp(0.1f, 0.5f, height);
            float body          = Mathf.Lerp(0.1f, 0.5f, height);
            float scaleY        = Mathf.Lerp(0.2f, 0.6f, height);
            
            float belly         = sliderBelly.value;
            float jaw           = sliderJaw.value;
            
            return new CharacterDNAValues(scaleY, body, limbs, jaw, belly);
        }

        #region Private MonoBehaviour Functions
        private void OnEnable()
        {
            sliderHeight.onValueChanged.AddListener(HandleSliderChanged);
            sliderBelly .onValueChanged.AddListener(HandleSliderChanged);
            sliderJaw   .onValueChanged.AddListener(HandleSliderChanged);
        }

        private void OnDisable()
        {
            // RemoveAllListeners clears every runtime listener on these sliders, not just the
            // handlers OnEnable added.
            sliderHeight.onValueChanged.RemoveAllListeners();
            sliderBelly.onValueChanged.RemoveAllListeners();
            sliderJaw.onValueChanged.RemoveAllListeners();
        }
        
        private void OnDestroy()
        {
            if(AvatarEditor != null)
            {
                AvatarEditor.AvatarUpdatedEvent -= HandleAvatarUpdatedEvent;
            }
        }
        #endregion

        #region Public Functions
        public void Initialize(IAvatarEditor avatarEditor)
        {
            AvatarEditor = avatarEditor;
            var recipe = AvatarEditor.WorkingRecipe;
            AvatarEditor.AvatarUpdatedEvent += HandleAvatarUpdatedEvent;

            recalibrating       = true;
            
            // Uses the same 0.2 and 0.6 bounds that GetCurrentDNAValues lerps scaleY across.
            sliderHeight.value  = UtilsMath.GetScalarBetween(recipe.dnaShape.bodyLength, 0.2f, 0.6f);
            sliderBelly.value   = recipe.dnaShape.bellySize;
            sliderJaw.value     = recipe.dnaShape.JawSize;

            recalibrating       = false;
        }
        #endregion

        #region Private Functions
        private void HandleSliderChanged(float amount)
        {
            if(recalibrating == false)
            {
                BodyProportionsChangedEvent(GetCurrentDNAValues());
            }
        }

        private void HandleAvatarUpdatedEvent()
        {

        }
        #endregion
    }

}
