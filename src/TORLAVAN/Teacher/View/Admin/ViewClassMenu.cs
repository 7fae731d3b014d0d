using System;
using Analytics;
using Newtonsoft.Json.Linq;
using TORLAVAN.Core;
using TORLAVAN.Model;
using static TORLAVAN.Model.BackendProxy;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Teacher.View.Dashboard;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;
using static TORLAVAN.Model.Data.Content.SubscriptionVO;

namespace TORLAVAN.Teacher.View.Admin
{
	public class ViewClassMenu : AbstractTORLAVANView
	{
        [Header("View Components")]
        [SerializeField] private Button _buttonTeachLessons;
        [SerializeField] private Button _buttonStudentPractice;
        [SerializeField] private Button _buttonResourceBank;
        [SerializeField] private Button _buttonTestGenerator;
        [SerializeField] private Button _buttonEnhancedTeacherEbook;
        [SerializeField] private Button _buttonMagicPhonics;
        [SerializeField] private Button _buttonProgressTracker;
        [SerializeField] private Button _buttonManagePupilsApp;
        [SerializeField] private Button _buttonManageClass;

        [Header("Prefabs")]
		[SerializeField] private ComponentTeacherHeader _prefabHeader;

        private ComponentTeacherHeader _teacherBar;

        private bool updateViewWhenGettingRefocused = false;

		#region view methods

		private void SetupView()
        {
            _teacherBar = Instantiate(_prefabHeader, transform, false);
            _teacherBar.Setup(ComponentTeacherHeader.HeaderType.ClassName, USBManager.IsUSBEnabled?"teacherLevelsBack":"teacherClassesBack");
            _teacherBar.EventBack -= HandleTeacherBarBack;
            _teacherBar.EventBack += HandleTeacherBarBack;

            ConfigureButtonNames();
        }
		#endregion

		
		#region overrides
		protected override void OnCreate()
		{
			base.OnCreate();
            SetupView();
            SetupButtonCallbacks();

            if (USBManager.IsUSBEnabled)
            {
                _buttonStudentPractice.gameObject.SetActive(false);
                _buttonManageClass.gameObject.SetActive(false);
                _buttonTestGenerator.gameObject.SetActive(false);
                _buttonEnhancedTeacherEbook.gameObject.SetActive(false);
                _buttonMagicPhonics.gameObject.SetActive(false);
                _buttonProgressTracker.gameObject.SetActive(false);
            }

            AnalyticsTrackerProxy.instance.RegisterScreenView("Teacher Class Dashboard");
        }

        protected void OnApplicationFocus(bool focus)
        {
            OnFocusChange(focus);
        }

        protected void OnApplicationPause(bool pauseStatus)
        {
            OnFocusChange(!pauseStatus);
        }

        void OnFocusChange(bool focused)
        {
            if (focused && updateViewWhenGettingRefocused)
            {
                updateViewWhenGettingRefocused = false;
                ReloadCurrentClass();
            }
        }

		protected void OnDestroy()
        {
           _teacherBar.EventBack -= HandleTeacherBarBack;
           _buttonTeachLessons.onClick.RemoveAllListeners();
           _buttonStudentPractice.onClick.RemoveAllListeners();
           _buttonResourceBank.onClick.RemoveAllListeners();
           _buttonTestGenerator.onClick.RemoveAllListeners();
           _buttonEnhancedTeacherEbook.onClick.RemoveAllListeners();
           _buttonMagicPhonics.onClick.RemoveAllListeners();
           _buttonProgressTracker.onClick.RemoveAllListeners();
           _buttonManagePupilsApp.onClick.RemoveAllListeners();
           _buttonManageClass.onClick.RemoveAllListeners();
        }

		#endregion 
        
        private void ReloadCurrentClass()
        {
            OpenOverlay<OverlayLoaderView>();
            ClassProxy.instance.ReloadClass(ClassProxy.instance.CurrentClass.ClassId, OnClassReloadedEvent);
        }

        private void OnClassReloadedEvent(ClassVO classVO)
        {
            this.CloseOverlay<OverlayLoaderView>();
            SetupView();
        }        
        
        private void OnRedirectCallbackCompleted(bool success,string error,string url)
        {
            if (!success) return;

            updateViewWhenGettingRefocused = true;
            Application.OpenURL(url);
        }

        private void OpenSOLRARELUrl(SubscriptionVO.SubscriptionType resource,Button button)
        {
            SubscriptionVO subscriptionVO = SubscriptionProxy.instance.GetSubscriptionFromClass(resource);

            string url;
            if (resource == SubscriptionType.ResourceBank || resource == SubscriptionType.MagicPhonics)
            {
                url = EndpointProxy.SOLRAREL_MEC+$"UserAccessControlService/Account/Redirect/converged?contentUnitId={subscriptionVO.ExternalId}";
                SolrarelProxy.instance.RedirectViaSolrarelPortal(url);
            }
            else if (resource == SubscriptionType.EnchancedTeacherEbook)
            {
                url = EndpointProxy.SOLRAREL_EPUB_URL + $"?book={subscriptionVO.ExternalId}&layout={"Fixed"}&launcher={"SOLRAREL"}";
                SolrarelProxy.instance.RedirectViaSolrarelPortal(url);
            }
            else
            {
                string server = "";
                if (resource == SubscriptionType.TestGenerator)
                {
                    server = "TESTGENERATOR";
                }
                else
                {
                    Debug.LogError("No support for resource: " + resource + " at this moment.");
                }
                
				button.interactable = false;
				SolrarelProxy.instance.LaunchClassResource(subscriptionVO.ExternalId, server, (FrontEndAction action, BackendResponse response, JObject obj) =>
                {
					if (action == FrontEndAction.Continue && response.ResponseUri != null)
					{
                        #if UNITY_IOS || UNITY_STANDALONE_OSX || UNITY_ANDROID
                            Application.OpenURL(response.ResponseUri.AbsoluteUri);
                        #endif
					}
					
					button.interactable = true;
				});
            }
        }

        #region header functions
		private void HandleTeacherBarBack(ComponentTeacherHeader sender)
		{
            SubscriptionProxy.instance.SetActiveSubscription(null, a => {});
			ChangeLocation<ViewClassSelect>();
        }
		#endregion

        private void ConfigureButtonNames()
        {
            bool removeTAT = SubscriptionProxy.instance.HasOverlappingHybridBundles(SubscriptionProxy.instance.CurrentHybridCourseSubscription.Key);

            ConfigureButton(_buttonTeachLessons, SubscriptionType.TapAndTeach, removeTAT);
            ConfigureButton(_buttonTeachLessons, SubscriptionType.TapAndTeach);
            ConfigureButton(_buttonStudentPractice, SubscriptionType.StudentsApp);
            ConfigureButton(_buttonResourceBank, SubscriptionType.ResourceBank);
            ConfigureButton(_buttonTestGenerator, SubscriptionType.TestGenerator);
            ConfigureButton(_buttonEnhancedTeacherEbook, SubscriptionType.EnchancedTeacherEbook);
            ConfigureButton(_buttonMagicPhonics, SubscriptionType.MagicPhonics);
            _buttonManagePupilsApp.gameObject.SetActive(_buttonStudentPractice.gameObject.activeSelf);

            if (_buttonManagePupilsApp.gameObject.activeSelf)
            {
                var key = ClassProxy.instance.CurrentClass.GetSubscriptionByType(SubscriptionVO.SubscriptionType.StudentsApp).StudentOrPupil;
                _buttonManagePupilsApp.gameObject.GetComponentInChildren<Text>().text = "Manage " + key + "'s App";
            }

            //Disable manage pupil/student app until launching ACE is resolved
            _buttonManagePupilsApp.gameObject.SetActive(false);

        }

        private void ConfigureButton(Button button, SubscriptionType type, bool hideComponent = false)
        {
            SubscriptionVO subscriptionVO = ClassProxy.instance.CurrentClass.GetSubscriptionByType(type);

            if (subscriptionVO == null || hideComponent)
            {
                button.gameObject.SetActive(false);
                return;
            }

            button.gameObject.GetComponentInChildren<Text>().text = subscriptionVO.FancyUIName;
        }

        private void SetupButtonCallbacks()
        {
            SubscriptionVO tatSubscription = ClassProxy.instance.CurrentClass.GetSubscriptionByType(SubscriptionType.TapAndTeach);
            if (tatSubscription != null)
            {
                bool disableButton = SubscriptionProxy.instance.HasOverlappingHybridBundles(SubscriptionProxy.instance.CurrentHybridCourseSubscription.Key);
                if (!disableButton) _buttonTeachLessons.onClick.AddListener(() =>
                {
                    SubscriptionProxy.instance.SetActiveSubscription(tatSubscription, a => { ChangeLocation<ViewLessonPlans>(); } );
                    AnalyticsTrackerProxy.instance.RegisterButtonClick("Tap And Teach");
                    AnalyticsTrackerProxy.instance.SendStartTapAndTeachTiming();
                });
            }
            
            SubscriptionVO studentsAppSubscription = ClassProxy.instance.CurrentClass.GetSubscriptionByType(SubscriptionType.StudentsApp);
            if (studentsAppSubscription != null) _buttonStudentPractice.onClick.AddListener(() =>
                {
                    SubscriptionProxy.instance.SetActiveSubscription(studentsAppSubscription, a => { ChangeLocation<ViewPractise>(); });
                    AnalyticsTrackerProxy.instance.RegisterButtonClick("Students App");
                });

            _buttonResourceBank.onClick.AddListener(() =>
            {
                OpenSOLRARELUrl(SubscriptionType.ResourceBank, _buttonResourceBank);
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Resource Bank", -1, null, true);//true because redirects outside of app
            });

            _buttonTestGenerator.onClick.AddListener(() =>
            {
                OpenSOLRARELUrl(SubscriptionType.TestGenerator, _buttonTestGenerator);
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Test Generator", -1, null, true);//true because redirects outside of app
            });

            _buttonEnhancedTeacherEbook.onClick.AddListener(() =>
            {
                OpenSOLRARELUrl(SubscriptionType.EnchancedTeacherEbook, _buttonEnhancedTeacherEbook);
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Enchanced Teacher Ebook", -1, null, true);//true because redirects outside of app
            });

            _buttonMagicPhonics.onClick.AddListener(() =>
            {
                //Open Magic phonics
                Application.OpenURL("http://phonics.example/");
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Magic Phonics", -1, null, true);//true because redirects outside of app
            });
            
            _buttonProgressTracker.onClick.AddListener(() =>
            {
                RedirectURLProxy.instance.RedirectACEUser(RedirectUserPageType.ProgressTracker,
                    ClassProxy.instance.CurrentClass.ClassId,
                    SubscriptionProxy.instance.GetSubscriptionFromClass(SubscriptionType.StudentsApp).IsHybrid, _buttonProgressTracker, OnRedirectCallbackCompleted);
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Progress Tracker", -1, null, true);//true because redirects outside of app
            });
            
            _buttonManageClass.onClick.AddListener(() =>
            {
                RedirectURLProxy.instance.RedirectACEUser(RedirectUserPageType.ClassDetail,
                    ClassProxy.instance.CurrentClass.ClassId,
                    ClassProxy.instance.CurrentClass.GetSubscriptionByType(SubscriptionType.StudentsApp).IsHybrid,_buttonManageClass,OnRedirectCallbackCompleted);
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Class Detail", -1, null, true);//true because redirects outside of app
            });
        }
    }
}
