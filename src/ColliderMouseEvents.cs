/*
 * Forwards Unity's mouse callbacks on this object's collider to three C# events. Each event starts
 * with an empty handler, so raising it needs no null check.
 */
using UnityEngine;
using System;

public class ColliderMouseEvents : MonoBehaviour {
	public event Action MouseDownEvent = delegate { };
	public event Action MouseUpEvent = delegate { };
	public event Action MouseUpAsButtonEvent = delegate { };

	protected void OnMouseDown()
	{
		this.MouseDownEvent();
	}

	protected void OnMouseUp()
	{
		this.MouseUpEvent();
	}

	protected void OnMouseUpAsButton()
	{
		this.MouseUpAsButtonEvent();
	}


}
