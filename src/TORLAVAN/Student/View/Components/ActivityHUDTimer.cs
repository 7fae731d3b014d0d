/*
 * Renders a countdown as an image fill and mm:ss text, recolors it as time runs down, and loops a
 * tick sound from the shared audio pool while time is critical. The caller feeds remaining and
 * total time through ShowTime and pause changes through TogglePaused; Stop freezes the display
 * until Clear or Restart lifts the stopped flag. At most one pooled AudioSource is held at a time,
 * and StopTick hands it back through AudioProxy when that instance still exists.
 */
using TORLAVAN.Model;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Student.View.Components
{
    public class ActivityHUDTimer : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private Image filler;
        [SerializeField] private Text textTime;
        [SerializeField] private Color colorGood;
        [SerializeField] private Color colorLow;
        [SerializeField] private Color colorCritical;
        [SerializeField] private AudioClip timerTickClip;

        private AudioSource tickSource;
        /// <summary>
        /// Set by Stop; while true, ShowTime does nothing and unpausing does not restart the tick.
        /// </summary>
        private bool stopped;

        protected void Awake()
        {
            filler.color = colorGood;
            Clear();
        }

        protected void OnDestroy()
        {
            StopTick();
        }

        public void Clear()
        {
            stopped = false;
            filler.color = colorGood;
            filler.fillAmount = 0;
        }

        public void Restart()
        {
            Clear();
        }

        public void Hide(float time)
        {
            // Stop ticking.
            StopTick();
        }

        public void Stop()
        {
            StopTick();
            stopped = true;
        }

        public void ShowTime(float timeRemaining, float timeLimit)
        {
            if (stopped) return;

            // Timer
            if (timeRemaining <= 0)
            {
                StopTick();
            }
            else if (IsTimeCritical(timeRemaining, timeLimit))
            {
                // force skips the critical re-check inside PlayTick, since that condition was just
                // confirmed here.
                PlayTick(timeRemaining, timeLimit, true);
                filler.color = colorCritical;
            }
            else if (IsTimeLow(timeRemaining, timeLimit))
            {
                filler.color = colorLow;
                StopTick();
            }
            else
            {
                StopTick();
            }

            // Fill bar graphic
            float normal = timeRemaining / timeLimit;
            filler.fillAmount = normal;

            // Display text
            System.TimeSpan time = System.TimeSpan.FromSeconds(timeRemaining);
            // Only the minutes and seconds parts are shown, so 3725 s reads as 02:05 and 9.7 s
            // reads as 00:09, since TimeSpan.Seconds is a whole number.
            string timeText = time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");

            textTime.text = timeText;
        }

        public void TogglePaused(bool paused, float timeRemaining, float timeLimit, bool hasTimerStarted)
        {
            if (paused)
            {
                AudioProxy.instance.Play("ClockFreeze", "Activities");
                StopTick();
            }
            else
            {
                AudioProxy.instance.Play("ClockFreeze", "Activities");

                // The tick resumes only if the timer had started and was not stopped, and PlayTick
                // still requires the remaining time to be critical.
                if (hasTimerStarted && !stopped)
                {
                    PlayTick(timeRemaining, timeLimit);
                }
            }
        }

        private void PlayTick(float timeLeft, float timeTotal, bool force = false)
        {
            // The null check stops a second pooled source from being taken while one is already
            // looping.
            if (tickSource == null && timeLeft > 0 && (force || IsTimeCritical(timeLeft, timeTotal)))
            {
                tickSource = AudioProxy.instance.GetAudioSource(AudioProxy.instance.sfxGroup);
                tickSource.clip = timerTickClip;
                tickSource.loop = true;
                tickSource.Play();
            }
        }

        private void StopTick()
        {
            if (tickSource != null)
            {
                tickSource.Stop();

                // StopTick also runs from OnDestroy, so the pool may be gone; in that case the
                // source is stopped and dropped without being released.
                if (AudioProxy.instance != null)
                {
                    AudioProxy.instance.ReleaseAudioSource(tickSource);
                }

                tickSource = null;
            }
        }

        private static bool IsTimeLow(float time, float timeTotal)
        {
            return ((time / timeTotal) < 0.5f);
        }

        private static bool IsTimeCritical(float time, float timeTotal)
        {
            return ((time / timeTotal) < 0.25f);
        }
    }
}
