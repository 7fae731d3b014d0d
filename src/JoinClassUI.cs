/*
 * Lets a student join a class by typing a code, and lists the classes already joined. The join
 * button is re-evaluated every frame and is enabled only for an eight-character code while no
 * request is in flight. Pressing it sends the code through the class proxy, whose callback either
 * shows a localised error or plays the success animation. After success the screen either closes
 * the enclosing settings overlay after a short delay, when the overlay's data asks for that, or
 * rebuilds the class list in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TORLAVAN.Model;
using TORLAVAN.Model.Services;
using TORLAVAN.Student.View;
using UnityEngine;
using UnityEngine.UI;

public class JoinClassUI : MonoBehaviour
{
    // DATA

    [SerializeField]
    private GameObject classListItemViewPrefab;
    /// <summary>
    /// Rows created by UpdateClassesView, kept so the next rebuild can destroy them before adding
    /// new ones.
    /// </summary>
    private readonly List<ClassRoomListItem> classViewList = new List<ClassRoomListItem>();
    private int successHash = Animator.StringToHash("success");

    // VIEW
    [Header("Left hand side")]
    [SerializeField]
    private GameObject askTeacherRoot;
    [SerializeField]
    private GameObject classOverviewRoot;
    [SerializeField]
    private Text classesAmountNumberText;
    [SerializeField]
    private Text myClassText;
    [SerializeField]
    private RectTransform classListRoot;

    [Header("Right hand side")]
    [SerializeField]
    private Button buttonJoinClass;
    [SerializeField]
    private GameObject cancelRoot;
    [SerializeField]
    private Button buttonCancel;
    [SerializeField]
    private InputField inputField;
    [SerializeField]
    private GameObject errorContainer;
    [SerializeField]
    private LocalisedText errorText;
    [SerializeField]
    private Animator rightSideAnimator;

    /// <summary>
    /// True from sending a code until its callback runs; while set, the join button stays disabled
    /// so the same code is not sent twice.
    /// </summary>
    private bool isSendingCode;
    private OverlayStudentSettings overlayStudentSettings;

    protected void Awake()
    {
        // Found in the parent hierarchy; later methods read its StudentSettingsData and close it.
        overlayStudentSettings = GetComponentInParent<OverlayStudentSettings>();
        buttonCancel.onClick.AddListener(OnCancelButtonClicked);
        buttonJoinClass.onClick.AddListener(OnJoinClassButtonClicked);
        errorContainer.SetActive(false);
        UpdateClassesView();
        UpdateJoinClassButton();
    }

    protected void Update()
    {
        UpdateCancelButton();
        UpdateJoinClassButton();
    }

    protected void OnDestroy()
    {
        // Stops the pending delayed close so it does not fire after this component is gone.
        base.StopAllCoroutines();
        buttonJoinClass.onClick.RemoveListener(OnJoinClassButtonClicked);
    }

    private void OnCancelButtonClicked()
    {
        overlayStudentSettings.CloseOverlay(overlayStudentSettings);
    }

    private void OnJoinClassButtonClicked()
    {
        errorContainer.SetActive(false);
        Analytics.AnalyticsTrackerProxy.instance.RegisterButtonClick("Join A Class");
        isSendingCode = true;
        ClassProxy.instance.JoinClass(inputField.text, OnJoinClassCallback);
    }

    private void OnJoinClassCallback(bool success, string errorCode, TORLAVAN.Model.Data.Content.ClassVO newAddedClassVO)
    {
        Analytics.ClassAnalytics.TrackClassJoinedEvent(success);
        isSendingCode = false;
        if (!success)
        {
            Debug.LogError(errorCode);
            if (string.IsNullOrEmpty(errorCode))
                errorCode = string.Empty;
            // Matching is case-insensitive and by substring, so a code such as
            // "Error.InvalidJoiningCode" still gets the invalid-code message.
            if (errorCode.ToLower().Contains("invalidjoiningcode") || errorCode.ToLower().Contains("findgroup_failed"))
            {
                errorText.SetKey("");
                errorText.text = "The code you have entered is invalid. Please try again.";
            }
            else if (errorCode.ToLower().Contains("duplicategroupmember"))
            {
                errorText.SetKey("");
                errorText.text = "You are already a member of this class.";
            }
            else
            {
                // Other errors become localisation keys: "timeout" is looked up as
                // "[ERROR]timeout", and if that key has no translation the generic
                // "[ERROR]fallback_error" key is shown instead.
                errorCode = "[ERROR]" + errorCode;
                if (LocalisationController.instance.GetString(errorCode) ==
                    LocalisationController.kDefaultString)
                    errorCode = "[ERROR]fallback_error";
                errorText.SetKey(errorCode);
            }

            errorContainer.SetActive(true);
        }
        else
        {
            inputField.text = "";
            rightSideAnimator.SetTrigger(successHash);
            // Null settings data counts as not closing, so the list is refreshed instead.
            if (overlayStudentSettings.StudentSettingsData != null &&
                overlayStudentSettings.StudentSettingsData.CloseOnJoinClass)
            {
                ClassActivationProxy.instance.SetStatus(ClassActivationProxy.Status.Finished);
                // The 1.5 s wait gives time after the success trigger before the overlay closes.
                // It uses real time, so it still elapses when the time scale is zero.
                StartCoroutine(WaitForShowSuccessView(OnWaitForSuccesCompleted));
            }
            else
            {
                Analytics.AnalyticsTrackerProxy.instance.SendActivateClassAfterLogin();
                UpdateClassesView();
            }
        }
    }

    private void OnWaitForSuccesCompleted()
    {
        overlayStudentSettings.CloseOverlay(overlayStudentSettings);
    }

    private void UpdateCancelButton()
    {
        // The cancel button is shown only when the overlay will close itself after a successful
        // join.
        bool active = overlayStudentSettings.StudentSettingsData != null &&
                      overlayStudentSettings.StudentSettingsData.CloseOnJoinClass;
        cancelRoot.SetActive(active);
    }

    private void UpdateJoinClassButton()
    {
        // For example, a seven-character code, or any code while a request is pending, leaves the
        // button disabled.
        buttonJoinClass.interactable = inputField.text.Length == 8 && !isSendingCode;
    }

    private void UpdateClassesView()
    {
        var hasClasses = ClassProxy.instance.HasClassesOfType("class", true);
        // With no classes, only the ask-teacher panel is shown and any existing rows are left as
        // they are.
        askTeacherRoot.SetActive(!hasClasses);
        classOverviewRoot.SetActive(hasClasses);
        if (hasClasses)
        {
            classesAmountNumberText.text = ClassProxy.instance.GetClassesCountOfType("class", true).ToString();
            // A count of 0 or 1 gives the singular label; 2 or more gives the plural.
            myClassText.text = ClassProxy.instance.GetClassesCountOfType("class", true) <= 1 ? "My class" : "My classes";
            ClearClasses();
            var classesOfTypeClass = GetClassesOfTypeClass();
            for (var index = 0; index < classesOfTypeClass.Count; index++)
            {
                var classVo = classesOfTypeClass[index];
                // Rows are numbered from 1, so the third class gets the number 3.
                var component = Instantiate(classListItemViewPrefab, classListRoot).GetComponent<ClassRoomListItem>();
                classViewList.Add(component);
                component.Initialize(index + 1, classVo);
            }
        }
    }

    private void ClearClasses()
    {
        foreach (var classRoomListItem in classViewList)
            Destroy(classRoomListItem.gameObject);
        classViewList.Clear();
    }

    private static IEnumerator WaitForShowSuccessView(Action callback)
    {
        yield return new WaitForSecondsRealtime(1.5f);
        callback();
    }

    private List<TORLAVAN.Model.Data.Content.ClassVO> GetClassesOfTypeClass()
    {
        return ClassProxy.instance.GetClasses(true, "class");
    }
}
