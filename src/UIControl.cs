using UnityEngine;

/// <summary>
/// Base of the elements that take input. UIManager hands a control the press that lands on it
/// (OnInputBegin), the moves while it stays pressed (OnInputMove, with whether the pointer is still
/// over it) and the release (OnInputEnd); the points are in the root's space, in pixels, y down.
/// A disabled or hidden control takes no input.
/// </summary>
public class UIControl : UIElement
{
	[SerializeField] protected bool disabled;

	public bool Disabled
	{
		get { return disabled; }
		set
		{
			if (disabled != value)
			{
				disabled = value;
				NotifyPropertyChanged("Disabled");
			}
		}
	}

	/// <summary>
	/// True when the control can take input and point lies inside its rectangle and inside the
	/// rectangle of every clipping ancestor.
	/// </summary>
	public bool HitTest(Vector2 point)
	{
		return HitTest(point, CalculateRenderRect());
	}

	/// <summary>
	/// The same test against rect in place of the control's present rectangle: UIManager tests a
	/// held press against the rectangle the control had when pressed, so a pressed look that
	/// shrinks the control does not lose the press.
	/// </summary>
	internal bool HitTest(Vector2 point, Rect rect)
	{
		if (disabled || !GetIsVisibleInHierarchy())
		{
			return false;
		}
		if (!Contains(rect, point))
		{
			return false;
		}
		for (UIElement e = Parent; e != null; e = e.Parent)
		{
			UIClipper clipper = e as UIClipper;
			if (clipper != null && clipper.ClipsChildren && !Contains(clipper.CalculateRenderRect(), point))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Render rects may have a negative width or height, so both corners are tried each way.
	/// </summary>
	internal static bool Contains(Rect rect, Vector2 point)
	{
		float xMin = Mathf.Min(rect.x, rect.x + rect.width);
		float xMax = Mathf.Max(rect.x, rect.x + rect.width);
		float yMin = Mathf.Min(rect.y, rect.y - rect.height);
		float yMax = Mathf.Max(rect.y, rect.y - rect.height);
		return point.x >= xMin && point.x <= xMax && point.y >= yMin && point.y <= yMax;
	}

	internal virtual void OnInputBegin(Vector2 point)
	{
	}

	internal virtual void OnInputMove(Vector2 point, bool inside)
	{
	}

	internal virtual void OnInputEnd(Vector2 point, bool inside)
	{
	}

	/// <summary>
	/// The press is dropped without any event, as by UIRoot.ClearInput.
	/// </summary>
	internal virtual void OnInputCancel()
	{
	}
}
