/*
 * Runs a countdown panel. The +/- buttons edit a minutes:seconds value that is drawn as four digit
 * texts. Starting turns that value into a wall-clock target, and each Update recomputes the
 * remaining time from DateTime.Now to refresh the digits, both TimerVisual components and the
 * audio. A looping clip plays under ten seconds and a one-shot clip plays at zero. The panel can
 * be minimised, maximised and dragged, and its position is clamped to the parent rect and kept in
 * a static field so a new instance reopens where the last one was. Static instance and camera
 * fields back IsMouseOverTimer, which caches its answer once per frame.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TeacherTimer : MonoBehaviour, IDragHandler
{
	[SerializeField]
	private GameObject maximisedContainer;

	[SerializeField]
	private GameObject minimisedContainer;

	/// <summary>
	/// Each array gets one character of the four-character MMSS string built in ManualSetTime, and
	/// every Text in it is set to that character; this one gets the tens of minutes.
	/// </summary>
	[SerializeField]
	private Text[] timerTextMin10;

	[SerializeField]
	private Text[] timerTextMin;

	[SerializeField]
	private Text[] timerTextSec10;

	[SerializeField]
	private Text[] timerTextSec;

	[SerializeField]
	private Button addSecondButton;

	[SerializeField]
	private Button addMinuteButton;

	[SerializeField]
	private Button removeSecondButton;

	[SerializeField]
	private Button removeMinuteButton;

	[SerializeField]
	private GameObject buttonContainer;

	[SerializeField]
	private Button startStopButton;

	[SerializeField]
	private Text startText;

	[SerializeField]
	private Text stopText;

	[SerializeField]
	private Button resetButton;

	[SerializeField]
	private Button quitButton;

	/// <summary>
	/// TogglePlay recolours these black while running and white while stopped.
	/// </summary>
	[SerializeField]
	private Text[] timerText;

	[SerializeField]
	private Button minimisedStartStopButton;

	[SerializeField]
	private Text minimisedStartText;

	[SerializeField]
	private Text minimisedStopText;

	[SerializeField]
	private Button minimisingButton;

	[SerializeField]
	private Button maximisingButton;

	[SerializeField]
	private RectTransform interactionHitbox;

	[Header("TimerVisuals")]
	[SerializeField]
	private TimerVisual maximisedVisual;

	[SerializeField]
	private TimerVisual minimisedVisual;

	[Header("Audio")]
	[SerializeField]
	private AudioSource timerAudioSource;

	[SerializeField]
	private AudioClip countingLoopSound;

	[SerializeField]
	private AudioClip endSound;

	/// <summary>
	/// Awake sets it and OnDestroy clears it; the static IsMouseOverTimer reads it, so only the
	/// most recently awoken timer is tested.
	/// </summary>
	private static TeacherTimer instance;

	private static Camera cam;

	/// <summary>
	/// Per-frame cache so that repeated IsMouseOverTimer calls within one frame run the hit test
	/// once.
	/// </summary>
	private static bool lastCheckedValue;

	private static int lastCheckedFrame;

	/// <summary>
	/// Moment the countdown reaches zero, set when play starts; remaining time is always targetTime
	/// minus DateTime.Now, never accumulated from frame deltas.
	/// </summary>
	private DateTime targetTime;

	private TimeDef displayTime;

	/// <summary>
	/// Last value set with the +/- buttons; previousTime holds the same value in total seconds and
	/// is handed to both TimerVisuals with every remaining-time update.
	/// </summary>
	private TimeDef previousTargetTimer;

	private float resetTime;

	private float previousTime;

	private CanvasScaler canvasScaler;

	/// <summary>
	/// Static so the dragged position outlives destroying and recreating the timer; Awake seeds it
	/// only when no earlier position exists.
	/// </summary>
	private static Vector2? staticPosition;

	/// <summary>
	/// Allowed range for anchoredPosition, rebuilt by RefreshMovementRect after every resize.
	/// </summary>
	private Rect movementRect;

	private RectTransform rectTrans;

	private Action onClose;

	private Color green;

	public bool isRunning { get; set; }

	private float PreviousTime
	{
		get
		{
			return previousTime;
		}
		set
		{
			previousTime = value;
		}
	}

	/// <summary>
	/// Whenever the maximised container is inactive, the minimised layout is the current one.
	/// </summary>
	private TimerVisual CurrentVisual
	{
		get
		{
			if (!maximisedContainer.activeSelf)
			{
				return minimisedVisual;
			}
			return maximisedVisual;
		}
	}

	/// <summary>
	/// Stores the callback that Close invokes after destroying the panel.
	/// </summary>
	public void Initialise(Action onClose)
	{
		this.onClose = onClose;
	}

	/// <summary>
	/// Drag deltas arrive in screen pixels and are converted to canvas units before moving the
	/// panel; the clamped result is saved for later instances.
	/// </summary>
	public void OnDrag(PointerEventData eventData)
	{
		rectTrans.anchoredPosition = ClampPosition(rectTrans.anchoredPosition + UnscaleEventDelta(eventData.delta));
		staticPosition = rectTrans.anchoredPosition;
	}

	public void Close()
	{
		UnityEngine.Object.Destroy(base.gameObject);
		if (onClose != null)
		{
			onClose();
		}
	}

	/// <summary>
	/// Tests touches first (only with multi-touch enabled), then the mouse only if no touch hit,
	/// against interactionHitbox rather than the whole panel. Returns false when no timer exists,
	/// when Start has not yet set rectTrans, or when there is no camera.
	/// </summary>
	public static bool IsMouseOverTimer()
	{
		if (instance == null || instance.rectTrans == null || cam == null)
		{
			return false;
		}
		// frameCount only grows, so the test runs at most once per frame and later calls reuse
		// lastCheckedValue.
		if (lastCheckedFrame < Time.frameCount)
		{
			Vector2 localPoint = Vector2.zero;
			bool isOverTimer = false;
			if (Input.multiTouchEnabled)
			{
				for (int i = 0; i < Input.touchCount; i++)
				{
					RectTransformUtility.ScreenPointToLocalPointInRectangle(instance.interactionHitbox, Input.GetTouch(i).position, cam, out localPoint);
					isOverTimer |= instance.interactionHitbox.rect.Contains(localPoint);
				}
			}
			if (!isOverTimer)
			{
				RectTransformUtility.ScreenPointToLocalPointInRectangle(instance.interactionHitbox, Input.mousePosition, cam, out localPoint);
				isOverTimer |= instance.interactionHitbox.rect.Contains(localPoint);
			}
			lastCheckedValue = isOverTimer;
			lastCheckedFrame = Time.frameCount;
		}
		return lastCheckedValue;
	}

	protected void Awake()
	{
		instance = this;
		// Camera of the enclosing canvas, used to map screen points into the hitbox.
		cam = GetComponentInParent<Canvas>().worldCamera;
		if (!staticPosition.HasValue)
		{
			// On first appearance the position starts far outside; Start clamps it into
			// movementRect, which lands it at the xMin/yMax corner.
			staticPosition = new Vector2(-9000f, 9000f);
		}
		green = new Color32(24, 167, 27, byte.MaxValue);
	}

	protected void Start()
	{
		canvasScaler = GetComponentInParent<CanvasScaler>();
		addSecondButton.onClick.AddListener(delegate
		{
			ModifyTime(0, 1);
		});
		addMinuteButton.onClick.AddListener(delegate
		{
			ModifyTime(1, 0);
		});
		removeSecondButton.onClick.AddListener(delegate
		{
			ModifyTime(0, -1);
		});
		removeMinuteButton.onClick.AddListener(delegate
		{
			ModifyTime(-1, 0);
		});
		startStopButton.onClick.AddListener(TogglePlay);
		resetButton.onClick.AddListener(Reset);
		quitButton.onClick.AddListener(delegate
		{
			Close();
		});
		minimisingButton.onClick.AddListener(delegate
		{
			MinimiseTimer();
		});
		maximisingButton.onClick.AddListener(delegate
		{
			MaximiseTimer();
		});
		minimisedStartStopButton.onClick.AddListener(TogglePlay);
		// rectTrans must be fetched before RefreshMovementRect, which reads its size and parent
		// and clamps the saved position.
		ManualSetTime(0, 0);
		rectTrans = GetComponent<RectTransform>();
		rectTrans.anchoredPosition = staticPosition.Value;
		RefreshMovementRect();
	}

	protected void OnDestroy()
	{
		addSecondButton.onClick.RemoveAllListeners();
		addMinuteButton.onClick.RemoveAllListeners();
		removeSecondButton.onClick.RemoveAllListeners();
		removeMinuteButton.onClick.RemoveAllListeners();
		startStopButton.onClick.RemoveAllListeners();
		resetButton.onClick.RemoveAllListeners();
		quitButton.onClick.RemoveAllListeners();
		minimisingButton.onClick.RemoveAllListeners();
		maximisingButton.onClick.RemoveAllListeners();
		minimisedStartStopButton.onClick.RemoveAllListeners();
		instance = null;
		cam = null;
	}

	protected void Update()
	{
		TimerTick(isRunning);
	}

	/// <summary>
	/// Both parts are zero-padded, so with minutes in 0..99 the string has exactly four characters;
	/// e.g. 3, 7 gives "0307".
	/// </summary>
	private void ManualSetTime(int minutes, int seconds)
	{
		string digits = minutes.ToString("00") + seconds.ToString("00");
		foreach (Text digit in timerTextMin10)
		{
			digit.text = digits[0].ToString();
		}
		foreach (Text digit in timerTextMin)
		{
			digit.text = digits[1].ToString();
		}
		foreach (Text digit in timerTextSec10)
		{
			digit.text = digits[2].ToString();
		}
		foreach (Text digit in timerTextSec)
		{
			digit.text = digits[3].ToString();
		}
		displayTime = new TimeDef(minutes, seconds);
	}

	/// <summary>
	/// Zeroes the display and, if counting, stops through TogglePlay so that buttons, colours and
	/// audio return to the stopped state.
	/// </summary>
	private void Reset()
	{
		ManualSetTime(0, 0);
		if (isRunning)
		{
			TogglePlay();
		}
	}

	/// <summary>
	/// Carries one unit between seconds and minutes, then clamps to 00:00..99:59. Examples: at
	/// 2:00, minus a second borrows to 1:59; at 0:00 it cannot borrow and clamps to 0:00; 99:59
	/// plus a second becomes 100:00 and clamps to 99:00.
	/// </summary>
	private void ModifyTime(int minutesToAdd, int secondsToAdd)
	{
		int minutes = displayTime.Minutes + minutesToAdd;
		int seconds = displayTime.Seconds + secondsToAdd;
		if (seconds < 0 && minutes > 0)
		{
			minutes--;
			seconds += 60;
		}
		else if (seconds >= 60)
		{
			minutes++;
			seconds -= 60;
		}
		ManualSetTime(Mathf.Clamp(minutes, 0, 99), Mathf.Clamp(seconds, 0, 59));
		// The edited value is remembered as the full span passed to the visuals.
		previousTargetTimer = displayTime;
		TimeSpan timeSpan = new TimeSpan(0, 0, previousTargetTimer.Minutes, previousTargetTimer.Seconds);
		PreviousTime = (float)timeSpan.TotalSeconds;
	}

	/// <summary>
	/// A start request with under half a second on the display is refused and changes nothing.
	/// Otherwise it fixes targetTime, then syncs both start/stop buttons, the digit colours and the
	/// edit controls, which are hidden while running, to the new state.
	/// </summary>
	private void TogglePlay()
	{
		isRunning = !isRunning;
		if (isRunning)
		{
			TimeSpan duration = new TimeSpan(0, 0, displayTime.Minutes, displayTime.Seconds);
			if (duration.TotalSeconds < 0.5)
			{
				isRunning = false;
				return;
			}
			targetTime = DateTime.Now + duration;
		}
		else
		{
			timerAudioSource.Stop();
		}
		startText.gameObject.SetActive(!isRunning);
		stopText.gameObject.SetActive(isRunning);
		minimisedStartText.gameObject.SetActive(!isRunning);
		minimisedStopText.gameObject.SetActive(isRunning);
		startStopButton.GetComponent<Image>().color = (isRunning ? Color.red : green);
		minimisedStartStopButton.GetComponent<Image>().color = (isRunning ? Color.red : green);
		SetTimeChangingButtons(!isRunning);
		Color color = (isRunning ? Color.black : Color.white);
		foreach (Text text in timerText)
		{
			text.color = color;
		}
		// The visuals are shown only while running and are updated here with the current remaining
		// time.
		minimisedVisual.gameObject.SetActive(isRunning);
		maximisedVisual.gameObject.SetActive(isRunning);
		minimisedVisual.UpdateVisualTimer(PreviousTime, targetTime - DateTime.Now);
		maximisedVisual.UpdateVisualTimer(PreviousTime, targetTime - DateTime.Now);
	}

	private void SetTimeChangingButtons(bool active)
	{
		addSecondButton.interactable = active;
		addMinuteButton.interactable = active;
		removeSecondButton.interactable = active;
		removeMinuteButton.interactable = active;
		buttonContainer.SetActive(active);
	}

	/// <summary>
	/// At or past zero it shows 00:00, stops through TogglePlay (which also stops the loop) and
	/// plays endSound once. Under ten seconds it starts countingLoopSound, and above ten it stops
	/// any playing sound.
	/// </summary>
	private void TimerTick(bool isRunning)
	{
		if (!isRunning)
		{
			return;
		}
		TimeSpan timeSpan = targetTime - DateTime.Now;
		if (timeSpan.TotalSeconds <= 0.0)
		{
			ManualSetTime(0, 0);
			TogglePlay();
			timerAudioSource.Stop();
			timerAudioSource.clip = endSound;
			timerAudioSource.loop = false;
			timerAudioSource.volume = 1f;
			timerAudioSource.time = 0f;
			timerAudioSource.PlayOneShot(timerAudioSource.clip);
		}
		else
		{
			if (timeSpan.TotalSeconds < 10.0)
			{
				// Checking the assigned clip keeps the loop from restarting every frame.
				if (timerAudioSource.clip != countingLoopSound)
				{
					timerAudioSource.Stop();
					timerAudioSource.volume = 0.8f;
					timerAudioSource.clip = countingLoopSound;
					timerAudioSource.loop = true;
					timerAudioSource.time = 0f;
					timerAudioSource.Play();
				}
			}
			else if (timerAudioSource.isPlaying)
			{
				timerAudioSource.Stop();
				timerAudioSource.clip = null;
			}
			// Hours are folded into minutes, so a 1h 5m 3s span would show as 65:03.
			ManualSetTime(timeSpan.Minutes + timeSpan.Hours * 60, timeSpan.Seconds);
			minimisedVisual.UpdateVisualTimer(PreviousTime, timeSpan);
			maximisedVisual.UpdateVisualTimer(PreviousTime, timeSpan);
		}
	}

	/// <summary>
	/// Each layout has a fixed size, and the movement rect must be rebuilt after resizing so the
	/// clamp uses the new size; the minimised layout gets no extra margin.
	/// </summary>
	private void MinimiseTimer()
	{
		maximisedContainer.SetActive(false);
		rectTrans.sizeDelta = new Vector2(333.8f, 73.2f);
		minimisedContainer.SetActive(true);
		RefreshMovementRect(false);
	}

	private void MaximiseTimer()
	{
		minimisedContainer.SetActive(false);
		rectTrans.sizeDelta = new Vector2(272.5f, 287.7f);
		maximisedContainer.SetActive(true);
		RefreshMovementRect();
	}

	private void MinimisedStartStop()
	{
		if (isRunning)
		{
			TogglePlay();
		}
		else
		{
			TogglePlay();
		}
	}

	/// <summary>
	/// Example: with a 1920x1080 parent, a maximised panel of 272.5x287.7 and both margins, x
	/// ranges over -960..676.5 and y over -252.3..530.
	/// </summary>
	private void RefreshMovementRect(bool extraMagin = true)
	{
		Rect rect = rectTrans.parent.GetComponent<RectTransform>().rect;
		float x = rectTrans.sizeDelta.x;
		float y = rectTrans.sizeDelta.y;
		movementRect = new Rect(0f - rect.width / 2f, 0f - rect.height / 2f + y, rect.width - x - (extraMagin ? 11f : 0f), rect.height - y - (extraMagin ? 10f : 0f));
		rectTrans.anchoredPosition = ClampPosition(rectTrans.anchoredPosition);
		staticPosition = rectTrans.anchoredPosition;
	}

	/// <summary>
	/// Blends the width and height scale factors linearly by matchWidthOrHeight. Example: a
	/// 1920x1080 screen, a 960x540 reference and a match of 0.5 give a scale of 2, so a 10 px drag
	/// moves 5 units.
	/// </summary>
	private Vector2 UnscaleEventDelta(Vector2 vec)
	{
		Vector2 referenceResolution = canvasScaler.referenceResolution;
		Vector2 screenSize = new Vector2(Screen.width, Screen.height);
		float widthScale = screenSize.x / referenceResolution.x;
		float heightScale = screenSize.y / referenceResolution.y;
		float scale = Mathf.Lerp(widthScale, heightScale, canvasScaler.matchWidthOrHeight);
		return vec / scale;
	}

	private Vector2 ClampPosition(Vector2 position)
	{
		position.x = Mathf.Clamp(position.x, movementRect.xMin, movementRect.xMax);
		position.y = Mathf.Clamp(position.y, movementRect.yMin, movementRect.yMax);
		return position;
	}

	/// <summary>
	/// Plain minutes/seconds pair with no range checks of its own.
	/// </summary>
	private struct TimeDef
	{
		public int Minutes;

		public int Seconds;

		public TimeDef(int min, int sec)
		{
			Minutes = min;
			Seconds = sec;
		}
	}
}
