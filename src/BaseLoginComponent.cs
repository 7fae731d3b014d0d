/*
 * Base class for login-style screens. A subclass supplies MainContainer and may supply error text,
 * a size fitter and an error container. The base then handles the Android back key, Enter
 * submission, Tab focus cycling and inline errors. Update runs every frame: Enter calls
 * OnEnterPressed, and Tab or Shift+Tab moves focus through the Selectables and wraps at either
 * end. ShowError and HideError share the outlines list; HideError uses the colour stored in
 * OnShowStart.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TORLAVAN.Model.Services;
using TORLAVAN.Model;

public abstract class BaseLoginComponent : MonoBehaviour
{
    protected EventSystem system;
    /// <summary>
    /// Input fields that ShowError turns red and HideError hides; Tab also falls back to the first
    /// entry when nothing usable is focused.
    /// </summary>
    protected List<CustomInputFieldOutline> outlines = new List<CustomInputFieldOutline>();

    public abstract GameObject MainContainer { get; }

    public event Action OnBackPressed = () => { };

    #region Error Handling
    /// <summary>
    /// True only when a subclass has assigned all three error parts; otherwise ShowError logs a
    /// warning and returns, and HideError does nothing. ErrorButton is optional and not part of
    /// this check.
    /// </summary>
    protected bool ErrorHandlingEnabled { get { return ErrorText != null && ErrorContentSizeFitter != null && ErrorContainer != null; } }

    protected LocalisedText ErrorText { get; set; }
    protected ContentSizeFitter ErrorContentSizeFitter { get; set; }
    protected GameObject ErrorContainer { get; set; }

    protected Button ErrorButton { get; set; }

    /// <summary>
    /// Set by subclasses while a request is pending; while true, Enter no longer calls
    /// OnEnterPressed.
    /// </summary>
    protected bool locked;
    #endregion

    public virtual void Awake()
    {
        system = EventSystem.current;
    }

    public virtual void OnShowStart(object data)
    {
        transparent = new Color(0, 0, 0, 0);

        MusicProxy.instance.Stop(-1f);
    }

    public virtual void DestroyView()
    {

    }

    public virtual void Enable()
    {
        MainContainer.SetActive(true);
    }

    public virtual void Disable(bool clearAllInput)
    {
        MainContainer.SetActive(false);
        HideError();
    }

    public virtual void Update()
    {
        // On Android the hardware back button arrives as the Escape key code, so it raises
        // OnBackPressed.
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnBackPressed();
            }
        }

        this.CheckForTabInput();
    }

    public virtual void OnEnterPressed()
    {

    }

    public static void OpenCustomerSupport()
    {
        Application.OpenURL("http://help.publisher.example/");
    }

    public void CheckForTabInput()
    {
        // Enter, main or keypad, submits only when something has focus, nothing is locked and
        // MainContainer is active, so a hidden or busy screen ignores it.
        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            if (system.currentSelectedGameObject != null && !locked && (this.MainContainer.activeInHierarchy))
            {
                this.OnEnterPressed();
            }
        }
        else if (Input.GetKeyDown(KeyCode.Tab))
        {
            Selectable nextElement = null;

            Selectable currentSelectable = null;

            if (system.currentSelectedGameObject == null)
            {
                nextElement = outlines[0];
            }
            else
            {
                currentSelectable = system.currentSelectedGameObject.GetComponent<Selectable>();

                if (currentSelectable == null)
                {
                    currentSelectable = outlines[0];
                }

                bool isShift = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));

                // Shift+Tab moves to the Selectable above and plain Tab to the one below,
                // following each Selectable's navigation.
                if (isShift)
                {
                    nextElement = currentSelectable.FindSelectableOnUp();
                }
                else
                {
                    nextElement = currentSelectable.FindSelectableOnDown();
                }

                // No neighbour means the end of the chain, so focus wraps: Shift+Tab at the top
                // walks down to the last element, and Tab at the bottom walks up to the first. For
                // fields A, B, C stacked top to bottom, Tab on C finds nothing below, walks C to B
                // to A and selects A.
                if (nextElement == null)
                {
                    nextElement = currentSelectable;

                    if (isShift)
                    {
                        Selectable buf = nextElement.FindSelectableOnDown();

                        while (buf != null)
                        {
                            nextElement = buf;
                            buf = nextElement.FindSelectableOnDown();
                        }
                    }
                    else
                    {
                        Selectable buf = nextElement.FindSelectableOnUp();

                        while (buf != null)
                        {
                            nextElement = buf;
                            buf = nextElement.FindSelectableOnUp();
                        }
                    }
                }
            }

            var nextField = nextElement.GetComponent<InputField>();
            if (nextField != null)
                nextField.OnPointerClick(new PointerEventData(system));  //if it's an input field, also set the text caret

            system.SetSelectedGameObject(nextElement.gameObject);
        }
    }

    /// <summary>
    /// Display an error associated with the login process
    /// </summary>
    protected void ShowError(string key, bool alsoDoOutlines = true, Action<float> endOfFrameAction = null)
    {
        if (!ErrorHandlingEnabled)
        {
            Debug.LogWarning("Current screen: " + this.GetType() + " cant show inline errors.");
            return;
        }
        ErrorText.text = ""; //Set the error text to blank initially to prevent it reading out a incorrect string for a couple of frames while the localisation loads

        Debug.LogWarning(key);
        // Keys are looked up with the error prefix. If the localisation returns its default string
        // for that key, the fallback error key is shown instead.
        key = "[ERROR]" + key;

        if (LocalisationController.instance.GetString(key) == LocalisationController.kDefaultString)
        {
            key = "[ERROR]fallback_error";
        }

        ErrorContentSizeFitter.enabled = true;
        ErrorContainer.SetActive(true);

        ErrorText.SetKey(key);
        ErrorText.gameObject.SetActive(true);

        if (alsoDoOutlines)
        {
            for (var i = 0; i < outlines.Count; ++i)
            {
                outlines[i].Outline.color = Color.red;
                outlines[i].Outline.gameObject.SetActive(true);
            }
        }

        if (endOfFrameAction != null)
        {
            // The callback runs after this frame's layout and receives the error text's height, so
            // callers can place content around the resized message.
            StartCoroutine(ExecuteAtEndOfFrame(endOfFrameAction));
        }

        if (ErrorButton != null)
        {
            //Just in case, make sure we dont subscribe twice!
            ErrorButton.onClick.RemoveListener(OpenCustomerSupport);
            ErrorButton.onClick.AddListener(OpenCustomerSupport);
        }
    }

    System.Collections.IEnumerator ExecuteAtEndOfFrame(Action<float> action)
    {
        yield return new WaitForEndOfFrame();
        action(ErrorText.rectTransform.sizeDelta.y);
    }

    protected void HideError()
    {
        if (ErrorHandlingEnabled)
        {
            // Besides hiding the container, this makes every outline transparent and hidden,
            // undoing the red state from ShowError.
            ErrorContentSizeFitter.enabled = true;
            ErrorContainer.SetActive(false);

            for (var i = 0; i < outlines.Count; ++i)
            {
                outlines[i].Outline.color = transparent;
                outlines[i].Outline.gameObject.SetActive(false);
            }
        }
    }
    Color transparent;
}

public class CustomInputFieldOutline : InputField
{
    public Image Outline;
    private Color originalOutlineCol;
    private Color color;

    protected override void Awake()
    {
        base.Awake();

        this.originalOutlineCol = Outline.color;
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        Outline.gameObject.SetActive(true);

        // Keeps the current colour, such as ShowError's red, and shows the scene colour while the
        // field has focus.
        color = Outline.color;
        Outline.color = originalOutlineCol;
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);

        Outline.gameObject.SetActive(false);
        // Hides the outline but puts back the colour saved on select, so an error's red stays on
        // the hidden image.
        Outline.color = color;
    }

    public void ResetOutline()
    {
        // Clears both visibility and any error colour, returning to the colour captured at Awake.
        Outline.gameObject.SetActive(false);
        Outline.color = originalOutlineCol;
    }
}
