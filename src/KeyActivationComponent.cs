/*
 * Confirms an activation key. Configure stores the key and shows course and level names from the
 * API data, and Next or Enter redeems the key through the backend while the UI is locked. The
 * result goes out through SuccessAction or FailedAction, and cancelling goes through CancelAction;
 * each is skipped when unset. OnShowStart wires the inline error parts and the button listeners,
 * and DestroyView removes those listeners.
 */
using System;
using System.Linq;
using Analytics;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using static TORLAVAN.Model.BackendProxy;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Services;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class KeyActivationComponent : BaseLoginComponent
{
    #region Object references

    [SerializeField]
    private RectTransform mainContainer;

    //Buttons
    [SerializeField]
    protected Button buttonNext;
    [SerializeField]
    protected Button buttonCancel;

    //Course, Level info
    [SerializeField]
    protected Text CourseText;
    [SerializeField]
    protected Text LevelText;

    [SerializeField]
    private LocalisedText errorText;
    [SerializeField]
    private ContentSizeFitter errorContentSizeFitter;
    [SerializeField]
    private GameObject errorContainer;

    #endregion

    #region Properties

    public Action SuccessAction { get; set; }
    public Action FailedAction { get; set; }
    public Action CancelAction { get; set; }
    public override GameObject MainContainer
    {
        get { return mainContainer.gameObject; }
    }

    private string key;

    #endregion

    #region Public Methods

    public override void OnShowStart(object data)
    {
        base.OnShowStart(data);

        // Assigning these three enables the base ShowError and HideError for this screen.
        ErrorText = errorText;
        ErrorContentSizeFitter = errorContentSizeFitter;
        ErrorContainer = errorContainer;

        buttonNext.onClick.AddListener(RedeemKey);
        buttonCancel.onClick.AddListener(OnCancelButtonPressed);
    }

    public override void DestroyView()
    {
        base.DestroyView();

        buttonNext.onClick.RemoveListener(RedeemKey);
        buttonCancel.onClick.RemoveAllListeners();
    }

    public override void OnEnterPressed()
    {
        base.OnEnterPressed();
        RedeemKey();
    }

    private void OnCancelButtonPressed()
    {
        AnalyticsTrackerProxy.instance.SendActivationCodeConfirmCancel();

        KeyActivationProxy.instance.finishedValue = false;

        if (CancelAction != null)
            CancelAction();
    }

    /// <summary>
    /// Configure the view with data from the api
    /// </summary>
    public void Configure(string key, JObject data)
    {
        this.key = key;
        // Selects each element of the bundle's name array: the first is the course and the second
        // the level.
        var names = data.SelectTokens("$.bundle.name[*]").ToList();
        CourseText.text = names[0].ToString();

        // A non-empty level without the word level, in any case, gets a Level prefix, so 3 becomes
        // Level 3; otherwise it is shown as is, and fewer than two names leave it blank.
        LevelText.text = names.Count >= 2 ? (!string.IsNullOrEmpty((names[1].ToString())) && !names[1].ToString().ToLower().Contains("level") ? "Level " + names[1].ToString() : names[1].ToString()) : "";
    }

    private void RedeemKey()
    {
        // Locking disables Next and, through the base locked flag, stops Enter from starting a
        // second redemption while this one is pending.
        SetUILocked(true);
        SolrarelProxy.instance.RedeemActivationCode(key, delegate (FrontEndAction desiredAction, BackendResponse response, JObject data)
        {
            if (desiredAction == FrontEndAction.Continue)
            {
                // On success the UI stays locked; only failure unlocks it for another try.
                KeyActivationProxy.instance.finishedValue = true;
                PlayerPrefs.SetInt("new_subscription", 1); // This is used as an indicator for screen transitioning. We return to the "content hub", but need to handle the case of a brand new user differently (we don't want to delete their jsons).
                if (SuccessAction != null)
                    SuccessAction();
            }
            else
            {
                if (FailedAction != null)
                    FailedAction();

                SetUILocked(false);
            }
        });
    }
    #endregion

    #region Utility Methods

    protected void SetUILocked(bool locked)
    {
        this.locked = locked;

        // Only Next is disabled; Cancel stays usable while locked.
        this.buttonNext.interactable = !locked;
    }

    #endregion
}
