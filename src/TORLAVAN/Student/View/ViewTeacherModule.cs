/*
 * Hosts the teacher interface by loading the "SceneTeacherView" scene additively when shown and
 * unloading it when hidden. OnShowComplete and OnHideComplete are signalled only after the
 * matching async operation finishes. When the show data is a Type, it is stored and, once loading
 * ends, passed to the view controller's Setup so the teacher view opens at that location.
 */
using TORLAVAN.Content;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.RCF;
using TORLAVAN.View;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TORLAVAN.Student.View
{
    public class ViewTeacherModule : AbstractTORLAVANView
    {
        private Type _targetLocation;
        private const string kSceneName = "SceneTeacherView";

        protected override void OnShowStart(object data)
        {
            // The field is not cleared when the data is not a Type, so a target stored on an
            // earlier show would be used again.
            if (data is Type)
            {
                _targetLocation = (Type)data;
            }

            StartCoroutine(RoutineLoadScene());
        }

        IEnumerator RoutineLoadScene()
        {
            yield return SceneManager.LoadSceneAsync(kSceneName, LoadSceneMode.Additive);
            OnShowComplete();

            if (_targetLocation != null)
            {
                var vc = ViewControllerProxy.instance.GetViewController();
                Debug.Log("viewController " + vc);
                vc.Setup(_targetLocation);
            }
        }

        protected override void OnHideStart()
        {
            StartCoroutine(RoutineUnloadScene());
        }

        IEnumerator RoutineUnloadScene()
        {
            yield return SceneManager.UnloadSceneAsync(kSceneName);
            OnHideComplete();
        }
    }
}
