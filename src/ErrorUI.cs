/*
 * Fills and shows an error popup. Initialise sets the title and message, picks one of several
 * button layouts by the number of actions, and wires each button to close the popup, send
 * analytics and then run its action. AddExtraCallbackToButton later appends a callback to a button
 * found by its label. AdjustHeight sizes the panel from the button count and the message height,
 * and OnDestroy removes every button listener and stops the darkened background.
 */
using System;
using System.Linq;
using Analytics;
using TORLAVAN.Student.View;
using UnityEngine;
using UnityEngine.UI;
using UView;

public class ErrorUI : MonoBehaviour
{
    [SerializeField]
    private RectTransform rectTrans;
    [SerializeField]
    private MouseInfoComponent darkenedBackground;

    [Header("Components")]
    [SerializeField]
    private Text errorTitleText;
    [SerializeField]
    private Text errorText;

    [SerializeField]
    private ErrorButtonUI[] buttonUIs;

    private ViewController viewController;
    private ViewError viewError;

    public ErrorButtonUI ActiveButtonUI
    {
        get;
        set;
    }
    
    public void Initialise(string errorTitleTextParam, string errorTextParam, ViewError.ButtonData[] buttonActions, GameObject context, ViewController viewController, ViewError viewError)
    {
        this.viewController = viewController;
        this.viewError = viewError;
        // For the no-connection title, the message is replaced unless one of the buttons offers
        // going offline.
        if (errorTitleTextParam == "No connection")
        {
            if (!buttonActions.Any(x => x.Text.Contains("Go Offline")))
            {
                errorTextParam = "We can not reach the server. Please try again when you have an active internet connection.";
            }
        }

        gameObject.SetActive(true);
        errorTitleText.text = errorTitleTextParam;
        errorText.text = errorTextParam;

        int buttonCount = buttonActions.Length;
        // Every layout is hidden first so only the chosen one shows.
        foreach (ErrorButtonUI buttonUI in buttonUIs)
        {
            buttonUI.gameObject.SetActive(false);
        }

        // With several layouts, the index is the action count minus one, so two actions use
        // buttonUIs[1]; with a single layout, index 0 is used.
        int buttonPosition = buttonUIs.Length > 1 ? buttonCount - 1 :  0 ; //Pick the appropriate text and button position for the number of buttons there are
        
        ActiveButtonUI = buttonUIs[buttonPosition];
        ActiveButtonUI.gameObject.SetActive(true);

        for (int buttonIndex = 0; buttonIndex < buttonCount; buttonIndex++)
        {
            ViewError.ButtonData buttonAction = buttonActions[buttonIndex];

            // Each iteration's locals are captured by the lambdas below, so every button reports
            // its own text and runs its own action.
            string buttonActionText = buttonAction.Text;
            ActiveButtonUI.buttonTexts[buttonIndex].text = buttonAction.Text;
            ActiveButtonUI.buttons[buttonIndex].onClick.AddListener(CleanUpPopup);
            ActiveButtonUI.buttons[buttonIndex].onClick.AddListener(() => SendAnalytics(buttonActionText));
            ActiveButtonUI.buttons[buttonIndex].onClick.AddListener(() => buttonAction.OnClickAction()); //This should be the last thing added to the button so any extra callbacks run first
        }

        if (darkenedBackground != null)
        {
            darkenedBackground.StartChecking();
        }

        AdjustHeight(buttonCount);
    }

    public void OnDestroy()
    {
        int buttonCount = buttonUIs.Length;
        for (int buttonUIIndex = 0; buttonUIIndex < buttonCount; ++buttonUIIndex)
        {
            buttonUIs[buttonUIIndex].Cleanup();
        }

        if (darkenedBackground != null)
        {
            darkenedBackground.StopChecking();

            darkenedBackground.gameObject.SetActive(false);
        }
    }

    public void AddExtraCallbackToButton(string buttonName, Action action) 
    {
        // Labels are matched case-insensitively; when none matches, nothing is added.
        Text resultButtonName = ActiveButtonUI.buttonTexts.FirstOrDefault(x => x.text.ToLower() == buttonName.ToLower());
        if (resultButtonName != null)
        {
            int buttonIndex = Array.IndexOf(ActiveButtonUI.buttonTexts, resultButtonName);
            // Removing and re-adding CleanUpPopup moves it behind the listeners added in
            // Initialise, and the new action is appended after it.
            ActiveButtonUI.buttons[buttonIndex].onClick.RemoveListener(CleanUpPopup);
            ActiveButtonUI.buttons[buttonIndex].onClick.AddListener(CleanUpPopup);
            ActiveButtonUI.buttons[buttonIndex].onClick.AddListener(() => action()); 
        }
    }

    protected void AdjustHeight(int buttonCount)
    {
        // Forces a layout pass so the message text's height matches the text just set.
        Canvas.ForceUpdateCanvases();
        // One or two buttons give 170 plus the text height, and three give 285 plus it; for
        // example, 100-high text with three buttons gives 385. Any other count leaves the height
        // unchanged.
        if (buttonCount == 1 || buttonCount == 2)
        {
            rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, 170 + errorText.rectTransform.sizeDelta.y);
        }
        else if (buttonCount == 3)
        {
            rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, 285 + errorText.rectTransform.sizeDelta.y);
        }
    }

    void SendAnalytics(string buttonText)
    {
        // Records which button closed the popup, keyed by its title, then closes that overlay
        // screen in analytics.
        AnalyticsTrackerProxy.instance.RegisterScreenView("Error End: " + errorTitleText.text, errorText.text, buttonText);
        AnalyticsTrackerProxy.instance.CloseOverlayScreen("Error End: " + errorTitleText.text);
    }

    void CleanUpPopup()
    {
        ErrorPopupProxy.instance.RemoveCurrentPopup(viewController, viewError);
    }
}
