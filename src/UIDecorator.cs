using UnityEngine;

/// <summary>
/// Base of the elements that wrap a single child (borders, roots, clippers, viewports): the child
/// is the first element below it, laid out inside the padding.
/// </summary>
public class UIDecorator : UIElement
{
	[SerializeField] protected RectOffset border = new RectOffset();
	[SerializeField] protected RectOffset padding = new RectOffset();

	/// <summary>
	/// The wrapped element: the first child element, or null.
	/// </summary>
	protected UIElement child
	{
		get
		{
			foreach (UIElement element in Children)
			{
				return element;
			}
			return null;
		}
	}

	protected override Size MeasureOverride(Size constraintSize)
	{
		Size pad = UIUtility.AdjustForDefinition(RectOffsetToSize(padding));
		UIElement c = child;
		if (c == null)
		{
			return pad;
		}
		c.Measure(new Size(Mathf.Max(0f, constraintSize.width - pad.width), Mathf.Max(0f, constraintSize.height - pad.height)));
		return new Size(c.DesiredSize.width + pad.width, c.DesiredSize.height + pad.height);
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		UIElement c = child;
		if (c != null)
		{
			RectOffset pad = UIUtility.AdjustForDefinition(padding);
			c.Arrange(new Rect(pad.left, pad.top, Mathf.Max(0f, finalSize.width - pad.left - pad.right), Mathf.Max(0f, finalSize.height - pad.top - pad.bottom)));
		}
		return finalSize;
	}
}
