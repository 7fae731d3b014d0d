using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Services;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Content;
using TORLAVAN.UMA;
using Analytics;
using TMPro;

namespace TORLAVAN.Student.View
{
    /// <summary>
    /// Student settings data class to
    /// presets current toggles shown
    /// </summary>
    public class StudentSettingsData
    {
        /// <summary>
        /// The toggle that should start activated
        /// </summary>
        public readonly string TabToSelect;
        /// <summary>
        /// Whether the screen should close with join class
        /// </summary>
        public readonly bool CloseOnJoinClass;
        /// <summary>
        /// Student settings data constructor to 
        /// preset first toggle selected
        /// </summary>
        /// <param name="tabToSelect"></param>
        /// <param name="closeOnJoinClass"></param>
        public StudentSettingsData(string tabToSelect, bool closeOnJoinClass)
        {
            TabToSelect = tabToSelect;
            CloseOnJoinClass = closeOnJoinClass;
        }
    }
    /// <summary>
    /// Student settings overlay screen class to 
    /// allow settings changes (logout / quit / settings etc.) while in class
    /// </summary>
    public class OverlayStudentSettings : AbstractTORLAVANView
    {
        //.........................................................................................
        #region Unity Inspector Lookup

        /// <summary>
        /// Settings toggle name, used to check for first tab
        /// to open when screen opens from another screen.
        /// </summary>
        public const string TOGGLE_SETTINGS_NAME = "Toggle_Settings";
        /// <summary>
        /// Join class toggle name, used to check for first tab
        /// to open when screen opens from join class screen.
        /// </summary>
        public const string TOGGLE_JOIN_CLASS_NAME = "Toggle_Join_Class";
        /// <summary>
        /// Add a course toggle name, used to check for first tab
        /// to open when screen opens from add a course screen.
        /// </summary>
        public const string TOGGLE_ADD_A_COURSE = "Toggle_My_Courses";

        [Header("Components")]
        /// <summary>
        /// Fader animator controller
        /// </summary>
        [SerializeField]
        private Animator faderController = null;
        /// <summary>
        /// Animator for the screen in / out
        /// </summary>
        [SerializeField]
        private ScreenAnimator screenAnimator = null;
        /// <summary>
        /// Student settings data
        /// </summary>
        public StudentSettingsData StudentSettingsData { get; private set; }
        /// <summary>
        /// The GameObject to enable once animation completes.
        /// </summary>
        [SerializeField]
        private GameObject contentRoot = null;
        /// <summary>
        /// Close button.
        /// </summary>
        [SerializeField]
        private Button buttonClose = null;
        /// <summary>
        /// Button when logging out
        /// </summary>
        [SerializeField]
        private Button buttonLogout = null;
        /// <summary>
        /// Button when quitting the game
        /// </summary>
        [SerializeField]
        private Button buttonQuit = null;
        /// <summary>
        /// These rect trans enable / disable during logout sequence
        /// </summary>
        public RectTransform[] logoutToggle = null;
        /// <summary>
        /// Top build in toggle scripts
        /// Used to toggle left side tabs to case specific panel
        /// </summary>
        [SerializeField]
        private List<ToggleToGameObject> toggleSet = null;
        /// <summary>
        /// Text into join class screen
        /// </summary>
        [SerializeField]
        private Text joinClassText = null;
        /// <summary>
        /// Right portion of the join class panel
        /// </summary>
        [SerializeField]
        private GameObject joinClassRightPortion = null;
        /// <summary>
        /// Join class info text
        /// </summary>
        [SerializeField]
        private TMP_Text text_SolrarelJoinClassInfo = null;
        /// <summary>
        /// UI Camera
        /// </summary>
        [SerializeField]
        private Camera UiCamera = null;
        #endregion
        //.........................................................................................
        #region View API

        /// <summary>
        /// For screen setup, add the close button listener and
        /// set the animations to fade in
        /// </summary>
        protected override void OnCreate()
        {
            // On create instantiate the buttons on click listeners.
            buttonClose.onClick.AddListener(OnButtonClose);

            // On create set the fader trigger to fade in.
            faderController.SetTrigger("instant");
            // Both triggers are set in this order on the same frame. The names must match
            // parameters in the fader's animator controller.
            faderController.SetTrigger("fade_in");
        }
        /// <summary>
        /// On destroy view, remove button listeners
        /// </summary>
        public override void DestroyView()
        {
            base.DestroyView();

            // During close of the screen, remove the listener
            buttonClose.onClick.RemoveListener(OnButtonClose);
        }
        /// <summary>
        /// During screen open, select the first tab,
        /// assign the toggles and play the intro animation
        /// </summary>
        /// <param name="data"></param>
        protected override void OnShowStart(object data = null)
        {
            base.OnShowStart(data);

            // Uses the same screen name as CloseOverlayScreen in OnHideStart so the analytics open
            // and close events pair up.
            AnalyticsTrackerProxy.instance.RegisterScreenView("Student Settings");
            // Data that is null or not a StudentSettingsData leaves StudentSettingsData null and
            // keeps the current first tab, which is TOGGLE_SETTINGS_NAME until a caller picks
            // another.
            StudentSettingsData = data as StudentSettingsData;
            if (StudentSettingsData != null)
            {
                firstSelectedToggle = StudentSettingsData.TabToSelect;
            }

            // Must run after firstSelectedToggle is set, because the loop decides which tab starts
            // on.
            AssignTopToggles();

            // Play the intro animation
            screenAnimator.PlayIntro();
        }
        /// <summary>
        /// On hide, register analytics close
        /// </summary>
        protected override void OnHideStart()
        {
            base.OnHideStart();

            AnalyticsTrackerProxy.instance.CloseOverlayScreen("Student Settings");
        }
        #endregion
        //.........................................................................................
        #region Button Functions

        /// <summary>
        /// Set first tab to open, Settings or Join Class 
        /// </summary>
        private string firstSelectedToggle = TOGGLE_SETTINGS_NAME;
        /// <summary>
        /// Assign top toggle functions by using the tab activa and the child activa panel
        /// These two toggles are accepted
        /// Settings / Join Class
        /// </summary>
        private void AssignTopToggles()
        {
            // Every enabled toggle in toggleSet is switched on or off here and gets a
            // value-changed listener.
            for (int i = 0; i < toggleSet.Count; i++)
            {
                // Setup toggle to game object with const loop
                ToggleToGameObject t2go = toggleSet[i];
                // Skip toggles that are disabled
                if (!t2go.Toggle.isActiveAndEnabled)
                {
                    // A disabled toggle keeps whatever isOn and panel state it already had and
                    // gets no listener.
                    Debug.LogWarning($"Toggle '{t2go.Toggle.name}' is (temporarily) disabled!");
                    continue;
                }
                // Set first toggle as active
                t2go.Toggle.isOn = firstSelectedToggle == t2go.Toggle.name;

                // The listener is added after isOn is assigned, so that assignment never reaches
                // it. The direct OnToggleToggled call that follows syncs the panel on first load.
                // The lambda captures the per-iteration t2go, so each listener handles its own
                // toggle.
                t2go.Toggle.onValueChanged.AddListener((bool isOn) =>
                {
                    OnToggleToggled(t2go, isOn);
                });
                // Call method to handle first load
                OnToggleToggled(t2go, t2go.Toggle.isOn);
            }
        }
        /// <summary>
        /// Safe to enable all buttons
        /// </summary>
        protected override void OnShowComplete()
        {
            // Quit and logout get their listeners only once the intro has finished, so neither can
            // start while the screen is still animating in.
            base.OnShowComplete();

            // Add Listeners
            buttonQuit.onClick.AddListener(OnButtonQuit);
            buttonLogout.onClick.AddListener(OnButtonLogout);
        }

        /// <summary>
        /// If user pressed Logout, hide the screen and log out.
        /// </summary>
        private void OnButtonLogout()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Logout");
            // The outro plays first and Logout runs at its end, inside a coroutine on this view.
            StartCoroutine(HideAndLogout());
        }

        /// <summary>
        /// If button quit was pressed
        /// </summary>
        private void OnButtonQuit()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Quit");
            StartCoroutine(HideAndQuit());
        }

        /// <summary>
        /// If button close is pressed.
        /// </summary>
        private void OnButtonClose()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Close");
            StartCoroutine(HideAndClose());
        }

        /// <summary>
        /// Called when ever toggles and being Toggled.
        /// </summary>
        /// <param name="t2go"></param>
        /// <param name="isOn"></param>
        private void OnToggleToggled(ToggleToGameObject t2go, bool isOn)
        {
            // The panel follows its toggle both ways. The guide refresh and analytics run only
            // when a tab turns on, so one tab switch records one click.
            t2go.Activates.SetActive(isOn);

            if (isOn)
            {
                // canEnableGuides is optional per toggle entry.
                if (t2go.canEnableGuides != null)
                {
                    t2go.canEnableGuides.Refresh();
                }

                AnalyticsTrackerProxy.instance.RegisterButtonClick("Toggle " + t2go.Toggle.name);
            }
        }
        /// <summary>
        /// Change music and audio button sound
        /// </summary>
        /// <param name="value"></param>
        private void ChangeMusic(float value)
        {
            AudioProxy.instance.MusicVolume = value;
        }
        /// <summary>
        /// Change sound effects
        /// </summary>
        /// <param name="value"></param>
        private void ChangeEffects(float value)
        {
            AudioProxy.instance.SFXVolume = value;
        }
        #endregion
        //.........................................................................................
        #region Animation

        /// <summary>
        /// Play the outtro and close the overlay.
        /// </summary>
        private IEnumerator HideAndClose()
        {
            // CloseOverlay waits for the outro to finish.
            yield return screenAnimator.PlayOutro();

            CloseOverlay(this);
        }
        /// <summary>
        /// Animation for logout, toggles off stuff before logout 
        /// Completely.
        /// </summary>
        private IEnumerator HideAndLogout()
        {
            // The content is hidden and the fader fades out before the outro starts. Logout(false)
            // is called only after the outro completes.
            contentRoot.SetActive(false);
            faderController.SetTrigger("fade_out");

            yield return screenAnimator.PlayOutro();

            UserProxy.instance.Logout(false);
        }
        /// <summary>
        /// Animation for quit that disables the content root and fades out,
        /// then quits the application
        /// </summary>
        private IEnumerator HideAndQuit()
        {
            // Same order as logout: hide the content, fade, wait for the outro, then quit.
            // Application.Quit is ignored in the Unity Editor.
            contentRoot.SetActive(false);
            faderController.SetTrigger("fade_out");

            yield return screenAnimator.PlayOutro();

            Application.Quit();
        }
        #endregion
    }
}
