/*
 * Extends Button so that, once held longer than margin seconds, it keeps invoking onClick, with
 * shorter gaps between repeats the longer it is held.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TeacherTimerButton : Button
{
	private float margin = 0.3f;

	private float downTimeStamp;

	public bool IsHeldDown
	{
		get
		{
			if (downTimeStamp > 0f)
			{
				return downTimeStamp < Time.time - margin;
			}
			return false;
		}
	}

	public void Update()
	{
		if (!IsInteractable())
		{
			downTimeStamp = -1f;
		}
		// The repeat interval drops from 6 frames at the hold threshold to 2 frames one second
		// later; at 0.5 s past the threshold, lerp gives 7.5, halved 3.75, ceil 4.
		int repeatFrames = Mathf.CeilToInt(Mathf.Lerp(12f, 3f, Time.time - margin - downTimeStamp) / 2f);
		if (IsHeldDown && Time.frameCount % repeatFrames == 0)
		{
			onClick.Invoke();
		}
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		downTimeStamp = Time.time;
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		downTimeStamp = -1f;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		downTimeStamp = -1f;
	}
}
