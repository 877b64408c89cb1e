using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The top of a UI tree drawn by one camera. It is laid out over the screen, limited to MinWidth
/// layout units (a narrower screen scales the layout down), and takes input through UIManager.
/// A modal root, while active, is the only kind of root that gets input.
/// </summary>
public class UIRoot : UIDecorator
{
	[SerializeField] protected bool modal;
	[SerializeField] protected float minWidth;
	[SerializeField] protected Camera cameraUI;

	static List<UIRoot> roots = new List<UIRoot>();

	UIElement inputControl;

	public bool Modal
	{
		get { return modal; }
		set
		{
			if (modal != value)
			{
				modal = value;
				NotifyPropertyChanged("Modal");
			}
		}
	}

	public float MinWidth
	{
		get { return minWidth; }
		set
		{
			if (minWidth != value)
			{
				minWidth = value;
				NotifyPropertyChanged("Width");
			}
		}
	}

	public Camera CameraUI
	{
		get { return cameraUI; }
		set { cameraUI = value; }
	}

	/// <summary>
	/// The wrapped top element of the tree.
	/// </summary>
	public UIElement Child
	{
		get { return child; }
	}

	/// <summary>
	/// The control or scroll viewer that holds the press in progress, or null.
	/// </summary>
	public UIElement InputControl
	{
		get { return inputControl; }
		internal set { inputControl = value; }
	}

	/// <summary>
	/// The layer of the root's object; setting it sets every object of the tree.
	/// </summary>
	public int Layer
	{
		get { return gameObject.layer; }
		set { SetLayer(transform, value); }
	}

	static void SetLayer(Transform t, int layer)
	{
		t.gameObject.layer = layer;
		for (int i = 0; i < t.childCount; i++)
		{
			SetLayer(t.GetChild(i), layer);
		}
	}

	/// <summary>
	/// True while any active root is modal.
	/// </summary>
	public static bool IsModalActive()
	{
		return ActiveRoots().Exists(x => x.modal);
	}

	internal static List<UIRoot> ActiveRoots()
	{
		roots.RemoveAll(x => x == null);
		return roots.FindAll(x => x.isActiveAndEnabled);
	}

	protected override void OnEnable()
	{
		if (!roots.Contains(this))
		{
			roots.Add(this);
		}
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		ClearInput();
		roots.Remove(this);
		base.OnDisable();
	}

	/// <summary>
	/// Shows the root; with forceUpdate it is laid out at once.
	/// </summary>
	public void Activate(bool forceUpdate)
	{
		gameObject.SetActive(true);
		Invalidate(InvalidateFlags.UpdateAll);
		if (forceUpdate)
		{
			ForceUpdate();
		}
	}

	/// <summary>
	/// Hides the root, dropping any press in progress. The root is hidden at once whichever way
	/// it is asked, so a root already hidden is left as it is.
	/// </summary>
	public void Deactivate(bool forceImmediate, bool skipIfAlreadyBeingCloaked)
	{
		if (skipIfAlreadyBeingCloaked && !gameObject.activeSelf)
		{
			return;
		}
		ClearInput();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Drops the press in progress without raising any event.
	/// </summary>
	public void ClearInput()
	{
		UIControl control = inputControl as UIControl;
		if (control != null)
		{
			control.OnInputCancel();
		}
		UIScrollViewer scroller = inputControl as UIScrollViewer;
		if (scroller != null)
		{
			scroller.EndDrag();
		}
		inputControl = null;
	}

	/// <summary>
	/// The size in pixels the layout covers for a screen of width by height pixels: the screen
	/// itself, or wider, keeping the aspect, when the screen is under MinWidth layout units.
	/// </summary>
	public Size LimitSize(float width, float height)
	{
		float scalar = UIManager.DefinitionScalar;
		if (minWidth > 0f && width > 0f && width < minWidth * scalar)
		{
			float scale = minWidth * scalar / width;
			return new Size(width * scale, height * scale);
		}
		return new Size(width, height);
	}

	/// <summary>
	/// A screen position (pixels, y up from the bottom) in this root's layout space.
	/// </summary>
	internal Vector2 ScreenToRoot(Vector2 screenPosition)
	{
		Size size = LimitSize(Screen.width, Screen.height);
		float scale = Screen.width > 0 ? size.width / Screen.width : 1f;
		return new Vector2(screenPosition.x * scale, (Screen.height - screenPosition.y) * scale);
	}

	protected override Rect LayoutRootRect()
	{
		Size size = LimitSize(Screen.width, Screen.height);
		width = size.width / UIManager.DefinitionScalar;
		height = size.height / UIManager.DefinitionScalar;
		return new Rect(0f, 0f, size.width, size.height);
	}

	/// <summary>
	/// The front-most control that takes input at point; depth is its summed ZIndex.
	/// </summary>
	internal UIControl FindControlAt(Vector2 point, out int depth)
	{
		UIControl best = null;
		int bestDepth = int.MinValue;
		FindControlAt(this, point, zIndex, ref best, ref bestDepth);
		depth = bestDepth;
		return best;
	}

	static void FindControlAt(UIElement element, Vector2 point, int depth, ref UIControl best, ref int bestDepth)
	{
		if (!element.gameObject.activeInHierarchy || element.Visibility != VisibilityType.Visible)
		{
			return;
		}
		UIControl control = element as UIControl;
		if (control != null && depth >= bestDepth && control.HitTest(point))
		{
			best = control;
			bestDepth = depth;
		}
		foreach (UIElement c in element.Children)
		{
			FindControlAt(c, point, depth + c.ZIndex, ref best, ref bestDepth);
		}
	}

	/// <summary>
	/// The scroll viewer that a drag starting at point moves: the nearest one above the pressed
	/// control, or else the front-most one under the point.
	/// </summary>
	internal UIScrollViewer FindScrollViewerAt(Vector2 point, UIControl pressed)
	{
		if (pressed != null)
		{
			for (UIElement e = pressed.Parent; e != null; e = e.Parent)
			{
				UIScrollViewer scroller = e as UIScrollViewer;
				if (scroller != null)
				{
					return scroller;
				}
			}
			return null;
		}
		foreach (UIScrollViewer scroller in GetComponentsInChildren<UIScrollViewer>())
		{
			if (scroller.GetIsVisibleInHierarchy() && UIControl.Contains(scroller.CalculateRenderRect(), point))
			{
				return scroller;
			}
		}
		return null;
	}
}
