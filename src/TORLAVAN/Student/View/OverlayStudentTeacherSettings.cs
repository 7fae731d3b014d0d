using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Model;
using TORLAVAN.View;
using Analytics;

namespace TORLAVAN.Student.View
{
    /// <summary>
    /// Teacher settings screen for student
    /// </summary>
    public class OverlayStudentTeacherSettings : AbstractTORLAVANView
    {
        #region Unity Inspector Lookup

        [Header("Components")]
        /// <summary>
        /// Button close
        /// </summary>
        [SerializeField]
        private Button _buttonClose = null;
        /// <summary>
        /// Button logout effectively logout teacher
        /// allowing students to login.
        /// </summary>
        [SerializeField]
        private Button _buttonLogout = null;
        /// <summary>
        /// Music slider adjusting music volume.
        /// </summary>
        [SerializeField]
        private Slider musicSlider = null;
        /// <summary>
        /// SFX slider, sound effects volume adjusting
        /// </summary>
        [SerializeField]
        private Slider sfxSlider = null;
        /// <summary>
        /// Screen animator
        /// </summary>
        [SerializeField]
        private ScreenAnimator screenAnimator = null;

        #endregion
        //.........................................................................................
        #region View API
        /// <summary>
        /// On screen load, add button listeners
        /// </summary>
        protected override void OnCreate()
        {
            // Add button listeners
            _buttonClose.onClick.AddListener(HandleClosePressed);
            // The logout button runs HandleQuitPressed. That handler logs out or returns to the
            // dashboard depending on the child lock.
            _buttonLogout.onClick.AddListener(HandleQuitPressed);

            // The sliders are set before their listeners are attached, so loading the stored
            // volumes does not echo back into AudioProxy.
            musicSlider.value = AudioProxy.instance.MusicVolume;
            sfxSlider.value = AudioProxy.instance.SFXVolume;

            musicSlider.onValueChanged.AddListener(ChangeMusic);
            sfxSlider.onValueChanged.AddListener(ChangeEffects);
        }
        /// <summary>
        /// In destroy view, remove button listeners
        /// </summary>
        public override void DestroyView()
        {
            // Removes the same method-group delegates added in OnCreate. Delegates to the same
            // method and target compare equal, so RemoveListener finds them.
            base.DestroyView();

            _buttonClose.onClick.RemoveListener(HandleClosePressed);
            _buttonLogout.onClick.RemoveListener(HandleQuitPressed);
            musicSlider.onValueChanged.RemoveListener(ChangeMusic);
            sfxSlider.onValueChanged.RemoveListener(ChangeEffects);
        }
        #endregion
        //.........................................................................................

        /// <summary>
        /// Show start event to state analtics screen.
        /// </summary>
        /// <param name="data"></param>
        protected override void OnShowStart(object data)
        {
            base.OnShowStart(data);

            screenAnimator.PlayIntro();

            // Analytics name that marks this screen as opened while playing as a student.
            AnalyticsTrackerProxy.instance.RegisterScreenView("Teacher Settings (Playing as Student)");

        }
        /// <summary>
        /// Set the music volume
        /// </summary>
        /// <param name="value"></param>
        private void ChangeMusic(float value)
        {
            // Volume changes apply live. SaveMusicSettings is called only from HideAndQuit, so
            // leaving through the close button never calls it.
            AudioProxy.instance.MusicVolume = value;
        }
        /// <summary>
        /// Set the sound effects volume
        /// </summary>
        /// <param name="value"></param>
        private void ChangeEffects(float value)
        {
            AudioProxy.instance.SFXVolume = value;
        }
        /// <summary>
        /// On close button pressed register button click in analytics
        /// and then close form teacher settings.
        /// </summary>
        private void HandleClosePressed()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Close");
            StartCoroutine(HideAndClose());
        }
        /// <summary>
        /// On quit button pressed, analytics with button click
        /// </summary>
        private void HandleQuitPressed()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Quit");
            StartCoroutine(HideAndQuit());
        }

        #region Hide Screen Coroutines

        /// <summary>
        /// Hide and close
        /// </summary>
        private IEnumerator HideAndClose()
        {
            yield return screenAnimator.PlayOutro();

            CloseOverlay(this);
        }
        /// <summary>
        /// Hide and quit, saving the music settings first.
        /// </summary>
        private IEnumerator HideAndQuit()
        {
            // Save the music settings
            if (UserProxy.instance.userAudioVO != null)
                UserProxy.instance.userAudioVO.SaveMusicSettings();

            // Settings are saved above, before the outro starts. When userAudioVO is null, nothing
            // is saved.
            yield return screenAnimator.PlayOutro();

            // With the child lock enabled, the session ends at the login screen. Otherwise the
            // user stays logged in and returns to the dashboard.
            if (UserProxy.instance.TeacherChildLockEnabled)
            {
                // If we are using the child lock (enabled) then we can safely just log out
                UserProxy.instance.Logout(UserProxy.OnLogOutScreen.LoginScreen);
            }
            else
            {
                SubscriptionBasedActions.GoBackToDashboard();
            }
        }
        #endregion
    }
}
