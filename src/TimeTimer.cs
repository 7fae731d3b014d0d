/*
 * Counts down a minutes-and-seconds span against the wall clock. It stores a target time, and on
 * each Update while running, recomputes the remaining time as target minus now. A tick event fires
 * when the rounded-up whole-second count drops; the expired event fires when that count reaches
 * zero, and the timer then pauses. Start resets to the set span and resumes, and Resume moves the
 * target forward so paused time is not counted. The owner must call Update regularly for any
 * events to fire.
 */
using System;
using UnityEngine;

public class TimeTimer : IDisposable
{
    TimeSpan SetTimeSpan { get; set; }
    TimeSpan RemainingTimeSpan { get; set; } 

    DateTime TargetTime { get; set; }
    DateTime Now {
        get
        {
            return DateTime.Now;
        }
    }

    TimeDef previousTargetTimer;

    //State
    bool isRunning;

    //Check for events
    int previousTick;

    #region InputFields
    public TimeDef DisplayTime
    {
        get
        {
            int minutes = RemainingTimeSpan.Minutes;
            // Seconds are rounded up, so 4.2 s left shows 00:05, and 59.5 s left gives 60, which
            // rolls over to 01:00.
            int seconds = RemainingTimeSpan.Seconds + Mathf.CeilToInt(RemainingTimeSpan.Milliseconds / (1000.0f));
            if (seconds == 60)
            {
                minutes++;
                seconds = 0;
            }
            return new TimeDef(minutes, seconds);
        }
    }
    public int RemaningSeconds 
    {
        get
        {
            return (int) RemainingTimeSpan.TotalSeconds;
        }
    }
    public int RemainingMilliseconds
    {
        get
        {
            return (int) RemainingTimeSpan.TotalMilliseconds;
        }
    }
    public bool Running
    {
        get
        {
            return isRunning;
        }
    }
    public bool Expired
    {
        get
        {
            return RemainingTimeSpan.TotalMilliseconds <= 0; 
        }
    }

    public bool IsTimerRunning
    {
        get{
            return this.isRunning;
        }
    }
    #endregion
    #region Events
    public event Action<TimeDef> timerSetEvent = (e) => {};
    public event Action<TimeDef> timerStartEvent = (e) => {};
    public event Action<TimeDef> timerTickEvent = (e) => {};
    public event Action<TimeDef> timerExpiredEvent = (e) => {};
    #endregion

    public struct TimeDef
    {
        public TimeDef(int min, int sec)
        {
            this.Minutes = min;
            this.Seconds = sec;
        }

        public int Minutes;
        public int Seconds;

        public override string ToString()
        {
            return Minutes.ToString("00") + ":" + Seconds.ToString("00");
        }
    }

    #region PublicMethods
    public void Set(TimeSpan timeSpan) 
    {
        // Only the minutes and seconds components are kept, so the hours and days in the span are
        // dropped.
        Set(timeSpan.Minutes, timeSpan.Seconds);
    }
    public void Set(int minutes, int seconds) 
    {
        SetTimeSpan = new TimeSpan(0, 0, minutes, seconds);
        RemainingTimeSpan = new TimeSpan(0, 0, minutes, seconds);
        // previousTick starts at the full second count, so the first tick fires when the
        // rounded-up count first falls below it.
        previousTick = TotalSeconds(RemainingTimeSpan);
        TargetTime = Now + RemainingTimeSpan;

        timerSetEvent(DisplayTime);
    }
    public void Start()
    {
        Reset();
        Resume();
    }
    public void Reset()
    {
        // Stops the timer and restores the span from the last Set; Set also raises the set event
        // again.
        isRunning = false;
        Set(SetTimeSpan);
    }
    public void Resume()
    {
        // The target is recomputed from the remaining span, so time spent paused is not counted
        // down.
        TargetTime = Now + RemainingTimeSpan;
        timerStartEvent(DisplayTime);
        isRunning = true;
    }
    public void Pause()
    {
        isRunning = false;
    }
    #endregion
    #region PrivateMethods
    public void Update()
    {
        TimerTick();
    }
    private void TimerTick()
    {
        if (isRunning)
        {
            //Calculate time remaining
            RemainingTimeSpan = TargetTime - Now;

            // Rounding up means expiry happens only when no fraction of a second remains; 0.3 s
            // left still counts as 1.
            int totalSeconds = TotalSeconds(RemainingTimeSpan);
            if (totalSeconds <= 0)
            {
                timerExpiredEvent(DisplayTime);
                Pause();
                return;
            }

            //Check for second update
            if (totalSeconds < previousTick)
            {
                timerTickEvent(DisplayTime);
            }

            previousTick = totalSeconds;
        }
    }
    private int TotalSeconds(TimeSpan timeSpan)
    {
        return Mathf.CeilToInt((float)(timeSpan.TotalMilliseconds) / 1000);
    }
    public void Dispose()
    {
    }
    #endregion
}
