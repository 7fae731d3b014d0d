/*
 * Shows a loading screen while a content group is loaded or unloaded, then moves on to the
 * requested location. OnShowStart picks RoutineLoad or RoutineUnload from the ContentLoadVO,
 * unwrapping a ClassLessonLoadVO to its lesson. RoutineLoad drives the loader and progress bar,
 * may wait for answer data, and hands over to StartActivity, which sets up any AbstractActivity
 * found in the scene. Both paths end in OnShowComplete, which changes location only when no error
 * was recorded. Load errors open a popup whose callback aborts and returns to the previous
 * location.
 */
using System;
using System.Collections;
using Analytics;
using TORLAVAN.Content;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.RCF;
using TORLAVAN.View;
using UnityEngine;

namespace TORLAVAN.Student.View
{
    public class ViewLoad : AbstractTORLAVANView
    {
        [Header("Components")]
        [SerializeField] private GameObject loadingUiPrefab;
        [SerializeField]
        private Camera uiCamera;

        private const float TRANSITION_TIME = 0.75f;

        private LoadingUI loadingUI;

        private bool aborted = false;
        private ContentLoadVO contentLoad;
        private ContentGroupLoader _loader;
        private Coroutine _routine;
        private string _activityError;
        /// <summary>
        /// This is the bar's progress when this load began. ShowProgress scales the loader's
        /// progress into the range above it so the bar never moves back.
        /// </summary>
        private float startPercent;

        private AbstractActivity controller;
        /// <summary>
        /// Looked up lazily and cached; while no AbstractActivity exists, the search repeats on
        /// each access.
        /// </summary>
        private AbstractActivity Controller
        {
            get
            {
                if (controller == null)
                {
                    controller = FindFirstObjectByType<AbstractActivity>();
                }
                return controller;
            }
        }

        private bool IsGoingToStartRCFActivity => Controller != null && contentLoad is ActivityContentLoadVO;


        protected override void Update()
        {
            base.Update();
        }

        protected void OnDestroy()
        {
            RemoveCamera();
        }


        private void RemoveCamera()
        {
            // On destroy, uiCamera is removed from the UnityOverlay component of the object named
            // "UnityOverlay", when that object and component exist.
            var unityOverlayExists = GameObject.Find("UnityOverlay");
            if (unityOverlayExists && transform)
            {
                var controller = unityOverlayExists.GetComponent<UnityOverlay>();
                if (controller)
                {
                    controller.RemoveCamera(uiCamera);
                }
            }
        }




        protected override void OnShowStart(object data)
        {
            AnalyticsTrackerProxy.instance.RegisterScreenView("Loading");

            this.contentLoad = data as ContentLoadVO;

            // A progress bar carried over from the previous load is reparented under this view and
            // keeps its current value; otherwise a new one is made from the prefab.
            if (contentLoad.preExistingProgress != null)
            {
                this.loadingUI = contentLoad.preExistingProgress;
                this.loadingUI.transform.SetParent(this.transform);
            }
            else
            {
                this.loadingUI = Instantiate(this.loadingUiPrefab, this.transform).GetComponent<LoadingUI>();
            }

            this.startPercent = this.loadingUI.Progress;

            // When data is null, no routine starts.
            if (this.contentLoad.data != null)
            {
                // A ClassLessonLoadVO is unwrapped so that its lesson is what gets loaded or
                // unloaded; any other data is passed on as is.
                if (this.contentLoad.data is ClassLessonLoadVO)
                {
                    ClassLessonLoadVO classLessonLoadVO = this.contentLoad.data as ClassLessonLoadVO;
                    if (this.contentLoad.mode == LoadingMode.Unload)
                    {
                        this._routine = StartCoroutine(RoutineUnload(classLessonLoadVO.lesson));
                    }
                    else
                    {
                        this._routine = StartCoroutine(RoutineLoad(classLessonLoadVO.lesson, this.contentLoad.mode, this.contentLoad.viewMode));
                    }
                }
                else
                {
                    if (this.contentLoad.mode == LoadingMode.Unload)
                    {
                        this._routine = StartCoroutine(RoutineUnload(this.contentLoad.data));
                    }
                    else
                    {
                        this._routine = StartCoroutine(RoutineLoad(this.contentLoad.data, this.contentLoad.mode, this.contentLoad.viewMode));
                    }
                }
            }
        }

        protected override void OnShowComplete()
        {
            base.OnShowComplete();

            // Moves to the target location only when the loader, if any, reported no error and
            // StartActivity recorded none. Otherwise the loader's bundles and assets are unloaded
            // and the loader is dropped.
            if ((this._loader == null || string.IsNullOrEmpty(this._loader.error)) && string.IsNullOrEmpty(this._activityError))
            {
                ChangeLocation(this.contentLoad.targetLocation, this.contentLoad.viewData);
            }
            else
            {
                //Unload all AssetBundles and destroy all loaded assets
                this._loader.Unload();
                this._loader = null;
            }
        }

        protected override void OnHideStart()
        {
            // Stops a running load or unload routine so it cannot call OnShowComplete after the
            // view has started hiding.
            if (this._routine != null)
            {
                StopCoroutine(this._routine);
                this._routine = null;
            }

            base.OnHideStart();
        }

        private IEnumerator RoutineUnload(IContentGroup content)
        {
            Debug.LogFormat("[ViewContentLoad] Unloading: {0}", content);

            float timeStart = Time.realtimeSinceStartup;

            ContentLoadProxy.instance.Unload();

            yield return null;

            // Keeps the screen up for at least 0.5 s. An unload that took 0.2 s waits 0.3 s more,
            // and one that took 0.8 s waits 0.
            float wait = Mathf.Max(0f, 0.5f - (Time.realtimeSinceStartup - timeStart));
            yield return new WaitForSeconds(wait);

            this._routine = null;
            this.OnShowComplete();
        }

        private IEnumerator StartActivity(float timeStart, ViewMode viewMode = ViewMode.Standard)
        {
            if (Controller != null)
            {
                if (contentLoad is ActivityContentLoadVO)
                {
                    // Setup is polled each frame until IsSetup turns true. Data that is not an
                    // ActivityContentLoadVO records _activityError instead, which sends
                    // OnShowComplete down its error branch.
                    Controller.Setup((contentLoad as ActivityContentLoadVO).activity, false, viewMode);

                    while (!Controller.IsSetup)
                    {
                        yield return null;
                    }
                }
                else
                {
                    this._activityError = "Failed to load activity data (_vo is not an ActivityContentLoadVO)";
                }
                Debug.Log("[ViewLoad] Activity setup");
            }

            // The 0.5 s minimum is measured from the timeStart that RoutineLoad passes in, so load
            // time counts toward it.
            float wait = Mathf.Max(0f, 0.5f - (Time.realtimeSinceStartup - timeStart));
            yield return new WaitForSeconds(wait);

            this._routine = null;
            OnShowComplete();
        }

        private void AbortLoading()
        {
            // Runs once: later calls do nothing after aborted is set, even if the error popup
            // fires more than once.
            if (!this.aborted)
            {
                this.aborted = true;
                //stop any IEnumerator
                StopAllCoroutines();
                // remove any loaded asset and go back
                ContentLoadProxy.instance.Unload();

                GoBackViewControllerProxy.instance.GoBackToPreviousLocation();
            }
        }


        private IEnumerator RoutineLoad(IContentGroup data, LoadingMode mode, ViewMode viewMode = ViewMode.Standard)
        {
            float timeStart = Time.realtimeSinceStartup;
            bool answerLoadComplete = false;
            bool answerLoadSucceed = false;
            // Non-standard view modes of an ActivitySetVO also load answers for the set's first
            // activity, so Activities must hold at least one entry. The callback fills the two
            // flags that the wait loop below reads.
            if (viewMode != ViewMode.Standard)
            {
                if (data is ActivitySetVO)
                {
                    ActivitySetVO activitySetVO = data as ActivitySetVO;
                    ActivityVO activityVO = activitySetVO.Activities[0];
                    NotificationProxy.instance.LoadAnswers(activityVO.activityID, activitySetVO.ActivitySetID, (isComplete, isSucceed) =>
                    {
                        answerLoadComplete = isComplete;
                        answerLoadSucceed = isSucceed;
                        if (!isSucceed) Debug.LogError("Failed to load the teacherScore data");
                    });
                }
            }

            // An AppManifest is loaded as app content; anything else goes through Load, with
            // reloading requested when the mode is Reload.
            _loader = data is AppManifest
                ? ContentLoadProxy.instance.LoadAppContent(data, OnError)
                : ContentLoadProxy.instance.Load(data, OnError, mode == LoadingMode.Reload);
            Debug.LogFormat("[ViewLoad] Loading: {0}", data);
            // When no loader is returned, this routine ends without starting the activity or
            // calling OnShowComplete.
            if (_loader != null)
            {
                if (viewMode != ViewMode.Standard && data is ActivitySetVO)
                {
                    float time = 0f;
                    // The loop always runs at least 5 s. After that
                    // it stops once the loader is done and the answers have returned.
                    while (!_loader.IsDone || !answerLoadComplete || time < 5)
                    {
                        ShowProgress();
                        time += Time.deltaTime;
                        yield return null;
                    }

                    // A failed answer load shows the error popup and ends the routine before the
                    // activity starts.
                    if (!answerLoadSucceed)
                    {
                        Debug.Log("time" + time);
                        OnError();
                        yield break;
                    }
                }
                else
                {
                    float time = 0f;
                    // Standard loads also last at least 0.5 s of frame time, counted with
                    // Time.deltaTime, before the activity starts.
                    while (!_loader.IsDone || time < 0.5f)
                    {
                        ShowProgress();
                        time += Time.deltaTime;
                        yield return null;
                    }
                }
                StartCoroutine(StartActivity(timeStart, viewMode));
            }
        }

        private void OnError()
        {
            // Used both as the loader's error callback and for failed answer loads; dismissing the
            // popup aborts loading.
            ErrorPopupProxy.instance.OpenProxyErrorPopup(null, "Data missing. Go online to continue.", () =>
            {
                this.AbortLoading();
            });
        }

        private void ShowProgress()
        {

            if (this._loader.state == ContentLoaderState.Done)
            {
                return;
            }

            // The bar uses fixed bands: it shows 0.91 while the scene loads, fills toward 0.61
            // during LoadingBundlesAndData, and fills toward 1 in other unfinished states.
            if (this._loader.state == ContentLoaderState.LoadingScene)
            {
                this.loadingUI.SetProgress(0.910f);
                return;
            }

            float totalPercent = this._loader.state == ContentLoaderState.LoadingBundlesAndData ? 0.61f : 1f;

            // When the band's end is below the start value, the bar holds at startPercent. For
            // example, startPercent 0.2 in LoadingBundlesAndData with loader progress 0.5 gives
            // 0.2 + 0.41 × 0.5 = 0.405, while startPercent 0.7 there stays at 0.7.
            if (totalPercent < startPercent)
            {
                this.loadingUI.SetProgress(startPercent);
                return;
            }

            float progressPercent = totalPercent - startPercent;
            this.loadingUI.SetProgress(startPercent + (progressPercent * this._loader.progress));
        }



    }
}
