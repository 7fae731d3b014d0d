/*
 * Shows an update or discontinuation notice whose title, text and buttons come from the show data.
 * It reports the screen to analytics under its description text and opens any link clicked in the
 * description. The Update button opens the apps page and quits; Later closes the overlay and sets
 * a static flag that the screen was dismissed.
 */
using TORLAVAN.View;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UpgradeScreen : AbstractTORLAVANView, IPointerClickHandler
{
    [SerializeField]
    private Button UpdateButton;
    [SerializeField]
    private Button LaterButton;
    [SerializeField]
    private Text TitleText;
    [SerializeField]
    private TMP_Text DescriptionText;
    [SerializeField]
    private Camera UiCamera;

    public static bool UpgradeScreenWasShown { get; private set; }

    private string currentScreenName;

    protected override void OnShowStart(object data)
    {
        base.OnShowStart(data);
        // The data must be an object array of at least four items: an int flag, a title, a
        // description and an action string passed on as the redirect URL.
        int flag = (int)((object[])data)[0];
        string title = ((object[])data)[1].ToString();
        string description = ((object[])data)[2].ToString();
        string action = ((object[])data)[3].ToString();
        this.AdjustView(flag, title, description, action);
        currentScreenName = description;
        Analytics.AnalyticsTrackerProxy.instance.RegisterScreenView(currentScreenName);
    }

    private void AdjustView(int flag, string titleText, string descriptionText, string urlToRedirect = "")
    {
        // An empty title or description keeps the existing text, unless the flag is 2, which
        // supplies discontinuation wording.
        if (!string.IsNullOrEmpty(titleText))
            this.TitleText.text = titleText;
        else if (flag == 2)
            this.TitleText.text = "Application Discontinued";

        if (!string.IsNullOrEmpty(descriptionText))
            this.DescriptionText.text = descriptionText;
        else if (flag == 2)
            this.DescriptionText.text = "Sorry, we regret to inform the discontinuation of this application. For more information, click below button";

        // A flag of 0 or below shows both buttons, 1 shows only Update, and 2 or more shows
        // neither.
        this.LaterButton.gameObject.SetActive(flag <= 0);
        if (this.LaterButton.gameObject.activeInHierarchy)
            this.LaterButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnLater));
        this.UpdateButton.gameObject.SetActive(flag <= 1);
        if (!this.UpdateButton.gameObject.activeInHierarchy)
            return;
        this.UpdateButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnUpdate));
    }

    protected override void OnHideStart()
    {
        base.OnHideStart();
        Analytics.AnalyticsTrackerProxy.instance.CloseOverlayScreen(currentScreenName);
    }

    private void OnUpdate()
    {
        Application.OpenURL("https://lms-api.example/TORLAVAN/apps");
        Application.Quit();
    }

    private void OnLater()
    {
        UpgradeScreenWasShown = true;
        CloseOverlay(this);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // FindIntersectingLink returns -1 when the mouse is over no link, so nothing opens;
        // otherwise the link's ID is opened as a URL.
        var linkIndex = TMP_TextUtilities.FindIntersectingLink(DescriptionText, Input.mousePosition, UiCamera);
        if (linkIndex >= 0)
        {
            Application.OpenURL(DescriptionText.textInfo.linkInfo[linkIndex].GetLinkID());
        }
    }
}
