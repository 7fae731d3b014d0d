/*
 * Lists one selectable entry per course from the user's StudentsApp subscriptions and routes the
 * choice. On show it clears the current hybrid course subscription, rewires the back button to log
 * out and rebuilds the list. Each entry's callback resets the web service headers and stores the
 * chosen course and subscription. It then branches on the subscription's type string, either
 * opening class selection or picking a matching class and activating the subscription.
 */
using TORLAVAN.Model;
using TORLAVAN.View;
using TORLAVAN.Model.Data.Content;
using UnityEngine;
using UnityEngine.Events;
using UView;
using TORLAVAN.Teacher.View.Dashboard;
using TORLAVAN.Teacher.View.CourseSelection;
using System.Collections.Generic;
using System.Linq;
using TORLAVAN.Model.Services;
using TORLAVAN.Teacher.Model;
using UnityEngine.UI;

namespace TORLAVAN.Student.View
{
    public class ViewHybridCourseSelection : AbstractTORLAVANView
    {
        [SerializeField] private GameObject courseElementPrefab;  
        [SerializeField] private Transform courseElementParent;
        [SerializeField] private Button backButton;

        protected override void OnCreate ()
		{
			base.OnCreate ();
		}

        protected override void OnShowStart(object data)
        {
            base.OnShowStart(data);
			// A default pair, with null key and value, clears any earlier selection before the
			// list is rebuilt.
			SubscriptionProxy.instance.CurrentHybridCourseSubscription = new KeyValuePair<string, SubscriptionVO>();

            backButton.onClick.RemoveListener(BackButtonAction);
            backButton.onClick.AddListener(BackButtonAction);
            Analytics.AnalyticsTrackerProxy.instance.RegisterScreenView("Teacher Course Selection");
            PopulateCourseSelectionView();
        }
        private void PopulateCourseSelectionView()
        {
            var subscriptions = SubscriptionProxy.instance.GetSubscriptions(new SubscriptionVO.SubscriptionType[]{ SubscriptionVO.SubscriptionType.StudentsApp });
            Dictionary<string, SubscriptionVO> courseSubscriptionDictionary = new Dictionary<string, SubscriptionVO>();

            //For hybrid and navio course selection both student and teacher account are same and will have one subscription at a time, which is actived for student (not teacher)
            //So Teacher can have the list of all student subscriptions only.
            //Getting all subscriptions and getting latest subscriptions for all the courses which will be unique for user. 
            var courseSubscriptions = subscriptions.OrderByDescending(s => s.History.StartData).ThenBy(s => s.Bundle.FirstOrDefault().DisplayName).ToList();

            foreach (var subscription in courseSubscriptions)
            {
                foreach (var bundle in subscription.Bundle)
                {
                    //As we are getting latest subscription and its SubscriptionVO.BundleData of multiple bundles parents(courses) would be stored only one time for that course id
                    //other would skipped
                    if (!courseSubscriptionDictionary.ContainsKey(bundle.ExternalID))
                        courseSubscriptionDictionary.Add(bundle.ExternalID, subscription);
                }
            }

            // Only children with ComponentCourseSelection are destroyed, so any other children
            // stay. Unity destroys them at the end of the frame.
            foreach (Transform child in courseElementParent)
            {
                if (child.GetComponent<ComponentCourseSelection>() != null)
                    Destroy(child.gameObject);
            }

            foreach (var courseAndSubscription in courseSubscriptionDictionary)
            {
                
                GameObject g = Instantiate(courseElementPrefab);
                g.transform.SetParent(courseElementParent, false);
                // Each foreach iteration has its own loop variable in C#, so every entry's
                // callback captures its own course and subscription pair.
                g.GetComponent<ComponentCourseSelection>().Setup(courseAndSubscription.Key, courseAndSubscription.Value, () => CourseSelectionRoutine(courseAndSubscription));

            }
        }

        private void CourseSelectionRoutine(KeyValuePair<string, SubscriptionVO> courseAndSubscription )
        {
			// Headers are reset for the chosen subscription's platform before it is stored as
			// current.
			WebServicesProxy.instance.ResetHeaders(courseAndSubscription.Value.IsSOLRARELPlatform);
			SubscriptionProxy.instance.CurrentHybridCourseSubscription = new KeyValuePair<string, SubscriptionVO> (courseAndSubscription.Key, courseAndSubscription.Value);
            // Type strings are matched by substring. A type matching neither branch only resets
            // the headers and stores the selection.
            if (courseAndSubscription.Value.TypeString.Contains("MACDIGITALPRACTICE"))
            {
                ChangeLocation(typeof(ViewClassSelect));
            }
            else if(courseAndSubscription.Value.TypeString.Contains("NAVIOHYBRIDNONPRINTDELIVERED"))
            {
                // Picks the first class whose StudentsApp subscription has a bundle whose
                // ExternalID contains the course key; if none is found, the current class is left
                // unchanged.
                var currentClass = ClassProxy.instance.GetClassesForTypeClass().Find(x => {
                    var cSub = x.GetSubscriptionByType(SubscriptionVO.SubscriptionType.StudentsApp);
                    if (cSub != null)
                    {

                        if(cSub.Bundle.Exists(b => b.ExternalID.Contains(courseAndSubscription.Key) ))
                        {
                            return true;
                        }

                    }
                    return false;
                });

                if (currentClass != null)
                {
                    ClassProxy.instance.SetCurrentClass(currentClass);
                }
                // Once activation completes, the callback passes this view to UserProxy's teacher
                // course selection.
                SubscriptionProxy.instance.SetActiveSubscription(courseAndSubscription.Value, (a) => UserProxy.instance.CourseSelectionForTeacher(this));
            }
            
        }
        private void BackButtonAction()
        {
            UserProxy.instance.Logout(gotoScreen: UserProxy.OnLogOutScreen.LoginScreen);
        }
    }
}
