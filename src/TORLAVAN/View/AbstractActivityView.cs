/*
 * Base for activity views. When shown, it reads an ActivitySetVO from the show data, looks up the
 * scene's RCFActivitySetController and finishes showing at once. Hiding clears both. Restart,
 * Unpause and StopTime all forward to that controller, so they only work between show and hide.
 * StopTime also freezes Unity's time scale and, when asked, mutes and pauses the controller's
 * AudioSource, saving its volume and play state so they can be restored on resume.
 */
using TORLAVAN.Content;
using TORLAVAN.RCF;
using TORLAVAN.View;
using UnityEngine;
using UView;

namespace TORLAVAN.View
{
    public abstract class AbstractActivityView : AbstractTORLAVANView
    {
        /// <summary>
        /// Both flags start true in the constructor and are exposed read-only through CanAdvance
        /// and HasRewards, so only subclasses can clear them.
        /// </summary>
        protected bool _canAdvance;
        protected bool _hasRewards;

        /// <summary>
        /// StopTime(true) saves the volume and the was-playing flag, and StopTime(false) reads them
        /// back to restore the audio.
        /// </summary>
        protected float _activityPauseVol;
        protected bool _resumeActivityAudio;

        /// <summary>
        /// Returns the same controller typed as AbstractActivity, so it is null before the first
        /// show and after hide.
        /// </summary>
        public AbstractActivity activity
        {
            get { return activityController; }
        }
        protected TORLAVAN.Model.Data.Content.ActivitySetVO activitySetVO { get; set; }
        protected RCFActivitySetController activityController { get; set; }

        /// <summary>
        /// Only OnControlBarToggle sets this, so an override that skips base leaves it stale.
        /// </summary>
        protected bool _controlBarVisible { get; private set; }

        protected AbstractActivityView() : base()
        {
            _hasRewards = true;
            _canAdvance = true;
        }

        public bool HasRewards
        {
            get { return _hasRewards; }
        }
        public bool CanAdvance
        {
            get { return _canAdvance; }
        }

        protected override void OnShowStart(object data)
        {
            // The `as` cast yields null when the data is of another type, and the lookup yields
            // null when no controller is in the scene.
            this.activitySetVO = data as TORLAVAN.Model.Data.Content.ActivitySetVO;
            this.activityController = GameObject.FindFirstObjectByType<RCFActivitySetController>();
            // Showing completes immediately, with no transition step in between.
            OnShowComplete();
        }
        public void Restart()
        {
            activityController.Restart();
        }
        public void Unpause()
        {
            activityController.Unpause();

        }

        protected override void OnHideComplete()
        {
            activityController = null;
            activitySetVO = null;

            base.OnHideComplete();
        }

        public virtual void OnControlBarToggle(bool visible)
        {
            _controlBarVisible = visible;
        }

        public void StopTime(bool shouldStop, bool affectActivity = true)
        {
            if (shouldStop)
            {
                Time.timeScale = 0;
            }
            else
            {
                Time.timeScale = 1f;
            }
            // Time scale always changes, but the audio is touched only when affectActivity is true
            // and the controller carries an AudioSource.
            if (affectActivity && activityController.GetComponent<AudioSource>())
            {
                if (shouldStop)
                {
                    _activityPauseVol = activityController.GetComponent<AudioSource>().volume;
                    activityController.GetComponent<AudioSource>().volume = 0;
                    if (activityController.GetComponent<AudioSource>().isPlaying)
                    {
                        _resumeActivityAudio = true;
                        activityController.GetComponent<AudioSource>().Pause();
                    }
                    else
                    {
                        _resumeActivityAudio = false;
                    }

                }
                else
                {
                    activityController.GetComponent<AudioSource>().volume = _activityPauseVol;
                    if (_resumeActivityAudio)
                    {
                        activityController.GetComponent<AudioSource>().Play();
                    }
                }
            }
        }

        public virtual void OnActivityChange()
        {
        }
    }
}
