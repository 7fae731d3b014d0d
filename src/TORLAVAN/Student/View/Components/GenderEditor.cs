/*
 * Two gender toggles that raise GenderChangedEvent with the chosen gender. Initialize copies the
 * working recipe's gender into the toggles under the initializing flag, so that sync does not echo
 * back as an event. Listeners exist only while the component is enabled. For monster avatars none
 * are added and the whole gender section is hidden.
 */
namespace TORLAVAN.Student.View.Components
{
    using System;
    using TORLAVAN.Content;
    using TORLAVAN.Model;
    using UMA;
    using UnityEngine;
    using UnityEngine.UI;

    public class GenderEditor : MonoBehaviour
    {
        public event Action<CharacterGender> GenderChangedEvent = delegate { };

        #region Exposed Variables
        [Header("Components")]
        [SerializeField]
        private GameObject genderRoot          = default;
        [SerializeField]
        private Toggle buttonMale               = default;
        [SerializeField]
        private Toggle buttonFemale             = default;
        #endregion

        #region Private Variables
        private bool initializing;
        #endregion

        #region MonoBehaviour
        protected void OnEnable()
        {
            // ✅ 몬스터인 경우
            if (ItemProxy.instance.CurrentUMAType == UMAType.Monster)
            {
                genderRoot.SetActive(false);
                return;
            }
            
            // Each lambda fixes the gender its toggle stands for, so one handler serves both
            // toggles.
            buttonMale.onValueChanged.AddListener((bool isOn) => { HandleGenderToggled(isOn, CharacterGender.Boy); });
            buttonFemale.onValueChanged.AddListener((bool isOn) => { HandleGenderToggled(isOn, CharacterGender.Girl); });
        }

        protected void OnDisable()
        {
            buttonMale.onValueChanged.RemoveAllListeners();
            buttonFemale.onValueChanged.RemoveAllListeners();
        }
        #endregion

        #region Public Functions
        public void Initialize(IAvatarEditor avatarEditor)
        {
            initializing       = true;
            // A gender other than Boy or Girl leaves both toggles off.
            buttonMale.isOn    = (avatarEditor.WorkingRecipe.gender == CharacterGender.Boy);
            buttonFemale.isOn  = (avatarEditor.WorkingRecipe.gender == CharacterGender.Girl);
            initializing       = false;
        }
        #endregion

        #region Private Functions
        private void HandleGenderToggled(bool isOn, CharacterGender gender)
        {
            // Turn-off notifications are dropped, so only the toggle being switched on reports a
            // gender.
            if(isOn == false || initializing)
            {
                return;
            }

            GenderChangedEvent(gender);
        }
        #endregion
    }
}
