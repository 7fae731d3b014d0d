/*
 * An overlay shown when the student has no class. It offers to open student settings to join one,
 * or to skip. It finds the scene's view controller and listens for views that start hiding. When
 * the student settings overlay hides, it records the activation result and closes itself. The
 * listener is added in OnCreate and removed in OnHideStart.
 */
namespace TORLAVAN.View
{
    using Analytics;
    using TORLAVAN.Student.View;

    using UnityEngine;
    using UnityEngine.UI;

    using UView;

    public class ViewClassMissing : AbstractTORLAVANView
    {
        [SerializeField]
        private Button joinClassNotNowButton;
        [SerializeField]
        private Button joinClassButton;
        private ViewController viewController;

        protected override void OnCreate()
        {
            // Requires a GameObject named "_ViewController" that holds a ViewController.
            viewController = GameObject.Find("_ViewController").GetComponent<ViewController>();
            viewController.EventHideStart += ViewController_EventHideStart;
        }

        protected override void OnShowStart(object data)
        {
            AnalyticsTrackerProxy.instance.RegisterScreenView("Class Missing");

            joinClassButton.onClick.AddListener(OnJoinClassButtonClicked);
            joinClassNotNowButton.onClick.AddListener(OnJoinClassNotNowButtonClicked);

            OnShowComplete();
        }

        protected override void OnHideStart()
        {
            viewController.EventHideStart -= ViewController_EventHideStart;
            OnHideComplete();
        }

        private void ViewController_EventHideStart(ViewController sender, System.Type view, ViewDisplayMode displayMode)
        {
            if (view == typeof(OverlayStudentSettings))
            {
                // Leaving settings with the status still Unknown counts as a skip.
                if (ClassActivationProxy.instance.CurrentStatusValue == ClassActivationProxy.Status.Unknown)
                {
                    ClassActivationProxy.instance.SetStatus(ClassActivationProxy.Status.Skip);
                }

                // Reports whether class activation reached Finished.
                AnalyticsTrackerProxy.instance.SendActivateClass(ClassActivationProxy.instance.CurrentStatusValue == ClassActivationProxy.Status.Finished);

                viewController.CloseOverlay(this);
            }
        }

        private void OnJoinClassButtonClicked()
        {
            // Opens the settings overlay with "Toggle_Join_Class" and true as its settings data;
            // this overlay stays open until settings hides.
            viewController.OpenOverlay(
                typeof(OverlayStudentSettings),
                new StudentSettingsData(
                    "Toggle_Join_Class",
                    true
                ),
                false
            );
        }

        private void OnJoinClassNotNowButtonClicked()
        {
            ClassActivationProxy.instance.SetStatus(ClassActivationProxy.Status.Skip);
            viewController.CloseOverlay(this);
        }
    }
}
