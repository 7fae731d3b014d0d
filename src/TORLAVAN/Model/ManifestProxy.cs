/*
 * Downloads the course manifests for the signed-in user's subscriptions and tracks which course is
 * selected. Load picks the subscription types from the user's role and passes them to a downloader
 * coroutine, whose callbacks report the load as loaded or failed. SwapManifest later maps one
 * subscription to a course, sets up that course's library and raises OnCourseSelected.
 */
using System;
using System.Collections.Generic;
using Api.Web;
using TORLAVAN.Core;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using UnityEngine;

namespace TORLAVAN.Model
{
    public class ManifestProxy : AbstractLoadableProxy
    {
        public static ManifestProxy instance => GetOrCreateProxy<ManifestProxy>();
        
        public CourseVO CurrentCourse { get; private set; }
         public event Action<CourseVO> OnCourseSelected = delegate {};

        void OnSuccess()
        {
            DispatchLoaded();
        }

        /// <summary>
        /// skipPopup is inverted before dispatching. A failure that arrives after loading has
        /// already finished is ignored.
        /// </summary>
        void OnFail(string error, bool skipPopup)
        {
            if (IsDone == false)
            {
                DispatchFailedToLoad(error, !skipPopup);
            }
        }

        public override void Load()
        {
            base.Load();
            
            DebugUtility.Log("LOADING MANIFESTS");
            
            List<SubscriptionVO> filteredSubscriptions = null;
            
            // Students get StudentsApp and DigitalBook subscriptions, and teachers get StudentsApp
            // and TapAndTeach. A user who is neither starts no download, so neither callback ever
            // runs.
            if (UserProxy.instance.IsStudent)
            {
                filteredSubscriptions = SubscriptionProxy.instance.GetSubscriptions(SubscriptionVO.SubscriptionType.StudentsApp, SubscriptionVO.SubscriptionType.DigitalBook);
                StartCoroutine(ManifestDownloader.DownloadStudentManifests(filteredSubscriptions, OnSuccess, OnFail));
            }
            else if (UserProxy.instance.IsTeacher)
            {
                filteredSubscriptions = SubscriptionProxy.instance.GetSubscriptions(SubscriptionVO.SubscriptionType.StudentsApp, SubscriptionVO.SubscriptionType.TapAndTeach);
                StartCoroutine(ManifestDownloader.DownloadTeacherManifests(filteredSubscriptions, OnSuccess, OnFail));
            }
        }
        
        public void SwapManifest(SubscriptionVO subscription, Action<bool> done)
        {
            CourseVO course = ManifestManager.GetCourseForSubscription(subscription);
            
            // With a course, done is handed to the library setup and the event fires as soon as
            // that call returns. With no course, listeners receive null and done(true) runs at
            // once.
            if (course != null)
            {
                CurrentCourse = course;
                LibraryLoadProxy.instance.SetupLibrary(CurrentCourse, done);
                OnCourseSelected(course);
            }
            else
            {
                CurrentCourse = null;
                OnCourseSelected(null);
                done(true);
            }
        }
    }
}
