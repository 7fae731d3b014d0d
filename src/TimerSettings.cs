/*
 * Panel for editing and starting a TimeTimer, which SetTimer must supply before Show or any button
 * is used. The plus and minus buttons change the displayed time, then reset the timer and raise
 * timerAdjustEvent. Showing pauses the timer and blocks RCF input; hiding unblocks it.
 * timerWasReset decides whether the start button starts the timer fresh or resumes it.
 */
using System;
using Analytics;
using TORLAVAN.Model.Services;
using TORLAVAN.RCF;
using UnityEngine;
using UnityEngine.UI;

public class TimerSettings : MonoBehaviour
{
  [SerializeField] private GameObject rootGameObject;
  [SerializeField] private Button minutesPlus10;
  [SerializeField] private Button minutesPlus;
  [SerializeField] private Button minutesMin;
  [SerializeField] private Button minutesMin10;
  [SerializeField] private Button secondsPlus10;
  [SerializeField] private Button secondsPlus;
  [SerializeField] private Button secondsMin;
  [SerializeField] private Button secondsMin10;
  [SerializeField] private Button closeButton;
  [SerializeField] private Button resetButton;
  [SerializeField] private Button startButton;
  [SerializeField] private Text startButtonText;

  public event Action timerAdjustEvent = () => { };

  private TimeTimer timer;
  /// <summary>
  /// True after any reset or adjustment and false once the timer has been started, which decides
  /// between start and resume.
  /// </summary>
  bool timerWasReset = true;

  private RCFInputBlocker inputBlocker;

  /// <summary>
  /// Created lazily on first use; if the scene has no RCFLoader it stays null, the lookup repeats
  /// on every access, and callers must check for null.
  /// </summary>
  private RCFInputBlocker InputBlocker
  {
    get
    {
      if ( inputBlocker == null )
      {
        RCFLoader loader = FindFirstObjectByType<RCFLoader>();
        if ( loader != null )
        {
          inputBlocker = new RCFInputBlocker( loader, this );
        }
      }
      return inputBlocker;
    }
  }

  public void Start()
  {
    minutesPlus10.onClick.AddListener( () => AdjustTimer( 10, 0 ) );
    minutesPlus.onClick.AddListener( () => AdjustTimer( 1, 0 ) );
    minutesMin.onClick.AddListener( () => AdjustTimer( -1, 0 ) );
    minutesMin10.onClick.AddListener( () => AdjustTimer( -10, 0 ) );

    secondsPlus10.onClick.AddListener( () => AdjustTimer( 0, 10 ) );
    secondsPlus.onClick.AddListener( () => AdjustTimer( 0, 1 ) );
    secondsMin.onClick.AddListener( () => AdjustTimer( 0, -1 ) );
    secondsMin10.onClick.AddListener( () => AdjustTimer( 0, -10 ) );

    closeButton.onClick.AddListener( Hide );
    resetButton.onClick.AddListener( ResetTimer );
    startButton.onClick.AddListener( OnStartButtonClicked );
  }

  public void OnDestroy()
  {
    minutesPlus10.onClick.RemoveAllListeners();
    minutesPlus.onClick.RemoveAllListeners();
    minutesMin.onClick.RemoveAllListeners();
    minutesMin10.onClick.RemoveAllListeners();

    secondsPlus10.onClick.RemoveAllListeners();
    secondsPlus.onClick.RemoveAllListeners();
    secondsMin.onClick.RemoveAllListeners();
    secondsMin10.onClick.RemoveAllListeners();

    closeButton.onClick.RemoveListener( Hide );
    resetButton.onClick.RemoveListener( ResetTimer );
    startButton.onClick.RemoveListener( OnStartButtonClicked );
  }

  public void SetTimer( TimeTimer timer )
  {
    this.timer = timer;
  }

  public void Show()
  {
    // The reset, pause and start-button refresh run only when the panel goes from hidden to shown;
    // input blocking runs on every call.
    if ( rootGameObject.activeSelf == false )
    {
      rootGameObject.SetActive( true );

      if ( timer.Expired )
      {
        ResetTimer();
      }

      timer.Pause();
      ManageStartButton();
    }
    if ( InputBlocker != null )
    {
      InputBlocker.BlockInput();
    }
  }

  public void Hide()
  {
    if ( rootGameObject.activeSelf == true )
    {
      rootGameObject.SetActive( false );
    }
    if ( InputBlocker != null )
    {
      InputBlocker.UnblockInput();
    }
  }

  /// <summary>
  /// Minutes are clamped at 0; seconds are zeroed only when the total is not positive, so 0:05
  /// minus 10 gives 0:00, while 2:05 minus 10 passes (2, -5) to Set unchanged.
  /// </summary>
  private void AdjustTimer( int minutesDelta, int secondsDelta )
  {
    int minutes = timer.DisplayTime.Minutes;
    int seconds = timer.DisplayTime.Seconds;

    minutes += minutesDelta;
    seconds += secondsDelta;

    if ( minutes < 0 )
    {
      minutes = 0;
    }

    if ( CalculateTotalSeconds( minutes, seconds ) <= 0 )
    {
      seconds = 0;
    }

    timer.Set( minutes, seconds );
    // Resetting after Set makes the next start count from the adjusted value and refreshes the
    // start button label and state.
    ResetTimer();
    timerAdjustEvent();
  }

  private void OnStartButtonClicked()
  {
    if ( timerWasReset )
    {
      StartTimer();
    }
    else
    {
      ResumeTimer();
    }
    Hide();
  }

  private void StartTimer()
  {
    // The remaining seconds are logged before the timer starts, and the button label then switches
    // to the resume text.
    AnalyticsTrackerProxy.instance.SendTapAndTeachTimer( timer.RemaningSeconds );
    timer.Start();
    string localisedText = LocalisationController.instance.GetString( "teacherTimerResume" );
    startButtonText.text = localisedText;
    timerWasReset = false;
  }

  private void ResumeTimer()
  {
    timer.Resume();
  }

  private void ResetTimer()
  {
    timer.Reset();
    string localisedText = LocalisationController.instance.GetString( "teacherTimerStart" );
    startButtonText.text = localisedText;
    ManageStartButton();
    timerWasReset = true;
  }

  private int CalculateTotalSeconds( int minutes, int seconds )
  {
    return minutes * 60 + seconds;
  }

  private void ManageStartButton()
  {
    TimeTimer.TimeDef displayTime = timer.DisplayTime;
    // Start is enabled only while the displayed time is above zero, e.g. disabled at 0:00.
    startButton.interactable = ( CalculateTotalSeconds( displayTime.Minutes, displayTime.Seconds ) > 0 );
  }
}
