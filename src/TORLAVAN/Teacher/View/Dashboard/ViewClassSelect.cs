using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Analytics;
using TORLAVAN.Classroom.Model;
using TORLAVAN.Core;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model;
using TORLAVAN.Model.Services;
using TORLAVAN.View;
using UnityEngine;
using UnityEngine.UI;
using UView;
using TORLAVAN.Student.Model;
using TORLAVAN.Student.View;
using TORLAVAN.Teacher.View.Admin;

using UnityEngine.Serialization;

namespace TORLAVAN.Teacher.View.Dashboard
{
    public class ViewClassSelect : AbstractTORLAVANView
    {
        private const string CLASSES_KEY = "teacherClasses";
        private const string LEVELS_KEY = "teacherLevels";

        #region HEADER: View components
        [Header("View Components")]
        [SerializeField] private RectTransform _containerClasses;
        [SerializeField] private Button _classManagement;
        [SerializeField] private Text _classTitle;
        [SerializeField] private Button addAClass;
        [SerializeField] private Button addACourse;
        [SerializeField] private Button learningManagement;
        [SerializeField] private Button usb;
        #endregion

        #region HEADER: Header Popups
        [Header("Header Popups")]
        [SerializeField] private GameObject noClassesPopup;
        [SerializeField] private GameObject noCoursesPopup;
        #endregion

        #region HEADER: Prefabs
        [Header("Prefabs")] 
        [SerializeField] private ComponentClass _prefabClass;
        [SerializeField] private ComponentTeacherHeader _prefabHeader;
        #endregion

        //------------------------------------------------------------------

        #region PROPERTIES: Components

        private List<ComponentClass> spawnedComponentClasses = new List<ComponentClass>();
        
        #endregion

        #region PROPERTIES: Private
        private ComponentTeacherHeader teacherBar;
        
        private bool updateViewWhenGettingRefocused  = false;
        private int classesCount;
        #endregion

        //------------------------------------------------------------------

        #region UNITY EVENTS

        protected void Awake()
        {
            LocalisationController.instance.EventLanguageChanged += HandleEventLanguageChanged;

            if (USBManager.IsUSBEnabled)
            {
                addAClass.gameObject.SetActive(!USBManager.IsUSBEnabled);
                addACourse.gameObject.SetActive(!USBManager.IsUSBEnabled);
                learningManagement.gameObject.SetActive(!USBManager.IsUSBEnabled);
            }
        }

        protected override void Update()
        {
            base.Update();

            //Debug Shortcut
            if (Input.GetKeyDown(KeyCode.R))
            {
                updateViewWhenGettingRefocused = true;
                OnApplicationFocus(true);
            }
        }
        
        protected void OnApplicationFocus(bool focus)
        {
            // only reloads if it actually lost focus before. This can happen when link to a class site got opened.
            if (focus && updateViewWhenGettingRefocused)
            {
                updateViewWhenGettingRefocused = false; 
                Debug.Log($"{this} OnApplicationFocus Reload Classes and Course data.");
                StopAllCoroutines();
                StartCoroutine(ReloadView());
            }
        }

        protected void OnDestroy()
        {
            Destroy();
        }

        protected void Destroy()
        {
            StopAllCoroutines();
            teacherBar.EventBack -= HandleTeacherBarBack;
            _classManagement.onClick.RemoveAllListeners();
            // At quit the proxy is already gone (instance is null).
            if (LocalisationController.instance != null) LocalisationController.instance.EventLanguageChanged -= HandleEventLanguageChanged;
        }
        #endregion

        #region OVERRIDE FUNCTIONS
        protected override void OnCreate()
        {
            teacherBar = Instantiate(_prefabHeader, this.transform, false);
            teacherBar.Setup(ComponentTeacherHeader.HeaderType.Welcome);
            teacherBar.EventBack += HandleTeacherBarBack;

            //Setup add class button
            addAClass.onClick.AddListener(() => {
                RedirectURLProxy.instance.RedirectACEUser(RedirectUserPageType.AddClass, addAClass, OnRedirectURLCompleted);
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Add A Class");
            });
    
            //Setup add course button
            addACourse.onClick.AddListener(() => {
                RedirectURLProxy.instance.RedirectACEUser(RedirectUserPageType.AddCourse, addACourse, OnRedirectURLCompleted);
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Add A Course");
            });
            
            //Setup learning management button
            learningManagement.onClick.AddListener(() => {
                RedirectURLProxy.instance.RedirectACEUser(RedirectUserPageType.Layout, learningManagement, OnRedirectURLCompleted);
                AnalyticsTrackerProxy.instance.RegisterButtonClick("Learning Management");
            });
            
            if (UserProxy.instance.IsSalesRep)
            {
                usb.onClick.AddListener(()=>OpenOverlay<OverlayUSBSelection>());
            }
            
            usb.gameObject.SetActive(UserProxy.instance.IsSalesRep);
        }
        
        protected override void OnShowStart(object data)
        {
            base.OnShowStart(data);
            AnalyticsTrackerProxy.instance.RegisterScreenView("Teacher Class Select");
            
            UpdateClassesView();
        }
        
        private void OnRedirectURLCompleted(bool success, string error, string url)
        {
            if (success)
            {
                updateViewWhenGettingRefocused = true;
                Application.OpenURL(url);
            }
        }
        
        private IEnumerator ReloadView()
        {
            ClassProxy.instance.DeleteSelf();
            CourseProxy.instance.DeleteSelf();

            OpenOverlay<OverlayLoaderView>();
            CourseProxy.instance.Load();
            while (!CourseProxy.instance.IsDone)
            {
                yield return null;
            }
            
            ClassProxy.instance.Load();
            while (!ClassProxy.instance.IsDone)
            {
                yield return null;
            }

            this.CloseOverlay<OverlayLoaderView>();
            UpdateClassesView();
        }
        
        private void UpdateClassesView()
        {
            SetNoPopupsView();
            SetClassesView();
            SetClassTitleText();
        }

        private void HandleEventLanguageChanged(LocalisationController sender, string currentLanguage)
        {
            SetClassTitleText();
        }
        #endregion

        #region PRIVATE FUNCTIONS
        private void SetNoPopupsView()
        {
            bool hasSubscriptions = SubscriptionProxy.instance.HasSubscriptions;
            ClassVO firstClass = ClassProxy.instance.GetClasses().FirstOrDefault();
            
            noCoursesPopup.SetActive(firstClass == null && !hasSubscriptions);
            noClassesPopup.SetActive(firstClass == null && hasSubscriptions);
        }

        private void SetClassesView()
        {
            ClearClasses();

            List<ClassVO> classes = null;
            if (SubscriptionProxy.instance.subscriberType == SubscriptionProxy.SubscriberType.Classic)
            {
                classes = GetValidClassesForTypeClass();
            }
            else
            {
                // Hybrid
                classes = GetClassesForSelectedCourse(SubscriptionProxy.instance.CurrentHybridCourseSubscription.Value);
            }

            if (classes == null)
            {
                return;
            }

            classesCount = classes.Count;
                
            //Sets and spawns a new class button for each class
            for (int i = 0; i < classes.Count; i++)
            {
                var classObject = classes[i];
                ComponentClass _class = Instantiate(_prefabClass, _containerClasses, false);
                _class.Setup(classObject);
                _class.buttonSelect.onClick.AddListener(() =>
                {
                    HandleClassSelected(classObject);
                });

                spawnedComponentClasses.Add(_class);
            }
        }

        private void SetClassTitleText()
        {
            var text = LocalisationController.instance.GetString(CLASSES_KEY);
            if (USBManager.IsUSBEnabled)
            {
                text = LocalisationController.instance.GetString(LEVELS_KEY);
            }

            var classText =  $"{text} ({classesCount})";
            _classTitle.text = classText; 
        }

        private void HandleClassSelected(ClassVO vo)
        {
            ClassProxy.instance.SetCurrentClass(vo);
            ChangeLocation<ViewClassMenu>();
                 
            TeacherRewardProxy.instance.DeleteSelf();
        }

        private void HandleTeacherBarBack(ComponentTeacherHeader sender)
        {
            if (SubscriptionProxy.instance.subscriberType == SubscriptionProxy.SubscriberType.Classic)
            {
#if UNITY_EDITOR    
                UnityEditor.EditorApplication.isPlaying = false;
#else
                Application.Quit();
#endif
            }
            else
            {
                // Hybrid
                ViewControllerProxy.instance.GetViewController().ChangeLocation<ViewHybridCourseSelection>();
            }
        }
        #endregion

        #region PRIVATE FUNCTIONS: General
        private void ClearClasses()
        {
            foreach (var componentClass in spawnedComponentClasses)
            {
                Destroy(componentClass.gameObject);
            }
            spawnedComponentClasses.Clear();
        }

        private List<ClassVO> GetClassesForTypeClass()
        {
            // Only classes for map class and navio enabled
            return ClassProxy.instance.GetClasses()
                .Where(x => x.Type.ToLower() == "class" && x.IsNavioClass)
                .OrderBy(x => x.ClassId)
                .ToList();
        }

        private List<ClassVO> GetValidClassesForTypeClass()
        {
            return ClassProxy.instance.GetClasses().Where(x => x.HasSubscriptions).ToList();
        }

        private List<ClassVO> GetClassesForSelectedCourse(SubscriptionVO subscriptionVO)
        {
            return ClassProxy.instance.GetClasses()
                .Where(x =>
                {
                    var subscription = x.GetSubscriptionByType(SubscriptionVO.SubscriptionType.StudentsApp);
                    if (x.Type.ToLower() == "class" && x.IsNavioClass &&  subscription != null && subscription.ExternalId.Contains(subscriptionVO.ExternalId))
                        return true;
                    return false;
                })
                .ToList();
        }
        #endregion
    }
}
