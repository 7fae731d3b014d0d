/*
 * Drives a countdown display. It owns a lazily created TimeTimer, advances it every frame, and
 * updates two digit displays, a progress bar, an animator and audio from the timer's set, tick and
 * expired events. Button and timer subscriptions are added in OnEnable and removed in OnDisable,
 * and the settings panel is handed the same timer instance. The timer is paused when the
 * application loses focus and resumed on regaining focus, but only if it was running at the time.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

using Time = UnityEngine.Time;

public class TimerTool : MonoBehaviour
{
    private TimeTimer timer;
    private TimeTimer Timer
    {
        get
        {
            // The timer is created on first access, so OnEnable and OnDestroy always get an
            // instance.
            if(timer == null)
            {
                timer = new TimeTimer();
            }
            return timer;
        }
    }

    [Header("ControlBar")]
    [SerializeField]
    private Button settingsButton = null;
    [SerializeField]
    private TimerDigits digitsMinimised = null;
    [SerializeField]
    private RectTransform remainingOverlay = null;
    [SerializeField]
    private Animator alarmAnimator = null;

    [Header("Settings")]
    [SerializeField]
    private TimerSettings settingsObject = null;
    [SerializeField]
    private Button settingsQuit = null;
    [SerializeField]
    TimerDigits digitsSettings = null;

    [Header("Audio")]
    [SerializeField]
    private AudioSource timerAudioSource = null;
    [SerializeField]
    private AudioClip countingLoopSound = null;
    [SerializeField]
    private AudioClip endSound = null;

    bool canResumeTimer = false;

    void Start()
    {
        settingsObject.Hide();
    }

    void OnDestroy()
    {
        Timer.Dispose();
    }

    private void OnEnable()
    {
        settingsButton.onClick.AddListener(HandleSettingsButtonClicked);
        settingsQuit.onClick.AddListener(HandleSettingsQuitClicked);

        Timer.timerTickEvent += HandleTimerTickEvent;
        Timer.timerSetEvent += HandleTimerSetEvent;
        Timer.timerExpiredEvent += HandleTimerExpiredEvent;
        settingsObject.SetTimer(Timer);

        settingsObject.Hide();
    }

    private void OnDisable()
    {
        settingsButton.onClick.RemoveListener(HandleSettingsButtonClicked);
        settingsQuit.onClick.RemoveListener(HandleSettingsQuitClicked);

        Timer.timerTickEvent -= HandleTimerTickEvent;
        Timer.timerSetEvent -= HandleTimerSetEvent;
        Timer.timerExpiredEvent -= HandleTimerExpiredEvent;

        settingsObject.Hide();
    }

    private void HandleSettingsButtonClicked()
    {
        settingsObject.Show();
    }

    private void HandleSettingsQuitClicked()
    {
        settingsObject.Hide();
    }

    private void HandleTimerTickEvent(TimeTimer.TimeDef timeDef)
    {
        UpdateText(timeDef);

        // Ticks showing 00:09 down to 00:01 each restart the counting sound from its start and
        // pulse the alarm; a count of zero raises the expired event, not a tick.
        if(timeDef.Minutes == 0 && timeDef.Seconds < 10)
        {
            timerAudioSource.Stop();
            timerAudioSource.clip = countingLoopSound;
            timerAudioSource.loop = false;
            timerAudioSource.time = 0;
            timerAudioSource.Play();

            alarmAnimator.SetTrigger("pulse");
        }
    }

    private void HandleTimerSetEvent(TimeTimer.TimeDef timeDef)
    {
        UpdateText(timeDef);

        // Every set, including the one run by Start and Reset, refreshes the digits and fires the
        // reset trigger.
        alarmAnimator.SetTrigger("reset");
    }

    private void HandleTimerExpiredEvent(TimeTimer.TimeDef timeDef)
    { 
        UpdateText(timeDef);
        // The bar is drawn here because Update stops redrawing it once the timer has expired; the
        // end sound replaces any counting sound still playing.
        UpdateProgressRect(timeDef);

        timerAudioSource.Stop();
        timerAudioSource.clip = endSound;
        timerAudioSource.loop = false;
        timerAudioSource.time = 0;
        timerAudioSource.Play();

        alarmAnimator.SetTrigger("expired");
    }

    private void UpdateText(TimeTimer.TimeDef timeDef)
    {
        digitsMinimised.UpdateText(timeDef);
        digitsSettings.UpdateText(timeDef);
    }

    void Update()
    {
        Timer.Update();

        //Only update if it is running and not expired (prevent overdraw)
        if(Timer.Running && !Timer.Expired)
        {
            UpdateProgressRect(Timer.DisplayTime);
        }
    }

    private void UpdateProgressRect(TimeTimer.TimeDef timeDef)
    {
        // The bar covers only the last 10 seconds: 10000 ms or more fills it, 4000 ms left gives a
        // scale of 0.4, and negative values after expiry clamp to 0.
        float normalization = timer.RemainingMilliseconds / (float) 10000;
        normalization = Mathf.Clamp(normalization, 0, 1);
        remainingOverlay.localScale = new Vector3(normalization, 1, 1);
    }

    void OnApplicationFocus(bool focus)
    {
        if(!focus)
        {
            // Only a timer that was running when focus was lost is resumed later, so a timer that
            // was already stopped stays stopped.
            if(timer.IsTimerRunning)
            {
                Timer.Pause();
                canResumeTimer = true; 
            }
        }
        else
        {
            if (canResumeTimer)
            {
                Timer.Resume();
                canResumeTimer = false;
            }
        }
    }
}
