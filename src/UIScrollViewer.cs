using UnityEngine;

/// <summary>
/// A clipper whose content can be larger than itself and is scrolled by dragging. ScrollPosition
/// is how far the view has moved over the content in pixels, x to the right and y upward, so a
/// view scrolled down has a negative y. The view eases toward the target position when not dragged
/// and keeps within the content.
/// </summary>
public class UIScrollViewer : UIClipper
{
	public enum ScrollBarVisibilityType
	{
		/// <summary>No scrolling on this axis: the content is fitted to the view.</summary>
		Disabled,
		/// <summary>Scrolls when the content is larger than the view.</summary>
		Auto
	}

	[SerializeField] protected ScrollBarVisibilityType horizontalScrollBarVisibility = ScrollBarVisibilityType.Disabled;
	[SerializeField] protected ScrollBarVisibilityType verticalScrollBarVisibility = ScrollBarVisibilityType.Auto;
	[SerializeField] protected Vector2 scrollPosition = Vector2.zero;
	/// <summary>
	/// The fraction of the remaining distance to the target covered per second-scaled step.
	/// </summary>
	[SerializeField] protected float easeRate = 10f;

	Vector3 targetPosition = Vector3.zero;
	bool dragging;

	public ScrollBarVisibilityType VerticalScrollBarVisibility
	{
		get { return verticalScrollBarVisibility; }
		set
		{
			if (verticalScrollBarVisibility != value)
			{
				verticalScrollBarVisibility = value;
				NotifyPropertyChanged("Height");
			}
		}
	}

	/// <summary>
	/// Setting the position moves the view at once; the target is left as it is.
	/// </summary>
	public Vector2 ScrollPosition
	{
		get { return scrollPosition; }
		set
		{
			if (scrollPosition != value)
			{
				scrollPosition = value;
				Invalidate(InvalidateFlags.Arrange);
			}
		}
	}

	public Vector3 GetTargetPosition()
	{
		return targetPosition;
	}

	/// <summary>
	/// Where the view eases to; immediate moves it there at once.
	/// </summary>
	public void SetTargetPosition(Vector3 position, bool immediate)
	{
		targetPosition = ClampToContent(position);
		if (immediate)
		{
			ScrollPosition = targetPosition;
		}
	}

	/// <summary>
	/// Makes position the view's resting point: any drag ends and the view eases there.
	/// </summary>
	public void SetFocusPosition(Vector3 position)
	{
		dragging = false;
		targetPosition = ClampToContent(position);
	}

	internal void BeginDrag()
	{
		dragging = true;
	}

	/// <summary>
	/// Moves the content with the pointer; delta is in root space, y down.
	/// </summary>
	internal void Drag(Vector2 delta)
	{
		Vector2 position = scrollPosition;
		if (horizontalScrollBarVisibility != ScrollBarVisibilityType.Disabled)
		{
			position.x -= delta.x;
		}
		if (verticalScrollBarVisibility != ScrollBarVisibilityType.Disabled)
		{
			position.y += delta.y;
		}
		position = ClampToContent(position);
		targetPosition = position;
		ScrollPosition = position;
	}

	internal void EndDrag()
	{
		dragging = false;
	}

	/// <summary>
	/// The scroll range: x from 0 to the content's extra width, y from minus its extra height to 0.
	/// </summary>
	Vector2 ClampToContent(Vector2 position)
	{
		UIElement content = child;
		if (content == null)
		{
			return Vector2.zero;
		}
		float extraWidth = Mathf.Max(0f, content.RenderSize.width - RenderSize.width);
		float extraHeight = Mathf.Max(0f, content.RenderSize.height - RenderSize.height);
		return new Vector2(Mathf.Clamp(position.x, 0f, extraWidth), Mathf.Clamp(position.y, -extraHeight, 0f));
	}

	protected override void Update()
	{
		base.Update();
		if (!dragging && (Vector2)targetPosition != scrollPosition)
		{
			Vector2 target = targetPosition;
			Vector2 next = scrollPosition + (target - scrollPosition) * Mathf.Clamp01(easeRate * Time.deltaTime);
			if ((next - target).magnitude < 0.5f)
			{
				next = target;
			}
			ScrollPosition = next;
		}
	}

	protected override Size MeasureOverride(Size constraintSize)
	{
		UIElement content = child;
		if (content == null)
		{
			return new Size();
		}
		Size available = constraintSize;
		if (horizontalScrollBarVisibility != ScrollBarVisibilityType.Disabled)
		{
			available.width = float.PositiveInfinity;
		}
		if (verticalScrollBarVisibility != ScrollBarVisibilityType.Disabled)
		{
			available.height = float.PositiveInfinity;
		}
		content.Measure(available);
		return new Size(Mathf.Min(content.DesiredSize.width, constraintSize.width), Mathf.Min(content.DesiredSize.height, constraintSize.height));
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		UIElement content = child;
		if (content != null)
		{
			float contentWidth = horizontalScrollBarVisibility != ScrollBarVisibilityType.Disabled ? Mathf.Max(finalSize.width, content.DesiredSize.width) : finalSize.width;
			float contentHeight = verticalScrollBarVisibility != ScrollBarVisibilityType.Disabled ? Mathf.Max(finalSize.height, content.DesiredSize.height) : finalSize.height;
			content.Arrange(new Rect(-scrollPosition.x, scrollPosition.y, contentWidth, contentHeight));
		}
		return finalSize;
	}
}
