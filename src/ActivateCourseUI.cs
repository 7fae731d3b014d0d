/*
 * Drives a two-step course activation panel: a validation component checks a typed key, and on a
 * valid key the panel switches to an activation component configured with that key and its JSON
 * info. Awake wires both components' callbacks to this class and starts both views, and OnDestroy
 * removes most of those handlers and destroys both views. On success it reports analytics, tells
 * the subscription proxy, reloads the app when the user is on the units or course-select view, and
 * closes the student settings overlay. Cancel or back returns to the validation step.
 */
using TORLAVAN;
using TORLAVAN.Model;
using TORLAVAN.Student.View;
using Product_Student;
using UnityEngine;

public class ActivateCourseUI : MonoBehaviour
{
    // View

    [SerializeField] private KeyValidationComponent keyValidationComponent;
    [SerializeField] private KeyActivationComponent keyActivationComponent;

    protected void Awake()
    {
        // This is an assignment, not a combine, so it becomes the only valid-key callback on the
        // validation component.
        keyValidationComponent.KeyIsValidAction = ShowKeyActivationScreen;
        keyActivationComponent.OnBackPressed += OnCancelAction;
        var keyActivationComponentCancelAction = keyActivationComponent;
        // Delegate.Combine appends OnCancelAction to any existing handlers, the same as +=, so the
        // back button and cancel both end up here.
        keyActivationComponentCancelAction.CancelAction =
            (System.Action) System.Delegate.Combine(keyActivationComponentCancelAction.CancelAction,
                new System.Action(OnCancelAction));
        var keyActivationComponentSuccessAction = keyActivationComponent;
        keyActivationComponentSuccessAction.SuccessAction =
            (System.Action) System.Delegate.Combine(keyActivationComponentSuccessAction.SuccessAction,
                new System.Action(OnSuccessAction));
        var keyActivationComponentFailedAction = keyActivationComponent;
        keyActivationComponentFailedAction.FailedAction =
            (System.Action) System.Delegate.Combine(keyActivationComponentFailedAction.FailedAction,
                new System.Action(OnFailedAction));
        keyValidationComponent.OnShowStart(null);
        keyActivationComponent.OnShowStart(null);
    }

    protected void OnDestroy()
    {
        keyActivationComponent.OnBackPressed -= OnCancelAction;
        var keyActivationComponentCancelAction = keyActivationComponent;
        // Delegate.Remove with a fresh delegate still finds the handler added in Awake, because
        // delegates compare equal by target and method.
        keyActivationComponentCancelAction.CancelAction =
            (System.Action) System.Delegate.Remove(keyActivationComponentCancelAction.CancelAction,
                new System.Action(OnCancelAction));
        var keyActivationComponentSuccessAction = keyActivationComponent;
        keyActivationComponentSuccessAction.SuccessAction =
            (System.Action) System.Delegate.Remove(keyActivationComponentSuccessAction.SuccessAction,
                new System.Action(OnSuccessAction));
        keyValidationComponent.DestroyView();
        keyActivationComponent.DestroyView();
    }

    private void ShowKeyActivationScreen(string key, Newtonsoft.Json.Linq.JObject keyInfo)
    {
        Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Validate Key");
        keyValidationComponent.MainContainer.SetActive(false);
        keyActivationComponent.MainContainer.SetActive(true);
        keyActivationComponent.Configure(key, keyInfo);
    }

    private void OnSuccessAction()
    {
        Analytics.AnalyticsTrackerProxy.instance.SendActivationCodeActivated();
        SubscriptionProxy.instance.OnActivatedSubscription();
        // A full app reload is forced only when the current location is the units or course-select
        // view; from anywhere else the overlay just closes.
        if ((ViewControllerProxy.instance.GetViewController().currentLocation is ViewUnits) ||
            (ViewControllerProxy.instance.GetViewController().currentLocation is ViewCourseSelect))
            ApplicationProxy.instance.ForceReloadViewAppLoad();
        ViewControllerProxy.instance.GetViewController().CloseOverlay<OverlayStudentSettings>();
    }

    private void OnFailedAction()
    {
    }

    private void OnCancelAction()
    {
        Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Cancel Activation");
        keyValidationComponent.MainContainer.SetActive(true);
        // Unlocks the validation UI on return, whatever lock state it was left in.
        keyValidationComponent.SetUILocked(false);
        keyActivationComponent.MainContainer.SetActive(false);
    }
}
