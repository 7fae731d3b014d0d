/*
 * Hosts a classroom lesson. On show it saves the screen camera's clear flags and switches them to
 * Skybox, starts the lesson through ClassLessonProxy, and changes location to ViewLoad with the
 * returned ContentLoadVO. When the lesson's target view finishes showing, it opens the control
 * overlay through the virtual OpenControls. When the lesson ends, it closes the control bar and
 * loads again in Unload mode, returning to returnToLocation. Hiding restores the clear flags and
 * removes both handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UView;
using TORLAVAN;
using TORLAVAN.Classroom.Model.Data;
using TORLAVAN.View;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Student.View;
using TORLAVAN.Classroom.Model;
using TORLAVAN.RCF;

namespace TORLAVAN.Classroom.View
{
    public class ViewClassroomModule : AbstractTORLAVANView
    {
        ClassroomModuleVO classRoomModule;
        /// <summary>
        /// Saved so OnHideStart can restore the camera's clear flags.
        /// </summary>
        CameraClearFlags _oldClearFlags;
        /// <summary>
        /// The view type whose show-complete event opens the controls.
        /// </summary>
        Type _targetLocation;
        
        protected ViewController viewController;

        protected override void OnShowStart(object data)
        {
            classRoomModule = data as ClassroomModuleVO;
            StartCoroutine(RoutineLoadModule());
        }

        IEnumerator RoutineLoadModule()
        {
            // Waits one frame before completing the show.
            yield return null;

            OnShowComplete();
        }

        protected override void OnShowComplete()
        {
            base.OnShowComplete();

            _oldClearFlags = DisplayProxy.instance.ScreenCamera.clearFlags;

            DisplayProxy.instance.ScreenCamera.clearFlags = CameraClearFlags.Skybox;

            ClassLessonProxy.instance.EventEndLesson += HandleEventEndLesson;

            // If data was not a ClassroomModuleVO, classRoomModule is null and this line throws.
            ContentLoadVO contentToLoad = ClassLessonProxy.instance.StartLesson(classRoomModule.lesson);
            _targetLocation = contentToLoad.targetLocation;

            viewController = ViewControllerProxy.instance.GetViewController();

            // Subscribed before ChangeLocation so a completion raised during the change is not
            // missed.
            viewController.EventShowComplete += HandleViewShowComplete;
            viewController.ChangeLocation<ViewLoad>(contentToLoad);
        }

        void HandleEventEndLesson()
        {
            viewController.CloseOverlay<OverlayControlbar>();

            ContentLoadVO loadInfo = 
                new ContentLoadVO( 
                    new ClassLessonLoadVO(classRoomModule.lesson),
                    classRoomModule.returnToLocation, mode: LoadingMode.Unload
                );

            viewController.ChangeLocation<ViewLoad>(loadInfo);
        }

        protected virtual void OpenControls()
        {
            viewController.OpenOverlay<OverlayControlbar>();
        }

        void HandleViewShowComplete(ViewController sender, Type view, ViewDisplayMode displayMode)
        {
            // Completions of other views are ignored. Unsubscribing on the first match means the
            // controls open only once.
            if (view == _targetLocation)
            {
                viewController.EventShowComplete -= HandleViewShowComplete;

                OpenControls();
            }
        }

        protected override void OnHideStart()
        {
            DisplayProxy.instance.ScreenCamera.clearFlags = _oldClearFlags;

            // Removing a handler that was already removed does nothing, so this is fine after the
            // target view has shown.
            viewController.EventShowComplete -= HandleViewShowComplete;
            ClassLessonProxy.instance.EventEndLesson -= HandleEventEndLesson;

            StartCoroutine(RoutineUnload());
        }

        IEnumerator RoutineUnload()
        {
            // Waits one frame before completing the hide.
            yield return null;

            OnHideComplete();
        }
    }
}
