using System;
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// Base of every node of the retained-mode UI. The element tree follows the Transform hierarchy:
/// an element's parent is the nearest UIElement above it and its children are the nearest
/// UIElements below it. Layout runs in two passes in pixels, y growing downward: Measure asks each
/// element for its desired size within the space offered, Arrange gives it its final rectangle.
/// Width, Height and Margin are in definition-independent units and are scaled by
/// UIManager.DefinitionScalar; Offset is in pixels. After layout the element's transform is placed
/// at its pivot and BuildMesh is called for elements whose look was invalidated.
/// </summary>
public class UIElement : MonoBehaviour
{
	public enum VisibilityType
	{
		/// <summary>Drawn and laid out.</summary>
		Visible,
		/// <summary>Not drawn, but keeps its space in the layout.</summary>
		Hidden,
		/// <summary>Not drawn and takes no space.</summary>
		Collapsed,
		Visibile = Visible,
		INHERIT = Visible,
		Active = Visible,
		HIDDEN = Hidden,
		Gone = Collapsed,
		InactiveNoUpdates = Collapsed
	}

	public enum HorizontalAlignmentType
	{
		Left,
		Center,
		Right,
		Stretch
	}

	public enum VerticalAlignmentType
	{
		Top,
		Center,
		Bottom,
		Stretch
	}

	/// <summary>
	/// How an element inside a clipping ancestor (UIClipper, UIScrollViewer) is clipped: None never,
	/// Total only when it lies wholly outside the clip rectangle, Partial also cuts its geometry at
	/// the edge.
	/// </summary>
	public enum ClipMethodType
	{
		None,
		Total,
		Partial
	}

	[Flags]
	public enum InvalidateFlags
	{
		None = 0,
		Measure = 1,
		Arrange = 2,
		Colour = 4,
		Mesh = 8,
		LayoutElement = 16,
		UpdateRotationScale = 32,
		/// <summary>Applies the other flags to every descendant as well.</summary>
		Children = 64,
		Measurment = Measure,
		Size = Measure,
		PreferredSize = Measure,
		Layout = Measure | Arrange,
		Render = Colour | Mesh,
		UpdateAll = Measure | Arrange | Colour | Mesh | LayoutElement | UpdateRotationScale,
		All = UpdateAll | Children
	}

	/// <summary>
	/// One bit per element class, set once that class has registered its property-changed
	/// handlers, so the handlers are registered once per process.
	/// </summary>
	[Flags]
	public enum PropertyChangedSubscriberFlags
	{
		None = 0,
		UIBorder = 1,
		UISystemText = 2,
		UIViewport3D = 4,
		UITextBlock = 8,
		UIImage = 16
	}

	public static PropertyChangedSubscriberFlags propertyChangedSubscriberFlags = PropertyChangedSubscriberFlags.None;

	[SerializeField] protected VisibilityType visibility = VisibilityType.Visible;
	[SerializeField] protected float width = float.NaN;
	[SerializeField] protected float height = float.NaN;
	[SerializeField] protected RectOffset margin = new RectOffset();
	[SerializeField] protected HorizontalAlignmentType horizontalAlignment = HorizontalAlignmentType.Stretch;
	[SerializeField] protected VerticalAlignmentType verticalAlignment = VerticalAlignmentType.Stretch;
	[SerializeField] protected RenderTransform renderTransform = new RenderTransform();
	[SerializeField] protected int zIndex;
	[SerializeField] protected int row;
	[SerializeField] protected int column;
	[SerializeField] protected int rowSpan = 1;
	[SerializeField] protected int columnSpan = 1;
	[SerializeField] protected ClipMethodType clipMethod = ClipMethodType.Total;

	/// <summary>
	/// The fractions of a unit that MarginFloat set beyond the whole units held in margin.
	/// </summary>
	[NonSerialized] Rect marginFraction = new Rect(0f, 0f, 0f, 0f);

	[NonSerialized] protected Size _renderSize = new Size();
	[NonSerialized] protected UIRoot root;
	[NonSerialized] Size desiredSize = new Size();
	[NonSerialized] Size lastConstraint = new Size(-1f, -1f);
	[NonSerialized] Rect lastSlot = new Rect(-1f, -1f, -1f, -1f);
	[NonSerialized] Rect finalRect = new Rect(0f, 0f, 0f, 0f);
	[NonSerialized] InvalidateFlags invalidFlags = InvalidateFlags.UpdateAll;
	[NonSerialized] bool descendantsDirty = true;
	[NonSerialized] bool moved = true;
	[NonSerialized] bool anchored;
	[NonSerialized] Vector3 anchorPosition;
	[NonSerialized] Transform lastParent;

	/// <summary>
	/// Internal bits kept beside the public flags while an element waits for its next pass.
	/// </summary>
	const InvalidateFlags LookFlags = InvalidateFlags.Colour | InvalidateFlags.Mesh;

	#region PROPERTIES

	public VisibilityType Visibility
	{
		get { return visibility; }
		set
		{
			if (visibility != value)
			{
				visibility = value;
				NotifyPropertyChanged("Visibility");
			}
		}
	}

	public float Width
	{
		get { return width; }
		set
		{
			if (width != value)
			{
				width = value;
				NotifyPropertyChanged("Width");
			}
		}
	}

	public float Height
	{
		get { return height; }
		set
		{
			if (height != value)
			{
				height = value;
				NotifyPropertyChanged("Height");
			}
		}
	}

	/// <summary>
	/// The margin in whole units. Changing one edge of the returned object in place takes effect
	/// at the next measure of this element; NotifyPropertyChanged("Margin") asks for one.
	/// </summary>
	public RectOffset Margin
	{
		get { return margin; }
		set
		{
			margin = value ?? new RectOffset();
			marginFraction = new Rect(0f, 0f, 0f, 0f);
			NotifyPropertyChanged("Margin");
		}
	}

	/// <summary>
	/// The margin with fractions, as Rect.MinMaxRect(left, top, right, bottom).
	/// </summary>
	public Rect MarginFloat
	{
		get
		{
			return Rect.MinMaxRect(margin.left + marginFraction.xMin, margin.top + marginFraction.yMin,
				margin.right + marginFraction.xMax, margin.bottom + marginFraction.yMax);
		}
		set
		{
			int left = Mathf.FloorToInt(value.xMin);
			int top = Mathf.FloorToInt(value.yMin);
			int right = Mathf.FloorToInt(value.xMax);
			int bottom = Mathf.FloorToInt(value.yMax);
			margin = new RectOffset(left, right, top, bottom);
			marginFraction = Rect.MinMaxRect(value.xMin - left, value.yMin - top, value.xMax - right, value.yMax - bottom);
			NotifyPropertyChanged("Margin");
		}
	}

	public HorizontalAlignmentType HorizontalAlignment
	{
		get { return horizontalAlignment; }
		set
		{
			if (horizontalAlignment != value)
			{
				horizontalAlignment = value;
				NotifyPropertyChanged("HorizontalAlignment");
			}
		}
	}

	public VerticalAlignmentType VerticalAlignment
	{
		get { return verticalAlignment; }
		set
		{
			if (verticalAlignment != value)
			{
				verticalAlignment = value;
				NotifyPropertyChanged("VerticalAlignment");
			}
		}
	}

	public RenderTransform RenderTransform
	{
		get { return renderTransform; }
	}

	public Vector2 Offset
	{
		get { return renderTransform.offset; }
		set
		{
			if (renderTransform.offset != value)
			{
				renderTransform.offset = value;
				NotifyPropertyChanged("Offset");
			}
		}
	}

	public float OffsetX
	{
		get { return renderTransform.offset.x; }
		set { Offset = new Vector2(value, renderTransform.offset.y); }
	}

	public float OffsetY
	{
		get { return renderTransform.offset.y; }
		set { Offset = new Vector2(renderTransform.offset.x, value); }
	}

	public Vector3 Rotation
	{
		get { return renderTransform.rotation; }
		set
		{
			if (renderTransform.rotation != value)
			{
				renderTransform.rotation = value;
				NotifyPropertyChanged("Rotation");
			}
		}
	}

	public Vector2 Scale
	{
		get { return renderTransform.scale; }
		set
		{
			if (renderTransform.scale != value)
			{
				renderTransform.scale = value;
				NotifyPropertyChanged("Scale");
			}
		}
	}

	public Vector2 Pivot
	{
		get { return renderTransform.pivot; }
		set
		{
			if (renderTransform.pivot != value)
			{
				renderTransform.pivot = value;
				NotifyPropertyChanged("Pivot");
			}
		}
	}

	/// <summary>
	/// Depth in front of the parent: the element's local z is -ZIndex.
	/// </summary>
	public int ZIndex
	{
		get { return zIndex; }
		set
		{
			if (zIndex != value)
			{
				zIndex = value;
				NotifyPropertyChanged("ZIndex");
			}
		}
	}

	public int Row
	{
		get { return row; }
		set
		{
			if (row != value)
			{
				row = value;
				NotifyPropertyChanged("Row");
			}
		}
	}

	public int Column
	{
		get { return column; }
		set
		{
			if (column != value)
			{
				column = value;
				NotifyPropertyChanged("Column");
			}
		}
	}

	public int RowSpan
	{
		get { return rowSpan; }
		set
		{
			if (rowSpan != value)
			{
				rowSpan = value;
				NotifyPropertyChanged("RowSpan");
			}
		}
	}

	public int ColumnSpan
	{
		get { return columnSpan; }
		set
		{
			if (columnSpan != value)
			{
				columnSpan = value;
				NotifyPropertyChanged("ColumnSpan");
			}
		}
	}

	public ClipMethodType ClipMethod
	{
		get { return clipMethod; }
		set
		{
			if (clipMethod != value)
			{
				clipMethod = value;
				NotifyPropertyChanged("ClipMethod");
			}
		}
	}

	/// <summary>
	/// The size asked for by the last Measure, margins included, in pixels.
	/// </summary>
	public Size DesiredSize
	{
		get { return desiredSize; }
	}

	/// <summary>
	/// The size given by the last Arrange, margins excluded, in pixels.
	/// </summary>
	public Size RenderSize
	{
		get { return _renderSize; }
	}

	/// <summary>
	/// The rectangle given by the last Arrange, relative to the parent's top-left corner, in
	/// pixels, before the render transform.
	/// </summary>
	public Rect FinalRect
	{
		get { return finalRect; }
	}

	/// <summary>
	/// The nearest UIElement above this one in the transform hierarchy, or null.
	/// </summary>
	public UIElement Parent
	{
		get
		{
			for (Transform t = transform.parent; t != null; t = t.parent)
			{
				UIElement element = t.GetComponent<UIElement>();
				if (element != null)
				{
					return element;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// The nearest UIElements below this one in the transform hierarchy, in transform order.
	/// </summary>
	public List<UIElement> Children
	{
		get
		{
			List<UIElement> list = new List<UIElement>();
			CollectChildren(transform, list);
			return list;
		}
	}

	/// <summary>
	/// The UIRoot this element belongs to (itself for a root), or null.
	/// </summary>
	public UIRoot Root
	{
		get
		{
			if (root == null || !transform.IsChildOf(root.transform))
			{
				root = null;
				for (Transform t = transform; t != null; t = t.parent)
				{
					UIRoot r = t.GetComponent<UIRoot>();
					if (r != null)
					{
						root = r;
						break;
					}
				}
			}
			return root;
		}
	}

	#endregion

	#region LIFE CYCLE

	protected virtual void Awake()
	{
		lastParent = transform.parent;
	}

	protected virtual void OnEnable()
	{
		Invalidate(InvalidateFlags.UpdateAll);
	}

	protected virtual void OnDisable()
	{
		UIElement parent = Parent;
		if (parent != null)
		{
			parent.Invalidate(InvalidateFlags.Measure);
		}
	}

	protected virtual void OnDestroy()
	{
		UIManager.ForgetLayoutRoot(this);
		UIElement parent = Parent;
		if (parent != null)
		{
			parent.Invalidate(InvalidateFlags.Measure);
		}
		root = null;
	}

	/// <summary>
	/// Notices a change of transform parent made outside AddChild, so both parents lay out again.
	/// </summary>
	protected virtual void Update()
	{
		if (transform.parent != lastParent)
		{
			OnParentChanged();
		}
	}

	void OnParentChanged()
	{
		if (lastParent != null)
		{
			UIElement oldParent = lastParent.GetComponentInParent<UIElement>();
			if (oldParent != null)
			{
				oldParent.Invalidate(InvalidateFlags.Measure);
			}
		}
		lastParent = transform.parent;
		root = null;
		anchored = false;
		UIManager.ForgetLayoutRoot(this);
		Invalidate(InvalidateFlags.UpdateAll | InvalidateFlags.Children);
	}

	#endregion

	#region CHILDREN

	static void CollectChildren(Transform parent, List<UIElement> list)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			UIElement element = child.GetComponent<UIElement>();
			if (element != null)
			{
				list.Add(element);
			}
			else
			{
				CollectChildren(child, list);
			}
		}
	}

	/// <summary>
	/// Children that take part in layout: active and not collapsed.
	/// </summary>
	protected List<UIElement> LayoutChildren()
	{
		List<UIElement> list = Children;
		list.RemoveAll(x => !x.gameObject.activeSelf || x.visibility == VisibilityType.Collapsed);
		return list;
	}

	/// <summary>
	/// Parents childToAdd's object under this element, keeping its local transform, as the last
	/// child.
	/// </summary>
	public virtual void AddChild(UIElement childToAdd)
	{
		if (childToAdd == null)
		{
			return;
		}
		childToAdd.transform.SetParent(transform, false);
		childToAdd.OnParentChanged();
		Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange);
	}

	/// <summary>
	/// Adds childToInsert so that it becomes the child at index among this element's children.
	/// </summary>
	public virtual void InsertChild(int index, UIElement childToInsert)
	{
		if (childToInsert == null)
		{
			return;
		}
		List<UIElement> children = Children;
		children.Remove(childToInsert);
		childToInsert.transform.SetParent(transform, false);
		// The children from index on are moved behind it, keeping their order. They pass through a
		// holder under this element, so their active state never changes on the way.
		Transform holder = new GameObject("InsertChild").transform;
		holder.SetParent(transform, false);
		List<Transform> moving = new List<Transform>();
		for (int i = Mathf.Max(0, index); i < children.Count; i++)
		{
			if (children[i].transform.parent == transform)
			{
				moving.Add(children[i].transform);
				children[i].transform.SetParent(holder, false);
			}
		}
		foreach (Transform t in moving)
		{
			t.SetParent(transform, false);
		}
		holder.SetParent(null, false);
		UnityEngine.Object.DestroyImmediate(holder.gameObject);
		childToInsert.OnParentChanged();
		Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange);
	}

	/// <summary>
	/// Detaches childToRemove from this element; its object stays alive, without a parent.
	/// </summary>
	public virtual void RemoveChild(UIElement childToRemove)
	{
		if (childToRemove == null || childToRemove.Parent != this)
		{
			return;
		}
		childToRemove.transform.SetParent(null, false);
		childToRemove.OnParentChanged();
		Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange);
	}

	/// <summary>
	/// Detaches childToDestroy at once, so Children no longer lists it, and destroys its object.
	/// </summary>
	public void DestroyChild(UIElement childToDestroy)
	{
		if (childToDestroy == null)
		{
			return;
		}
		if (childToDestroy.transform.IsChildOf(transform))
		{
			RemoveChild(childToDestroy);
			childToDestroy.transform.SetParent(null, false);
		}
		UnityEngine.Object.Destroy(childToDestroy.gameObject);
	}

	public void DestroyChildElements()
	{
		foreach (UIElement child in Children)
		{
			DestroyChild(child);
		}
	}

	public T FindInChildren<T>(string name) where T : Component
	{
		return Helper.FindInChildren<T>(gameObject, name);
	}

	#endregion

	#region INVALIDATION

	/// <summary>
	/// Marks what must be done again for this element at the next layout update: Measure also
	/// re-measures every ancestor, and any flag schedules the tree's update.
	/// </summary>
	public void Invalidate(InvalidateFlags flags)
	{
		if ((flags & InvalidateFlags.Children) != 0)
		{
			foreach (UIElement child in Children)
			{
				child.Invalidate(flags);
			}
			flags &= ~InvalidateFlags.Children;
		}
		if ((flags & (InvalidateFlags.LayoutElement | InvalidateFlags.Measure)) != 0)
		{
			flags |= InvalidateFlags.Measure | InvalidateFlags.Arrange;
		}
		invalidFlags |= flags;

		UIElement top = this;
		bool measure = (flags & InvalidateFlags.Measure) != 0;
		for (UIElement p = Parent; p != null; p = p.Parent)
		{
			if (measure)
			{
				p.invalidFlags |= InvalidateFlags.Measure | InvalidateFlags.Arrange;
			}
			p.descendantsDirty = true;
			top = p;
		}
		UIManager.RegisterLayoutRoot(top);
	}

	public void InvalidateMesh()
	{
		Invalidate(InvalidateFlags.Mesh);
	}

	public void InvalidateRecursive(InvalidateFlags filter, bool forceImmediate = false)
	{
		Invalidate(filter | InvalidateFlags.Children);
		if (forceImmediate)
		{
			ForceUpdate();
		}
	}

	/// <summary>
	/// Lays out and redraws this element's whole tree now instead of at the end of the frame.
	/// </summary>
	public void ForceUpdate()
	{
		UIElement top = this;
		for (UIElement p = Parent; p != null; p = p.Parent)
		{
			top = p;
		}
		top.UpdateLayout();
	}

	/// <summary>
	/// The property notifications UIElement itself reacts to, then every handler registered with
	/// a PropertyChangedSubscriber for this element's class.
	/// </summary>
	public void NotifyPropertyChanged(string propertyName)
	{
		switch (propertyName)
		{
			case "Visibility":
				Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange | LookFlags | InvalidateFlags.Children);
				break;
			case "Width":
			case "Height":
			case "Margin":
			case "HorizontalAlignment":
			case "VerticalAlignment":
			case "Row":
			case "Column":
			case "RowSpan":
			case "ColumnSpan":
				Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange);
				break;
			case "Offset":
			case "Rotation":
			case "Scale":
			case "Pivot":
			case "ZIndex":
				Invalidate(InvalidateFlags.UpdateRotationScale | InvalidateFlags.Mesh);
				break;
			case "ClipMethod":
				Invalidate(InvalidateFlags.Mesh);
				break;
		}
		PropertyChangedSubscriber<UIElement>.Notify(this, propertyName);
	}

	#endregion

	#region LAYOUT

	/// <summary>
	/// Asks this element for its size within availableSize (pixels, margins included). Collapsed
	/// and inactive elements want no space.
	/// </summary>
	public void Measure(Size availableSize)
	{
		if (!gameObject.activeSelf || visibility == VisibilityType.Collapsed)
		{
			desiredSize = new Size();
			invalidFlags &= ~InvalidateFlags.Measure;
			return;
		}
		if ((invalidFlags & InvalidateFlags.Measure) == 0 && availableSize == lastConstraint)
		{
			return;
		}
		lastConstraint = availableSize;

		Rect m = PixelMargin();
		float marginWidth = m.xMin + m.xMax;
		float marginHeight = m.yMin + m.yMax;
		Size inner = new Size(Mathf.Max(0f, availableSize.width - marginWidth), Mathf.Max(0f, availableSize.height - marginHeight));
		float scalar = UIManager.DefinitionScalar;
		if (!float.IsNaN(width))
		{
			inner.width = width * scalar;
		}
		if (!float.IsNaN(height))
		{
			inner.height = height * scalar;
		}

		Size content = MeasureOverride(inner);
		if (!float.IsNaN(width))
		{
			content.width = width * scalar;
		}
		if (!float.IsNaN(height))
		{
			content.height = height * scalar;
		}
		desiredSize = new Size(Mathf.Max(0f, content.width + marginWidth), Mathf.Max(0f, content.height + marginHeight));
		invalidFlags &= ~InvalidateFlags.Measure;
	}

	/// <summary>
	/// Places this element in slot (pixels, relative to the parent's top-left): margins are
	/// removed, the size is chosen by alignment and explicit Width/Height, and ArrangeOverride
	/// gives the size actually used.
	/// </summary>
	public void Arrange(Rect slot)
	{
		if (!gameObject.activeSelf || visibility == VisibilityType.Collapsed)
		{
			invalidFlags &= ~InvalidateFlags.Arrange;
			lastSlot = slot;
			return;
		}
		if ((invalidFlags & InvalidateFlags.Arrange) == 0 && slot == lastSlot)
		{
			if (descendantsDirty)
			{
				foreach (UIElement child in Children)
				{
					child.Arrange(child.lastSlot);
				}
			}
			return;
		}
		lastSlot = slot;

		Rect m = PixelMargin();
		Rect inner = new Rect(slot.x + m.xMin, slot.y + m.yMin,
			Mathf.Max(0f, slot.width - m.xMin - m.xMax), Mathf.Max(0f, slot.height - m.yMin - m.yMax));
		float scalar = UIManager.DefinitionScalar;
		Size size = new Size(inner.width, inner.height);
		if (!float.IsNaN(width))
		{
			size.width = width * scalar;
		}
		else if (horizontalAlignment != HorizontalAlignmentType.Stretch)
		{
			size.width = Mathf.Min(inner.width, Mathf.Max(0f, desiredSize.width - m.xMin - m.xMax));
		}
		if (!float.IsNaN(height))
		{
			size.height = height * scalar;
		}
		else if (verticalAlignment != VerticalAlignmentType.Stretch)
		{
			size.height = Mathf.Min(inner.height, Mathf.Max(0f, desiredSize.height - m.yMin - m.yMax));
		}

		Size used = ArrangeOverride(size);
		float x = inner.x;
		float y = inner.y;
		switch (horizontalAlignment)
		{
			case HorizontalAlignmentType.Center:
			case HorizontalAlignmentType.Stretch:
				x += (inner.width - used.width) * 0.5f;
				break;
			case HorizontalAlignmentType.Right:
				x += inner.width - used.width;
				break;
		}
		switch (verticalAlignment)
		{
			case VerticalAlignmentType.Center:
			case VerticalAlignmentType.Stretch:
				y += (inner.height - used.height) * 0.5f;
				break;
			case VerticalAlignmentType.Bottom:
				y += inner.height - used.height;
				break;
		}

		Rect newRect = new Rect(x, y, used.width, used.height);
		if (newRect != finalRect)
		{
			if (used != _renderSize)
			{
				invalidFlags |= InvalidateFlags.Mesh;
			}
			moved = true;
		}
		finalRect = newRect;
		_renderSize = used;
		invalidFlags &= ~InvalidateFlags.Arrange;
		invalidFlags |= InvalidateFlags.UpdateRotationScale;
	}

	/// <summary>
	/// The default layout of an element with several children: each child gets the whole space
	/// and the element wants the largest child.
	/// </summary>
	protected virtual Size MeasureOverride(Size constraintSize)
	{
		Size size = new Size();
		foreach (UIElement child in LayoutChildren())
		{
			child.Measure(constraintSize);
			size.width = Mathf.Max(size.width, child.DesiredSize.width);
			size.height = Mathf.Max(size.height, child.DesiredSize.height);
		}
		return size;
	}

	protected virtual Size ArrangeOverride(Size finalSize)
	{
		foreach (UIElement child in LayoutChildren())
		{
			child.Arrange(new Rect(0f, 0f, finalSize.width, finalSize.height));
		}
		return finalSize;
	}

	/// <summary>
	/// Builds this element's mesh for its current size and look. The base draws nothing.
	/// </summary>
	protected virtual void BuildMesh(UIClipper.ClipStatus clipStatus)
	{
	}

	/// <summary>
	/// The slot a top-level element is laid out in: its explicit or desired size at its origin.
	/// </summary>
	protected virtual Rect LayoutRootRect()
	{
		Measure(new Size(float.PositiveInfinity, float.PositiveInfinity));
		return new Rect(0f, 0f, desiredSize.width, desiredSize.height);
	}

	/// <summary>
	/// Measures, arranges and redraws the tree below this top-level element.
	/// </summary>
	internal void UpdateLayout()
	{
		Rect rect = LayoutRootRect();
		Measure(new Size(rect.width, rect.height));
		Arrange(rect);
		UpdateRender(null, false);
	}

	Rect PixelMargin()
	{
		float scalar = UIManager.DefinitionScalar;
		return Rect.MinMaxRect((margin.left + marginFraction.xMin) * scalar, (margin.top + marginFraction.yMin) * scalar,
			(margin.right + marginFraction.xMax) * scalar, (margin.bottom + marginFraction.yMax) * scalar);
	}

	/// <summary>
	/// Walks the tree after layout: places transforms and rebuilds the meshes that were
	/// invalidated, with the clip status against the nearest clipping ancestor.
	/// </summary>
	void UpdateRender(UIClipper clipper, bool reclip)
	{
		if (!gameObject.activeSelf)
		{
			return;
		}
		bool thisMoved = moved;
		moved = false;
		if (thisMoved || (invalidFlags & InvalidateFlags.UpdateRotationScale) != 0)
		{
			UpdateTransform();
			invalidFlags &= ~InvalidateFlags.UpdateRotationScale;
			reclip |= clipper != null;
		}
		if ((invalidFlags & LookFlags) != 0 || reclip)
		{
			invalidFlags &= ~LookFlags;
			UIClipper.ClipStatus status = clipper != null ? clipper.GetClipStatus(this) : UIClipper.ClipStatus.None;
			UIManager.SetClipPolygon(clipper != null ? clipper.ClipPolygon() : null);
			try
			{
				BuildMesh(status);
			}
			finally
			{
				UIManager.SetClipPolygon(null);
			}
		}
		if (descendantsDirty || reclip)
		{
			descendantsDirty = false;
			UIClipper childClipper = this as UIClipper;
			if (childClipper == null || !childClipper.ClipsChildren)
			{
				childClipper = clipper;
			}
			foreach (UIElement child in Children)
			{
				child.UpdateRender(childClipper, reclip);
			}
		}
	}

	/// <summary>
	/// Puts the transform at the pivot: x right, y up, z = -ZIndex, relative to the parent's
	/// pivot. A top-level element keeps the position it was given, moved by its offset.
	/// </summary>
	void UpdateTransform()
	{
		transform.localRotation = Quaternion.Euler(renderTransform.rotation);
		UIElement parent = Parent;
		if (parent == null)
		{
			if (!anchored)
			{
				anchorPosition = transform.localPosition;
				anchored = true;
			}
			transform.localPosition = anchorPosition + new Vector3(renderTransform.offset.x, -renderTransform.offset.y, -zIndex);
			if (!(this is UIRoot))
			{
				transform.localScale = new Vector3(renderTransform.scale.x, renderTransform.scale.y, 1f);
			}
			return;
		}
		transform.localScale = new Vector3(renderTransform.scale.x, renderTransform.scale.y, 1f);
		Vector2 p = PivotInParent() - parent.PivotOffset();
		Vector3 local = new Vector3(p.x, -p.y, -zIndex);
		if (transform.parent == parent.transform)
		{
			transform.localPosition = local;
		}
		else
		{
			transform.position = parent.transform.TransformPoint(local);
		}
	}

	/// <summary>
	/// Where the pivot lies inside the element's own rectangle, from its top-left corner.
	/// </summary>
	internal Vector2 PivotOffset()
	{
		return new Vector2(renderTransform.pivot.x * _renderSize.width, renderTransform.pivot.y * _renderSize.height);
	}

	/// <summary>
	/// The pivot's position in the parent's layout space, offset included.
	/// </summary>
	Vector2 PivotInParent()
	{
		return new Vector2(finalRect.x, finalRect.y) + PivotOffset() + renderTransform.offset;
	}

	/// <summary>
	/// Maps this element's local space (origin at the pivot, y down) into its top-level
	/// element's layout space (origin at its top-left corner, y down). withOwnTransform leaves out
	/// this element's own rotation and scale.
	/// </summary>
	internal Matrix4x4 LocalToRootMatrix(bool withOwnTransform = true)
	{
		Matrix4x4 m = Matrix4x4.identity;
		UIElement e = this;
		while (e != null)
		{
			UIElement parent = e.Parent;
			Vector2 pivot = e.PivotInParent();
			if (parent != null)
			{
				pivot -= parent.PivotOffset();
			}
			Matrix4x4 own = (e != this || withOwnTransform) ? e.OwnTransform() : Matrix4x4.identity;
			m = Matrix4x4.TRS(new Vector3(pivot.x, pivot.y, 0f), Quaternion.identity, Vector3.one) * own * m;
			e = parent;
		}
		return m;
	}

	Matrix4x4 OwnTransform()
	{
		// The rotation is given for y up, so it is applied between two flips of y.
		Matrix4x4 flip = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, -1f, 1f));
		Matrix4x4 rotation = flip * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(renderTransform.rotation), Vector3.one) * flip;
		return rotation * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(renderTransform.scale.x, renderTransform.scale.y, 1f));
	}

	/// <summary>
	/// The rectangle this element covers in its top-level element's space, in pixels: x and y are
	/// the top-left corner with y down, and the height is measured upward, so an unflipped
	/// element has a negative height.
	/// </summary>
	public Rect CalculateRenderRect()
	{
		return CalculateRenderRect(true);
	}

	internal Rect CalculateRenderRect(bool withOwnTransform)
	{
		Matrix4x4 m = LocalToRootMatrix(withOwnTransform);
		Vector2 pivot = PivotOffset();
		Vector3 topLeft = m.MultiplyPoint3x4(new Vector3(-pivot.x, -pivot.y, 0f));
		Vector3 bottomRight = m.MultiplyPoint3x4(new Vector3(_renderSize.width - pivot.x, _renderSize.height - pivot.y, 0f));
		return new Rect(topLeft.x, topLeft.y, bottomRight.x - topLeft.x, topLeft.y - bottomRight.y);
	}

	#endregion

	#region DRAWING HELPERS

	/// <summary>
	/// True when this element and every ancestor element are visible and active.
	/// </summary>
	public bool GetIsVisibleInHierarchy()
	{
		for (UIElement e = this; e != null; e = e.Parent)
		{
			if (e.visibility != VisibilityType.Visible || !e.gameObject.activeInHierarchy)
			{
				return false;
			}
		}
		return true;
	}

	protected static Size RectOffsetToSize(RectOffset offset)
	{
		return new Size(offset.left + offset.right, offset.top + offset.bottom);
	}

	/// <summary>
	/// Shears the vertices: x moves by y times skew.x and y by x times skew.y.
	/// </summary>
	protected static void SkewVertices(Vector2 skew, List<Vector3> vertices)
	{
		for (int i = 0; i < vertices.Count; i++)
		{
			Vector3 v = vertices[i];
			vertices[i] = new Vector3(v.x + v.y * skew.x, v.y + v.x * skew.y, v.z);
		}
	}

	protected void OnCastShadowsChanged(bool castShadows)
	{
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		if (meshRenderer)
		{
			meshRenderer.castShadows = castShadows;
		}
	}

	protected void OnReceiveShadowsChanged(bool receiveShadows)
	{
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		if (meshRenderer)
		{
			meshRenderer.receiveShadows = receiveShadows;
		}
	}

	#endregion
}
