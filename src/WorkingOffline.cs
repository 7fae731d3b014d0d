/*
 * Shows a "data outdated" badge when the backend's last valid response is old, and fades its text
 * in on hover or tap. Start decides once whether to show: the object deactivates if the app is
 * online and the last valid callback is under 12 hours old, or offline and under 15 minutes old.
 * Otherwise the badge starts transparent, fills the localised message with the formatted time, and
 * resizes itself to fit. Update runs a small state machine from FadingIn to Visible to FadingOut
 * and back to Hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TORLAVAN.Model.Services;
using Api.Web;

public class WorkingOffline : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
{

    [SerializeField]
    private Text workingOfflineText;

    [SerializeField]
    private CanvasGroup canvasGroup;

    /// <summary>
    /// Starts Hidden, so the text stays invisible until the pointer enters or clicks.
    /// </summary>
    private VisibleState visibleState = VisibleState.Hidden;

    private float timeLeft = -1;

    public void Start()
    {
        double hoursPassed = (ServerTime.Time - TORLAVAN.Model.BackendProxy.instance.LastValidCallbackInServerTime).TotalHours;
        bool isOnline = TORLAVAN.Model.BackendProxy.instance.IsOnline;
        // && binds tighter than ||. Offline for 10 minutes (0.17 h) hides the badge, while online
        // with a 20-hour gap shows it. A negative gap also hides it.
        bool hideImmediately = isOnline == true && hoursPassed < 12 || isOnline == false && hoursPassed < 0.25f;
        if (hideImmediately == true)
        {
            this.gameObject.SetActive(false);
            return;
        }
        
        Debug.Log("showing offline UI");

        this.canvasGroup.alpha = 0;

        string finalString = LocalisationController.instance.GetString("[ERROR]dataOutdatedShort");
        finalString = finalString.Replace("[DATE]", this.ConvertTime(TORLAVAN.Model.BackendProxy.instance.LastValidCallbackInServerTime));
        this.workingOfflineText.text = finalString;

        ContentSizeFitter fitter = this.workingOfflineText.GetComponent<ContentSizeFitter>();
        // Toggling the fitter and forcing a canvas update makes the text rect width current before
        // it is read. The extra 20 widens the panel beyond the text.
        fitter.enabled = false;
        fitter.enabled = true;
        Canvas.ForceUpdateCanvases();
        RectTransform rt = base.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(this.workingOfflineText.rectTransform.rect.width + 20, rt.sizeDelta.y);
    }

    public void Update()
    {
        if (this.timeLeft > 0)
        {
            this.timeLeft -= Time.deltaTime;
        }

        float alpha = 0;
        switch (this.visibleState)
        {
            case VisibleState.FadingOut:
                // At 3 alpha per second, a full fade takes about a third of a second.
                alpha = this.canvasGroup.alpha - Time.deltaTime * 3;
                if (alpha < 0)
                {
                    alpha = 0;
                    this.visibleState = VisibleState.Hidden;
                }
                this.canvasGroup.alpha = alpha;
                break;

            case VisibleState.FadingIn:
                alpha = this.canvasGroup.alpha + Time.deltaTime * 3;
                if (alpha > 1)
                {
                    alpha = 1;
                    this.visibleState = VisibleState.Visible;
                    // The countdown restarts each time full alpha is reached.
                    this.timeLeft = 6;
                }
                this.canvasGroup.alpha = alpha;
                break;
            case VisibleState.Visible:
                // The visible countdown only runs while alpha is above 0.9.
                if (this.canvasGroup.alpha > 0.9f)
                {
                    this.timeLeft -= Time.deltaTime;
                    if (this.timeLeft < 0)
                    {
                        this.visibleState = VisibleState.FadingOut;
                    }
                }
                break;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Entering while Visible also restarts the countdown: the next FadingIn frame clamps at 1
        // and sets timeLeft back to 6.
        this.visibleState = VisibleState.FadingIn;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        this.visibleState = VisibleState.FadingIn;
    }

    private string ConvertTime(System.DateTime date)
    {
        // Day 1 gives "1st"; every other day takes "th". The month name uses the current culture's
        // abbreviation.
        return date.Day.ToString() + (date.Day == 1 ? "st " : "th ") + date.ToString("MMM") + " " + date.Hour.ToString() + ":" + date.Minute.ToString();
    }

    private enum VisibleState
    {
        FadingOut,
        FadingIn,
        Visible,
        Hidden
    }
}
