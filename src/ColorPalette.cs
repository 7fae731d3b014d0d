/*
 * Colour picker with six buttons. Each click logs an analytics event, raises OnSelectedColor with
 * the colour of the button's Image, moves the selection frame onto the button and sets the
 * matching brush cursor in the static CurrentDrawCursor. The first RepositionedEvent from the pen
 * menu picks red once, after a frame wait so the layout has settled. ForceColor moves only the
 * frame and cursor to the button whose colour matches exactly, without raising OnSelectedColor.
 */
using System.Collections;
using Analytics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ColorPalette : MonoBehaviour
{
    [SerializeField]
    private Button colorWhiteButton;
    [SerializeField]
    private Button colorYellowButton;
    [SerializeField]
    private Button colorRedButton;
    [SerializeField]
    private Button colorGreenButton;
    [SerializeField]
    private Button colorBlueButton;
    [SerializeField]
    private Button colorBlackButton;

    [SerializeField]
    private Texture2D cursorBrushDrawBlack;
    [SerializeField]
    private Texture2D cursorBrushDrawBlue;
    [SerializeField]
    private Texture2D cursorBrushDrawGreen;
    [SerializeField]
    private Texture2D cursorBrushDrawRed;
    [SerializeField]
    private Texture2D cursorBrushDrawWhite;
    [SerializeField]
    private Texture2D cursorBrushDrawYellow;

    /// <summary>
    /// Static, so CustomCursorIcons can read it without holding this component; it is cleared to
    /// null in OnDestroy.
    /// </summary>
    public static Texture2D CurrentDrawCursor { get; private set; }


    [SerializeField] private MenuHandler penMenuHandler;
    [SerializeField]
    private RectTransform selection;

    public SelectedColor OnSelectedColor = new SelectedColor();

    bool initialised;

    protected void Awake()
    {
        // Subscribed in Awake so a reposition occurring before Start is still handled; the
        // matching unsubscribe is in OnDestroy.
        penMenuHandler.RepositionedEvent += OnRepositioned;
    }

    protected void OnEnable()
    {
        // Each time the palette is enabled, the selection frame goes back to its anchored zero
        // until a colour is chosen.
        selection.anchoredPosition = Vector2.zero;
    }

    protected void Start()
    {
        colorWhiteButton.onClick.AddListener(() =>
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Draw Tool Color White", -1, null,false);

            // The colour sent to listeners is read from the button's Image, so changing a button's
            // tint in the scene changes the drawn colour.
            OnSelectedColor.Invoke(colorWhiteButton.GetComponent<Image>().color);
            SetSelected(colorWhiteButton, cursorBrushDrawWhite);
        });

        colorYellowButton.onClick.AddListener(() =>
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Draw Tool Color Yellow", -1, null, false);

            OnSelectedColor.Invoke(colorYellowButton.GetComponent<Image>().color);
            SetSelected(colorYellowButton, cursorBrushDrawYellow);
        });

        colorRedButton.onClick.AddListener(() =>
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Draw Tool Color Red", -1, null, false);

            OnSelectedColor.Invoke(colorRedButton.GetComponent<Image>().color);
            SetSelected(colorRedButton, cursorBrushDrawRed);
        });

        colorGreenButton.onClick.AddListener(() =>
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Draw Tool Color Green", -1, null, false);

            OnSelectedColor.Invoke(colorGreenButton.GetComponent<Image>().color);
            SetSelected(colorGreenButton, cursorBrushDrawGreen);
        });

        colorBlueButton.onClick.AddListener(() =>
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Draw Tool Color Blue", -1, null, false);

            OnSelectedColor.Invoke(colorBlueButton.GetComponent<Image>().color);
            SetSelected(colorBlueButton, cursorBrushDrawBlue);
        });

        colorBlackButton.onClick.AddListener(() =>
        {
            AnalyticsTrackerProxy.instance.RegisterButtonClick("Draw Tool Color Black", -1, null, false);

            OnSelectedColor.Invoke(colorBlackButton.GetComponent<Image>().color);
            SetSelected(colorBlackButton, cursorBrushDrawBlack);
        });
    }

    protected void OnDestroy()
    {
        penMenuHandler.RepositionedEvent -= OnRepositioned;

        OnSelectedColor.RemoveAllListeners();
        colorWhiteButton.onClick.RemoveAllListeners();
        colorYellowButton.onClick.RemoveAllListeners();
        colorRedButton.onClick.RemoveAllListeners();
        colorGreenButton.onClick.RemoveAllListeners();
        colorBlueButton.onClick.RemoveAllListeners();
        colorBlackButton.onClick.RemoveAllListeners();

        CurrentDrawCursor = null;
    }

    private void SetSelected(Button button, Texture2D cursor)
    {
        // Uses world position so the frame lands on the button whatever their parents are.
        selection.position = button.GetComponent<RectTransform>().position;
        CurrentDrawCursor = cursor;
    }

    public void OnRepositioned()
    {
        StartCoroutine(OnRepositionedCo());
    }

    /// <summary>
    /// Sets default drawing color (Red) at start of each new session
    /// </summary>
    public IEnumerator OnRepositionedCo()
    {
        // Guarded by initialised, so red is picked only on the first reposition and later
        // repositions keep the user's choice.
        if (!initialised)
        {
            Canvas.ForceUpdateCanvases();
            // Waits until the end of the frame so the buttons' positions are final before the
            // frame is moved onto one.
            yield return new WaitForEndOfFrame(); // Be sure canvas is fully done

            OnSelectedColor.Invoke(colorRedButton.GetComponent<Image>().color);
            SetSelected(colorRedButton, cursorBrushDrawRed);

            initialised = true;
        }
    }

    /// <summary>
    /// Sets ColorPalette choice to specified color, use this when anything else wants to force a colorpicker choice (Undo, Redo, Clear, Restore)
    /// </summary>
    /// <param name="col"></param>
    public void ForceColor(Color col)
    {
        StartCoroutine(ForceColorCo(col));
    }

    public IEnumerator ForceColorCo(Color col)
    {
        Canvas.ForceUpdateCanvases();
        yield return new WaitForEndOfFrame(); // Be sure canvas is fully done

        Color whiteColor = colorWhiteButton.GetComponent<Image>().color;
        Color yellowColor = colorYellowButton.GetComponent<Image>().color;
        Color redColor = colorRedButton.GetComponent<Image>().color;
        Color greenColor = colorGreenButton.GetComponent<Image>().color;
        Color blueColor = colorBlueButton.GetComponent<Image>().color;
        Color blackColor = colorBlackButton.GetComponent<Image>().color;

        // Colours are compared with Color equality against each button in turn; a colour matching
        // no button leaves the selection and cursor as they were.
        if (col == whiteColor)
        {
            SetSelected(colorWhiteButton, cursorBrushDrawWhite);
        }
        else if (col == yellowColor)
        {
            SetSelected(colorYellowButton, cursorBrushDrawYellow);
        }
        else if (col == redColor)
        {
            SetSelected(colorRedButton, cursorBrushDrawRed);
        }
        else if (col == greenColor)
        {
            SetSelected(colorGreenButton, cursorBrushDrawGreen);
        }
        else if (col == blueColor)
        {
            SetSelected(colorBlueButton, cursorBrushDrawBlue);
        }
        else if (col == blackColor)
        {
            SetSelected(colorBlackButton, cursorBrushDrawBlack);
        }
    }

    public class SelectedColor : UnityEvent<Color>
    {
    }
}
