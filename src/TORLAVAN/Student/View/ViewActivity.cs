/*
 * Hosts an activity inside a view: it listens for the activity controller's completion to open the
 * results overlay, and on hide stops its pending work and unloads the activity before reporting
 * the hide complete. The pause button is hidden on creation and on every show.
 */
using TORLAVAN.View;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Content;
using UnityEngine.UI;
using System.Collections;
using UnityEngine;
using UView;

namespace TORLAVAN.Student.View
{
    public class ViewActivity : AbstractActivityView
    {
        [Header("Components")]
        [SerializeField] private Button _buttonPause;            // Pause/Outro button

        [Header("Prefabs")]
        [SerializeField] private Animation _prefabChallengeTitle; // Intro/Outro animation


        protected override void OnCreate()
        {
            _buttonPause.gameObject.SetActive(false);
        }

        /// <summary> OnShowStart </summary>
        protected override void OnShowStart(object data)
        {
            base.OnShowStart(data);

            _buttonPause.gameObject.SetActive(false);
        }

        /// <summary> OnShowComplete </summary>
        protected override void OnShowComplete()
        {
            // Paired with the removal in OnHideStart.
            activityController.EventComplete += HandleActivityComplete;

            base.OnShowComplete();
        }

        /// <summary> OnHideStart </summary>
        protected override void OnHideStart()
        {
            CancelInvoke("HandleActivityStart");

            // Stops running coroutines before RoutineUnload starts, since StopAllCoroutines would
            // otherwise end the unload too.
            StopAllCoroutines();

            activityController.EventComplete -= HandleActivityComplete;

            StartCoroutine(RoutineUnload());
        }

        private IEnumerator RoutineUnload()
        {
            // With no controller the unload is skipped and the hide completes at once.
            if (activityController != null)
            {
                yield return activityController.UnloadActivity();
            }

            // OnHideComplete runs only after the activity has finished unloading.
            OnHideComplete();
        }

        /// <summary> OnActivityChange </summary>
        public override void OnActivityChange()
        {
        }

        private void HandleActivityComplete(TORLAVAN.Content.AbstractActivity sender, ActivityResultVO result)
        {
            // The results overlay receives the activity result, and the web view UI is then made
            // interactable.
            OpenOverlay<OverlayResults>(result);
            Debug.Log("...HandleActivityComplete...");
            WebviewManager.MakeUIInteractable();
        }

        private void HandlePauseButtonPressed()
        {
            OpenOverlay<OverlayPause>(activitySetVO);
            StopTime(true, true);
        }
    }
}
