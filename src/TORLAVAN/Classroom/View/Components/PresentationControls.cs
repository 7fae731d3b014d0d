/*
 * Drives the play, pause, sound, text and rewind controls laid over a presentation activity,
 * keeping its own flags and raising events for whoever listens. A Setup overload must run first:
 * it wires the button listeners, resets the flags to paused with sound and text on, hides the
 * optional buttons and raises EventStart. TogglePause is where the pause icon is swapped and where
 * the panel shown while paused is chosen, based on rewind mode. When the activity reports
 * completion, the controls pause and the play and start paths switch to replaying the activity
 * through ClassLessonProxy; rewinding clears that state.
 */
using TORLAVAN.Classroom.Model;
using TORLAVAN.Content;
using TORLAVAN.Model.Data;
using TORLAVAN.RCF;
using UnityEngine;
using UnityEngine.UI;

namespace TORLAVAN.Classroom.View.Components
{
    public class PresentationControls : MonoBehaviour
    {
        #region Interface

        public delegate void PresentationControlsEvent(PresentationControls sender);

        /// <summary>
        /// Raised from _Setup and again from HandleStartPressed the first time the controls start,
        /// so a Setup call with started true raises it twice.
        /// </summary>
        public event PresentationControlsEvent EventStart;
        /// <summary>
        /// EventPause and EventUnpause are raised only from the play button, after TogglePause has
        /// set the new state; rewinding and completion change the pause state without raising
        /// either one.
        /// </summary>
        public event PresentationControlsEvent EventPause;
        public event PresentationControlsEvent EventUnpause;
        public event PresentationControlsEvent EventRewind;

        #endregion

        #region Cached Refs

        [Header("Components")]
        [SerializeField] private Image _imageOverlay;
        [SerializeField] private Image _imageBg;
        [SerializeField] private Image _imageBgExpanded;
        [SerializeField] private Image _imageBgExpanded2;

        [SerializeField] private Transform _containerTopControls;
        [SerializeField] private Button _buttonStart;
        [SerializeField] private Button _buttonPlay;
        [SerializeField] private Button _buttonSound;
        [SerializeField] private Button _buttonText;
        [SerializeField] private Button _buttonRewind;
        [SerializeField] private Image _imageIconPause;
        [SerializeField] private Image _imageIconSound;
        [SerializeField] private Image _imageIconText;

        [Header("Sprites")]
        [SerializeField] private Sprite _spriteIconPause;
        [SerializeField] private Sprite _spriteIconPlay;
        [SerializeField] private Sprite _spriteIconSoundOn;
        [SerializeField] private Sprite _spriteIconSoundOff;
        [SerializeField] private Sprite _spriteIconTextOn;
        [SerializeField] private Sprite _spriteIconTextOff;

        #region Vars

        private bool _started;
        private bool _paused;
        private bool _sound;
        private bool _text;
        /// <summary>
        /// Set on activity completion or by ShowComplete, and cleared only by rewinding; while it
        /// is true, play and start replay the activity instead of toggling pause or starting.
        /// </summary>
        private bool _complete;
        /// <summary>
        /// Stays null after the parameterless Setup; the sound and text handlers check for null
        /// before forwarding settings to it.
        /// </summary>
        private RCFActivitySetController _activity;
        /// <summary>
        /// When true, pausing reveals only the second expanded background and the rewind button;
        /// otherwise it reveals the first expanded background with the sound, text and rewind
        /// buttons.
        /// </summary>
        private bool _rewindMode;

        #endregion

        #endregion

        #region Event Handling

        /// <summary>
        /// Leaves the controls flagged as paused, so a first TogglePause(true) changes nothing and
        /// the first play press goes through TogglePause(false).
        /// </summary>
        private void _Setup()
        {
            _buttonPlay.onClick.AddListener(HandlePlayPressed);
            _buttonSound.onClick.AddListener(HandleSoundPressed);
            _buttonText.onClick.AddListener(HandleTextPressed);
            _buttonRewind.onClick.AddListener(HandleRewindPressed);

            _containerTopControls.gameObject.SetActive(false);

            _started = false;
            _paused = true;
            _sound = true;
            _text = true;

            _imageBgExpanded.gameObject.SetActive(false);
			_imageBgExpanded2.gameObject.SetActive(false);
			_buttonRewind.gameObject.SetActive(false);
            _buttonSound.gameObject.SetActive(false);
            _buttonText.gameObject.SetActive(false);

            // EventStart fires here even though _started is still false at this point.
            if (EventStart != null) {
                EventStart(this);
            }
        }

        public void Setup(AbstractActivity activity, bool started, bool rewind = false)
        {
            // Rewind mode is stored before any TogglePause can run, because it decides which panel
            // the paused state reveals.
            _rewindMode = rewind;
            _activity = activity as RCFActivitySetController;
            // Completion of the activity pauses the controls and turns play and start into replay;
            // see HandleEventComplete.
            _activity.EventComplete += HandleEventComplete;
            
            _Setup();
            
            // With started true, the start step runs right after setup: the start button and
            // overlay hide, the top controls appear and EventStart is raised a second time.
            if (started) {
                HandleStartPressed();
            }
        }
        
        public void Setup()
        {
            // No activity is attached by this overload, so sound and text changes are not
            // forwarded and completion has to be signalled through ShowComplete.
            _rewindMode = true;
            _Setup();
        }

        public void TogglePause(bool paused)
        {
            // Returns early when the state is unchanged, which also leaves the icon untouched; for
            // example, completing while already paused keeps the play sprite.
            if (_paused == paused) return;
            _paused = paused;

            // Paused and complete gives the pause sprite, paused alone gives the play sprite, and
            // playing gives the pause sprite, so the play sprite appears only while paused and not
            // complete.
            _imageIconPause.sprite = _paused && _complete ? _spriteIconPause :_paused ? _spriteIconPlay : _spriteIconPause;
            _imageIconPause.SetNativeSize();

            // The plain background shows while playing; pausing swaps it for one of the expanded
            // panels.
            _imageBg.gameObject.SetActive(!_paused);
            if (_rewindMode)
            {
                _imageBgExpanded2.gameObject.SetActive(_paused);
                _buttonRewind.gameObject.SetActive(_paused);
            }
            else
            {
                _imageBgExpanded.gameObject.SetActive(_paused);
                _buttonSound.gameObject.SetActive(_paused);
                _buttonText.gameObject.SetActive(_paused);
                _buttonRewind.gameObject.SetActive(_paused);
            }
        }

        private void HandleSoundPressed()
        {
            // The text and sound flags are sent together on every change, so the activity receives
            // both current values each time.
            _sound = !_sound;
            _imageIconSound.sprite = _sound ? _spriteIconSoundOn : _spriteIconSoundOff;
            _imageIconSound.SetNativeSize();

            if (_activity != null) {
                _activity.OnPresentationSettingsChanged(_text, _sound);
            }
        }

        private void HandleTextPressed()
        {
            _text = !_text;
            _imageIconText.sprite = _text ? _spriteIconTextOn : _spriteIconTextOff;
            _imageIconText.SetNativeSize();

            if (_activity != null) {
                _activity.OnPresentationSettingsChanged(_text, _sound);
            }
        }

        private void HandlePlayPressed()
        {
            // After completion, the play button replays the activity through the ClassLessonProxy
            // singleton and leaves the pause state as it is.
            if (_complete)
            {
                ClassLessonProxy.instance.ReplayActivity();
            }
            else
            {
                TogglePause(!_paused);

                if (_paused && EventPause != null) {
                    EventPause(this);
                }
                else if (!_paused && EventUnpause != null) {
                    EventUnpause(this);
                }
            }
        }

        private void HandleStartPressed()
        {
            if (_complete)
            {
                ClassLessonProxy.instance.ReplayActivity();
            }
            else
            {
                // The _started flag makes this reveal run once; later calls do nothing until
                // completion turns this path into replay.
                if (!_started)
                {
                    _buttonStart.gameObject.SetActive(false);
                    _imageOverlay.gameObject.SetActive(false);
                    _containerTopControls.gameObject.SetActive(true);

                    _started = true;

                    if (EventStart != null) {
                        EventStart(this);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike ShowComplete, this also brings back the start button and the overlay over the
        /// content before pausing.
        /// </summary>
        private void HandleEventComplete(AbstractActivity sender, ActivityResultVO result)
        {
            _complete = true;

            _buttonStart.gameObject.SetActive(true);
            _imageOverlay.gameObject.SetActive(true);
            TogglePause(true);
        }

        private void HandleRewindPressed()
        {
            // Completion is cleared first so that later play presses toggle pause again; unpausing
            // here raises EventRewind but not EventUnpause.
            _complete = false;
            TogglePause(false);

            if (EventRewind != null) {
                EventRewind(this);
            }
        }

        /// <summary>
        /// Marks the activity complete and pauses without showing the start button or the overlay.
        /// </summary>
        public void ShowComplete()
        {
            _complete = true;
            TogglePause(true);
        }

        #endregion
    }
}
