using System;
using UnityEngine;

/// <summary>
/// A control with press events: onClickEvent when a press lands on it, onLeaveEvent when the
/// pointer slides off while pressed (the press is then dropped), onReleaseEvent when the press
/// ends over it. UserData carries an index or id for shared handlers.
/// </summary>
public class UIButton : UIControl
{
	public event Action<UIControl> onClickEvent;
	public event Action<UIControl> onReleaseEvent;
	public event Action<UIControl> onLeaveEvent;

	[SerializeField] protected int userData;

	[NonSerialized] bool isPressed;

	public int UserData
	{
		get { return userData; }
		set { userData = value; }
	}

	/// <summary>
	/// True between a press on the button and its release or leave.
	/// </summary>
	public bool IsPressed
	{
		get { return isPressed; }
	}

	public void ResetAllEvents()
	{
		onClickEvent = null;
		onReleaseEvent = null;
		onLeaveEvent = null;
	}

	/// <summary>
	/// Ends a press that is still held, raising onReleaseEvent, so the button's state and look
	/// are released; does nothing when the button is not pressed.
	/// </summary>
	public void ForceReleaseEvent()
	{
		if (isPressed)
		{
			isPressed = false;
			if (onReleaseEvent != null)
			{
				onReleaseEvent(this);
			}
		}
	}

	internal override void OnInputBegin(Vector2 point)
	{
		isPressed = true;
		if (onClickEvent != null)
		{
			onClickEvent(this);
		}
	}

	internal override void OnInputMove(Vector2 point, bool inside)
	{
		if (isPressed && !inside)
		{
			isPressed = false;
			if (onLeaveEvent != null)
			{
				onLeaveEvent(this);
			}
		}
	}

	internal override void OnInputEnd(Vector2 point, bool inside)
	{
		if (isPressed)
		{
			isPressed = false;
			if (inside)
			{
				if (onReleaseEvent != null)
				{
					onReleaseEvent(this);
				}
			}
			else if (onLeaveEvent != null)
			{
				onLeaveEvent(this);
			}
		}
	}

	internal override void OnInputCancel()
	{
		isPressed = false;
	}
}
