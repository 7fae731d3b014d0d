/*
 * A download error panel: Setup picks the message and button layout for an error type, resizes the
 * scrollable container to fit the text and stores a retry callback. Any Try Again button runs that
 * callback and hides the panel, resetting the top padding that Setup raised. Listeners are added
 * in Start and removed in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DownloadManagerError : MonoBehaviour
{
  public enum DownloadErrorType
  {
    NoInternet = 0,
    NoServerConnection,
    DiskFullStart,
    DiskFullDuring,
    FileNotFound
  }

  [SerializeField]
  private LayoutGroup layoutGroup;
  [SerializeField]
  private RectTransform errorContainer;
  [SerializeField]
  private ContentSizeFitter errorContentSizeFitter;
  [SerializeField]
  private GameObject OneButtonSetup;
  [SerializeField]
  private GameObject TwoButtonSetup;
  [SerializeField]
  private LocalisedText ErrorTitle;
  [SerializeField]
  private LocalisedText ErrorMessage;
  [SerializeField]
  private Button[] TryAgain;
  [SerializeField]
  private Button OnlineSupport;
  [SerializeField]
  private ScrollRect scrollRect;

  private Action onTryAgain;
  private int size;

  /// <summary>
  /// Zero while the panel is inactive; otherwise the container height last set by Setup.
  /// </summary>
  public float Height
  {
    get
    {
      if (!gameObject.activeSelf)
      {
        return 0f;
      }
      return errorContainer.sizeDelta.y;
    }
  }

  public void Start()
  {
    foreach( var button in TryAgain)
    {
      button.onClick.AddListener(OnTryAgain);
    }

    OnlineSupport.onClick.AddListener(OnOnlineSupport);
  }

  public void OnDestroy()
  {
    foreach (var button in TryAgain)
    {
      button.onClick.RemoveAllListeners();
    }

    OnlineSupport.onClick.RemoveAllListeners();
  }

  public void Setup(DownloadErrorType errorType, Action onTryAgain)
  {
    this.onTryAgain = onTryAgain;
    gameObject.SetActive(true);
    // Pushes the layout content down 207 units while the error shows; OnCloseErrorMessage sets it
    // back to 0.
    layoutGroup.padding.top = 207;
    
    // Connection errors get the one-button layout and disk-full errors the two-button one;
    // FileNotFound matches no branch, so the texts and button layouts stay as they were.
    if (errorType == DownloadErrorType.NoInternet)
    {
      ErrorTitle.SetKey("[ERROR]failedStartDownload_Header");
      ErrorMessage.SetKey("[ERROR]failedStartDownload_Body");
      OneButtonSetup.SetActive(true);
      TwoButtonSetup.SetActive(false);
    }
    else if(errorType == DownloadErrorType.NoServerConnection)
    {
      ErrorTitle.SetKey("[ERROR]downloadIntterupted_Header");
      ErrorMessage.SetKey("[ERROR]downloadIntterupted_Body");
      OneButtonSetup.SetActive(true);
      TwoButtonSetup.SetActive(false);
    }
    else if (errorType == DownloadErrorType.DiskFullStart)
    {
      ErrorTitle.SetKey("[ERROR]selectDiskFull_Header");
      ErrorMessage.SetKey("[ERROR]selectDiskFull_Body");
      OneButtonSetup.SetActive(false);
      TwoButtonSetup.SetActive(true);
    }
    else if (errorType == DownloadErrorType.DiskFullDuring)
    {
      ErrorTitle.SetKey("[ERROR]downloadDiskFull_Header");
      ErrorMessage.SetKey("[ERROR]downloadDiskFull_Body");
      OneButtonSetup.SetActive(false);
      TwoButtonSetup.SetActive(true);
    }

    // The layout must be rebuilt first so the fitter's height reflects the new message; e.g. a
    // measured 300 gives a container height of 450.
    Canvas.ForceUpdateCanvases();
    size = (int) errorContentSizeFitter.GetComponent<RectTransform>().sizeDelta.y + 150;
    errorContainer.sizeDelta = new Vector2(errorContainer.sizeDelta.x, size);
    // Scrolls back to the top of the message.
    scrollRect.verticalNormalizedPosition = 1f;
  }

  private void OnTryAgain()
  {
    // Called without a null check, so Setup must have supplied a callback before any Try Again
    // click.
    onTryAgain();
    OnCloseErrorMessage();
  }

  private static void OnOnlineSupport()
  {
    // Static; opens the support page in the system browser.
    Application.OpenURL("http://support.example/");
  }

  private void OnCloseErrorMessage()
  {
    gameObject.SetActive(false);
    layoutGroup.padding.top = 0;
  }
}
