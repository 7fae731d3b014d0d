/*
 * Drives the teacher dashboard header bar and its profile popup. Setup must run before use: it
 * caches the serialized ProfileMenu, wires every button, adjusts the menu for mobile and USB mode,
 * and fills the title area according to the HeaderType it is given. The chosen type is kept in
 * titleText and later decides whether Settings or About may reopen and which overlay is closed
 * before another opens. For most types the header subscribes to the DisplayProxy resolution event
 * so the one visible fullscreen toggle tracks the window state, and OnDestroy detaches it. Update
 * keeps the close-menu button in step with the popup and maps Android Escape to back.
 */
using Analytics;
using DG.Tweening;
using TORLAVAN.Core;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Users;
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Model.Services;
using Object = UnityEngine.Object;
using TORLAVAN.Teacher.View;

namespace TORLAVAN.Teacher.View.Dashboard
{
    /// <summary>
    /// An Inspector-filled group of the profile popup and its entries; Setup rewires these and
    /// reshapes them per platform.
    /// </summary>
    [System.Serializable]
    public class ProfileMenu
    {
        public GameObject Popup;
        public Button SettingsButton;
        public Button HelpButton;
        public Button AboutButton;
        public Image AboutExternalImage;
        public Button LogOutButton;
        public Button QuitButton;
        public Text LogOutText;
        /// <summary>
        /// The character limit passed with "..." to UtilsString.Format when the logout label embeds
        /// the user's first name.
        /// </summary>
        [HideInInspector]public const int LogOutTextThreshold = 12;
    }

    public class ComponentTeacherHeader : MonoBehaviour
    {
        /// <summary>
        /// Selects which title layout Setup builds; None shows only the back button, and Settings
        /// and About also stop their own overlay from reopening.
        /// </summary>
        public enum HeaderType
        {
            None,
            Welcome,
            ClassName,
            DetailedClassName,
            DownloadManager,
            Settings,
            About
        }

        public delegate void TeacherHeaderEvent(ComponentTeacherHeader sender);

        public delegate void PopupMenuChangedHandler(bool opened);

        /// <summary>
        /// Raised by the back button and, on Android, by the Escape key.
        /// </summary>
        public event TeacherHeaderEvent EventBack;

        /// <summary>
        /// Raised with the popup's new open state before it is shown or hidden, including when the
        /// close-menu button dismisses it.
        /// </summary>
        public event PopupMenuChangedHandler PopupMenuOpenChangedEvent;

        [SerializeField]
        private HeaderType titleText;

        [SerializeField]
        private Image stageIcon;

        [SerializeField]
        private Button backButton;

        [SerializeField]
        private Text bigText;

        [SerializeField]
        private Text backText;

        [SerializeField]
        private Text smallTextTop;

        [SerializeField]
        private Text smallTextBottom;

        [SerializeField]
        private Button ProfileButton;

        [SerializeField]
        private ProfileMenu ProfileMenu;

        [SerializeField]
        private Button enterFullscreenButton;

        [SerializeField]
        private Button exitFullscreenButton;

        [SerializeField]
        private Button CloseMenuButton;

        /// <summary>
        /// An alias of ProfileMenu assigned in Setup; all later menu access goes through it, so it
        /// stays null until Setup has run.
        /// </summary>
        private ProfileMenu PlatformDependentProfileMenu;
        
        /// <summary>
        /// backKey is the localisation key for the back label and is used only by ClassName;
        /// overrideKey replaces the default title key, and for ClassName it swaps the raw class
        /// name for a localised string.
        /// </summary>
        public void Setup(HeaderType type,string backKey=null,string overrideKey=null)
        {
            ProfileMenu.Popup.SetActive(false);
            PlatformDependentProfileMenu = ProfileMenu;
            
            titleText = type;
            backButton.onClick.AddListener(HandleBackPressed);
            ProfileButton.onClick.AddListener(HandleProfilePressed);
            PlatformDependentProfileMenu.SettingsButton.onClick.AddListener(HandleSettingsPressed);
            PlatformDependentProfileMenu.HelpButton.onClick.AddListener(HandleHelpPressed);
            PlatformDependentProfileMenu.AboutButton.onClick.AddListener(HandleAboutPressed);
            PlatformDependentProfileMenu.LogOutButton.onClick.AddListener(HandleLogoutPressed);
            PlatformDependentProfileMenu.QuitButton.onClick.AddListener(HandleQuitPressed);
            enterFullscreenButton.onClick.AddListener(OnEnterFullscreenButtonClick);
            exitFullscreenButton.onClick.AddListener(OnExitFullscreenButtonClick);
            // Removing the handler first means the branches below add it at most once per Setup,
            // and Settings, About and None stay unsubscribed.
            DisplayProxy.instance.EventResolutionChanged -= OnResolutionChange;
            // Both toggles start hidden; only the types that call UpdateFullscreenButtons reveal
            // one.
            HideFullscreenButtons();

            CloseMenuButton.onClick.AddListener(() =>
            {
                PopupMenuOpenChangedEvent?.Invoke(false);
                PlatformDependentProfileMenu.Popup.SetActive(false);
            });

            // On mobile the logout button takes over the quit button's sprite and quit is hidden;
            // the external-link image goes with About opening in the browser there.
            if (Application.isMobilePlatform)
            {
                PlatformDependentProfileMenu.LogOutButton.GetComponent<Image>().sprite = PlatformDependentProfileMenu.QuitButton.GetComponent<Image>().sprite;
                PlatformDependentProfileMenu.QuitButton.gameObject.SetActive(false);
                PlatformDependentProfileMenu.AboutExternalImage.gameObject.SetActive(true);
            }
            else
            {
                PlatformDependentProfileMenu.AboutExternalImage.gameObject.SetActive(false);
            }

            // In USB mode the help and logout entries are removed from the menu.
            if(USBManager.IsUSBEnabled)
            {
                PlatformDependentProfileMenu.HelpButton.gameObject.SetActive(false);
                PlatformDependentProfileMenu.LogOutButton.gameObject.SetActive(false);
            }
            
            string firstName = UserProxy.instance.AuthedUser.firstName;
            // The localised template receives the first name after UtilsString.Format has
            // processed it with the 12-character threshold and "...".
            PlatformDependentProfileMenu.LogOutText.text = string.Format(LocalisationController.instance.GetString("profilePopupLogoutUsername"), UtilsString.Format(firstName, ProfileMenu.LogOutTextThreshold, "..."));

            if (titleText == HeaderType.Welcome)
            {
                // Example: with no overrideKey and a first name of Sam, the text is the localised
                // teacherClassSelectWelcome string followed by ", Sam".
                bigText.text = LocalisationController.instance.GetString(overrideKey==null?"teacherClassSelectWelcome" : overrideKey) + ", " + firstName;
                bigText.gameObject.SetActive(true);

                // Classic subscribers see the stage icon and no back button; others get a back
                // button labelled for returning to courses.
                if (SubscriptionProxy.instance.subscriberType == SubscriptionProxy.SubscriberType.Classic)
                {
                    stageIcon.gameObject.SetActive(true);
                }
                else
                {
                    stageIcon.gameObject.SetActive(false);
                    backButton.gameObject.SetActive(true);
                    backText.text = LocalisationController.instance.GetString("buttonBackToCourses");
                }

                DisplayProxy.instance.EventResolutionChanged += OnResolutionChange;
                UpdateFullscreenButtons();
            }
            else if (titleText == HeaderType.ClassName)
            {
                // Without overrideKey the class name is shown as it is; with it, the key is
                // localised instead.
                bigText.text = overrideKey==null?ClassProxy.instance.CurrentClass.Name : LocalisationController.instance.GetString(overrideKey);
                bigText.gameObject.SetActive(true);
                backButton.gameObject.SetActive(true);
                if(backKey!=null)
                {
                   backText.text = LocalisationController.instance.GetString(backKey);
                   // A lookup whose result contains MISSING is treated as untranslated, so the raw
                   // backKey is shown instead.
                   if(backText.text.Contains("MISSING")) {backText.text = backKey;}
                }
                // The back label is visible only when a backKey was given; the button itself
                // always shows.
                backText.gameObject.SetActive(backKey!=null);
                DisplayProxy.instance.EventResolutionChanged += OnResolutionChange;
                UpdateFullscreenButtons();
            }
            else if (titleText == HeaderType.DetailedClassName)
            {
                smallTextTop.text = ClassProxy.instance.CurrentClass.Name;
                smallTextBottom.text = ClassProxy.instance.CurrentClass.FullStage;
                smallTextTop.gameObject.SetActive(true);
                smallTextBottom.gameObject.SetActive(true);
                backButton.gameObject.SetActive(true);
                DisplayProxy.instance.EventResolutionChanged += OnResolutionChange;
                UpdateFullscreenButtons();
            }
            else if (titleText == HeaderType.DownloadManager)
            {
                backText.gameObject.SetActive(true);
                backText.text = LocalisationController.instance.GetString("buttonBack");
                smallTextTop.text = string.IsNullOrEmpty(overrideKey) ? 
                    LocalisationController.instance.GetString("titleDownloadManager"):
                    LocalisationController.instance.GetString(overrideKey);
                // The bottom line stays blank for a hybrid course subscription whose TypeString
                // contains the non-print marker; otherwise it shows the class name, including when
                // there is no hybrid subscription.
                if (SubscriptionProxy.instance.CurrentHybridCourseSubscription.Value != null)
                {
                    if (SubscriptionProxy.instance.CurrentHybridCourseSubscription.Value.TypeString.Contains("NAVIOHYBRIDNONPRINTDELIVERED"))
                    {
                        smallTextBottom.text ="";
                    }
                    else
                    {
                        smallTextBottom.text = ClassProxy.instance.CurrentClass.Name;
                    }
                }
                else
                {
                    smallTextBottom.text = ClassProxy.instance.CurrentClass.Name;
                }
                backButton.gameObject.SetActive(true);
                smallTextTop.gameObject.SetActive(true);
                smallTextBottom.gameObject.SetActive(true);
                DisplayProxy.instance.EventResolutionChanged += OnResolutionChange;
                UpdateFullscreenButtons();
            }
            else if (titleText == HeaderType.Settings)
            {
                backText.gameObject.SetActive(true);
                backText.text = LocalisationController.instance.GetString("buttonBack");
                bigText.text = LocalisationController.instance.GetString("teacherTitleSettings");
                bigText.gameObject.SetActive(true);
                backButton.gameObject.SetActive(true);
            }
            else if (titleText == HeaderType.About)
            {
                backText.gameObject.SetActive(true);
                backText.text = LocalisationController.instance.GetString("buttonBack");
                bigText.text = LocalisationController.instance.GetString("teacherTitleAbout");
                bigText.gameObject.SetActive(true);
                backButton.gameObject.SetActive(true);
            }

            // This runs after the chain above, so None gets a back button without its text.
            if (titleText == HeaderType.None)
            {
                backButton.gameObject.SetActive(true);
                backText.gameObject.SetActive(false);
            }
        }

        protected void OnDestroy()
        {
            PlatformDependentProfileMenu.SettingsButton.onClick.RemoveAllListeners();
            backButton.onClick.RemoveAllListeners();
            // Detach from the DisplayProxy singleton so it does not call back into a destroyed
            // header. At quit the proxy is already gone (instance is null).
            if (DisplayProxy.instance != null) DisplayProxy.instance.EventResolutionChanged -= OnResolutionChange;
        }

        /// <summary>
        /// Polled each frame so the close-menu button appears exactly while the popup is open,
        /// however the popup was toggled.
        /// </summary>
        protected void Update()
        {
            CloseMenuButton.gameObject.SetActive(PlatformDependentProfileMenu.Popup.activeSelf);
            if (Application.platform == RuntimePlatform.Android
                && Input.GetKeyDown(KeyCode.Escape))
            {
                HandleBackPressed();
            }
        }

        private void OnResolutionChange(DisplayProxy sender)
        {
            UpdateFullscreenButtons();
        }

        private void HideFullscreenButtons()
        {
            enterFullscreenButton.gameObject.SetActive(false);
            exitFullscreenButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Leaves both toggles hidden on mobile; elsewhere it shows exactly one, exit while
        /// fullscreen and enter otherwise.
        /// </summary>
        private void UpdateFullscreenButtons()
        {
            if (Application.isMobilePlatform) return;

            HideFullscreenButtons();

            if (DisplayProxy.instance.VideoSettings.fullscreen)
            {
                exitFullscreenButton.gameObject.SetActive(true);
            }
            else
            {
                enterFullscreenButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Refreshes the toggles right after switching instead of waiting for a resolution event.
        /// </summary>
        private void OnEnterFullscreenButtonClick()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("EnterFullscreenButton", -1);
            DisplayProxy.instance.EnterFullscreen();
            UpdateFullscreenButtons();
        }

        private void OnExitFullscreenButtonClick()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("ExitFullscreenButton",-1);
            DisplayProxy.instance.ExitFullscreen();
            UpdateFullscreenButtons();
        }

        private void HandleBackPressed()
        {
            if (EventBack != null)
            {
                EventBack(this);
            }
        }

        /// <summary>
        /// Toggles the popup: listeners learn the new state first, then its visibility flips.
        /// </summary>
        private void HandleProfilePressed()
        {
            bool active = PlatformDependentProfileMenu.Popup.activeSelf == false;
            PopupMenuOpenChangedEvent?.Invoke(active);
            PlatformDependentProfileMenu.Popup.SetActive(active);
        }

        private void HandleSettingsPressed()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Teacher Bar Settings",-1);
            PlatformDependentProfileMenu.Popup.SetActive(false);
            // Skipped while already on the Settings header so the overlay is not opened over
            // itself; the popup still closes.
            if (titleText != HeaderType.Settings)
            {
                OpenOverlayOnCorrectView<ViewSettings>();
            }
        }

        private void HandleHelpPressed()
        {
            PlatformDependentProfileMenu.Popup.SetActive(false);
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Teacher Bar Help",-1,null,true);
            Application.OpenURL("https://support.example/support/?lang=en_US");
        }

        private void HandleAboutPressed()
        {
            PlatformDependentProfileMenu.Popup.SetActive(false);
            if (titleText != HeaderType.About)
            {
                // Mobile opens the About endpoint in the external browser; other platforms open
                // the web-view overlay.
                if (Application.isMobilePlatform)
                {
                    UnityEngine.Application.OpenURL(EndpointProxy.ABOUT_ME);
                    AnalyticsTrackerProxy.instance.RegisterButtonClick("Teacher Bar About Mobile",-1,null,true);
                }
                else
                {
                    OpenOverlayOnCorrectView<ViewAboutWebView>();
                    AnalyticsTrackerProxy.instance.RegisterButtonClick("Teacher Bar About",-1);
                }
            }
        }

        /// <summary>
        /// Logout and quit both call SendStopTapAndTeachTiming, then ask for confirmation through
        /// an overlay rather than acting directly.
        /// </summary>
        private void HandleLogoutPressed()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Teacher Bar Logout",-1);
            AnalyticsTrackerProxy.instance.SendStopTapAndTeachTiming();
            PlatformDependentProfileMenu.Popup.SetActive(false);
            OpenOverlayOnCorrectView<OverlayLogoutConfirm>();
        }

        private void HandleQuitPressed()
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Teacher Bar Quit",-1);
            AnalyticsTrackerProxy.instance.SendStopTapAndTeachTiming();
            PlatformDependentProfileMenu.Popup.SetActive(false);
            OpenOverlayOnCorrectView<OverlayQuitConfirm>();
        }

        /// <summary>
        /// Closes any Settings or About overlay that matches this header, then opens T with the
        /// given data through the shared view controller.
        /// </summary>
        private void OpenOverlayOnCorrectView<T>(object data = null) where T : UView.AbstractView
        {
            CloseOverlays();

            ViewControllerProxy.instance.GetViewController().OpenOverlay<T>(data, false);
        }

        /// <summary>
        /// Only the overlay matching this header's own type is closed; a header of any other type
        /// closes nothing.
        /// </summary>
        private void CloseOverlays()
        {
            if (titleText == HeaderType.About)
                ViewControllerProxy.instance.GetViewController().CloseOverlay<ViewAboutWebView>();
            if (titleText == HeaderType.Settings)
                ViewControllerProxy.instance.GetViewController().CloseOverlay<ViewSettings>();
        }
    }
}
