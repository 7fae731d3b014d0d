/*
 * Shows an activity set by loading SceneActivityRCFSet additively, finding its
 * RCFActivitySetController, launching the initial lesson activity and listening for completion.
 * Showing runs OnShowStart, then RoutineLoadScene, then OnShowComplete. Hiding runs OnHideStart,
 * then RoutineUnload, which unloads the activity and scene, then OnHideComplete. ForceOnHideStart
 * starts a hide with a one-time callback that runs when it finishes. On completion, a student
 * always sees the results overlay, and a teacher sees it only when the set's first activity is
 * item-based.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UView;
using Opencoding.Console;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using TORLAVAN.Content;
using TORLAVAN.Classroom.Model;
using TORLAVAN.View;
using TORLAVAN.Student.View;

namespace TORLAVAN.Classroom.View
{
    public class ViewClassActivity : AbstractActivityView
    {
        /// <summary>
        /// Any results or pause overlay left open belongs to the previous activity, so both are
        /// closed.
        /// </summary>
        public override void OnActivityChange()
        {
            CloseOverlay<OverlayResults>();
            CloseOverlay<OverlayPause>();
        }

        /// <summary>
        /// One-shot callback for ForceOnHideStart. It is cleared after running so later hides do
        /// not repeat it, and passing null replaces any earlier callback.
        /// </summary>
        private Action OnHide;
        public void ForceOnHideStart(Action OnEnd = null)
        {
            OnHide = OnEnd;
            OnHideStart();
        }

        protected override void OnHideComplete()
        {
            base.OnHideComplete();

            if(OnHide != null)
            {
                OnHide();
                OnHide = null;
            }
        }

        protected override void OnShowStart(object data)
        {
            activitySetVO = data as ActivitySetVO;
            
            StartCoroutine(RoutineLoadScene());
        }

        IEnumerator RoutineLoadScene()
        {
            // Skips loading when the scene is already present, but still makes it the active scene
            // below.
            if (!SceneManager.GetSceneByName("SceneActivityRCFSet").isLoaded)
            {
                // Waits one frame before starting the load.
                yield return null;

                var async = SceneManager.LoadSceneAsync("SceneActivityRCFSet", LoadSceneMode.Additive);

                yield return async;
            }

            // Making the scene active means objects created afterward go into it.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("SceneActivityRCFSet"));

            // Looked up only after the scene is ready; the hide path allows for it still being
            // null.
            activityController = GameObject.FindFirstObjectByType<RCFActivitySetController>();
            
            OnShowComplete();
        }

        protected override void OnShowComplete()
        {
            base.OnShowComplete();
            ClassLessonProxy.instance.LaunchIntialActivity(); 
            activityController.EventComplete += HandleActivityComplete;
        }

        protected override void OnHideStart()
        {
            // Stops a load still in progress so it cannot call OnShowComplete after the hide has
            // begun.
            StopAllCoroutines();
            if (activityController != null) activityController.EventComplete -= HandleActivityComplete;
            StartCoroutine(RoutineUnload());
        }

        IEnumerator RoutineUnload()
        {
            if(activityController != null)
            {
                yield return activityController.UnloadActivity();
            }

            yield return SceneManager.UnloadSceneAsync("SceneActivityRCFSet");

            OnHideComplete();
        }

        void HandleActivityComplete(AbstractActivity sender, ActivityResultVO result)
        {
            // Teachers get the results overlay only for item-based activities; the return keeps
            // the student branch from opening it a second time.
            if (UserProxy.instance.IsTeacher && result.ActivitySet.Activities[0].gradableType == ActivityVO.GradableType.ItemBased)
            {
                OpenOverlay<OverlayResults>(result);
                return;
            }

            // A teacher with any other gradable type gets no overlay.
            if (!UserProxy.instance.IsTeacher)
            {
                OpenOverlay<OverlayResults>(result);
            }

        }
    }
}
