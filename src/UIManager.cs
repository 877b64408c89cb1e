using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the UI each frame: turns the touch or mouse input into press, leave and release events on
/// the controls of the active UIRoots (and drags on scroll viewers; a press on no control goes to
/// the world behind the UI as OnClick and OnRelease messages), and at the end of the frame
/// lays out and redraws the element trees that were invalidated. Also holds the UI definition
/// (SD or HD) and the clip polygon of the element being drawn.
/// </summary>
public sealed class UIManager : MonoSingletonAuto<UIManager>
{
	/// <summary>
	/// The definition levels by their atlas LOD names.
	/// </summary>
	public static class DefinitionLevel
	{
		public const UIDefinition LOD_SD = UIDefinition.SD;
	}

	/// <summary>
	/// While false, input reaches no control.
	/// </summary>
	public static bool ProcessControlEvents = true;

	static bool definitionChosen;
	static UIDefinition definition;
	static Vector2[] clipPolygon;
	static List<UIElement> dirtyRoots = new List<UIElement>();
	static bool managerEnsured;

	/// <summary>
	/// Pixels a press may travel before a scroll viewer under it takes over as a drag.
	/// </summary>
	static readonly float dragThreshold = 8f;

	// The pointer as seen last frame, and what the current press went to.
	bool pointerDown;
	Vector2 pointerStart;
	Vector2 pointerLast;
	UIRoot pressedRoot;
	UIControl pressedControl;
	Rect pressedRect;
	UIScrollViewer pressedScroller;
	bool dragging;
	bool worldPressed;

	/// <summary>
	/// HD when the screen's shorter side is above 768 pixels, else SD; chosen once.
	/// </summary>
	public static UIDefinition Definition
	{
		get
		{
			if (!definitionChosen)
			{
				definition = Mathf.Min(Screen.width, Screen.height) > 768 ? UIDefinition.HD : UIDefinition.SD;
				definitionChosen = true;
			}
			return definition;
		}
	}

	/// <summary>
	/// Pixels per layout unit: 2 for HD, 1 for SD.
	/// </summary>
	public static float DefinitionScalar
	{
		get { return Definition == UIDefinition.HD ? 2f : 1f; }
	}

	/// <summary>
	/// The clip polygon (root space, pixels, y down) of the clipping ancestor of the element whose
	/// mesh is being built, or null.
	/// </summary>
	public static Vector2[] GetClipPolygon()
	{
		return clipPolygon;
	}

	internal static void SetClipPolygon(Vector2[] polygon)
	{
		clipPolygon = polygon;
	}

	/// <summary>
	/// True while a press on some root's control or scroll viewer is in progress.
	/// </summary>
	public bool HasInputControl()
	{
		foreach (UIRoot root in UIRoot.ActiveRoots())
		{
			if (root.InputControl != null)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Queues a top-level element for layout at the end of the frame.
	/// </summary>
	internal static void RegisterLayoutRoot(UIElement top)
	{
		if (!dirtyRoots.Contains(top))
		{
			dirtyRoots.Add(top);
		}
		if (!managerEnsured && Application.isPlaying)
		{
			managerEnsured = true;
			Create();
		}
	}

	internal static void ForgetLayoutRoot(UIElement element)
	{
		dirtyRoots.Remove(element);
	}

	private void Update()
	{
		if (!ProcessControlEvents)
		{
			return;
		}

		bool down;
		Vector2 position;
		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			down = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
			position = touch.position;
		}
		else
		{
			down = Input.GetMouseButton(0);
			position = Input.mousePosition;
		}

		if (down && !pointerDown)
		{
			Press(position);
		}
		else if (down && pointerDown)
		{
			Move(position);
		}
		else if (!down && pointerDown)
		{
			Release();
		}
		pointerDown = down;
		if (down)
		{
			pointerLast = position;
		}
	}

	private void LateUpdate()
	{
		// Layout can invalidate further trees, which then wait for the next frame.
		UIElement[] roots = dirtyRoots.ToArray();
		dirtyRoots.Clear();
		foreach (UIElement top in roots)
		{
			if (top == null)
			{
				continue;
			}
			if (top.gameObject.activeInHierarchy && top.Parent == null)
			{
				top.UpdateLayout();
			}
			else if (top.Parent == null)
			{
				dirtyRoots.Add(top);
			}
		}
	}

	void Press(Vector2 screenPosition)
	{
		pressedRoot = null;
		pressedControl = null;
		pressedScroller = null;
		dragging = false;
		pointerStart = screenPosition;

		int bestDepth = int.MinValue;
		foreach (UIRoot root in InputRoots())
		{
			Vector2 point = root.ScreenToRoot(screenPosition);
			int depth;
			UIControl control = root.FindControlAt(point, out depth);
			if (control != null && (pressedControl == null || depth >= bestDepth))
			{
				bestDepth = depth;
				pressedControl = control;
				pressedRoot = root;
			}
		}
		foreach (UIRoot root in InputRoots())
		{
			if (pressedRoot != null && root != pressedRoot)
			{
				continue;
			}
			UIScrollViewer scroller = root.FindScrollViewerAt(root.ScreenToRoot(screenPosition), pressedControl);
			if (scroller != null)
			{
				pressedScroller = scroller;
				pressedRoot = root;
				break;
			}
		}

		if (pressedRoot == null)
		{
			// A press on no control goes to the world behind the UI (the base and map views).
			worldPressed = true;
			SendToWorld("OnClick", screenPosition);
			return;
		}
		if (pressedControl != null)
		{
			pressedRoot.InputControl = pressedControl;
			pressedRect = pressedControl.CalculateRenderRect();
			pressedControl.OnInputBegin(pressedRoot.ScreenToRoot(screenPosition));
		}
		else
		{
			pressedRoot.InputControl = pressedScroller;
		}
	}

	void Move(Vector2 screenPosition)
	{
		if (pressedRoot == null || pressedRoot.InputControl == null)
		{
			return;
		}
		Vector2 point = pressedRoot.ScreenToRoot(screenPosition);
		if (!dragging && pressedScroller != null && (screenPosition - pointerStart).magnitude > dragThreshold * DefinitionScalar)
		{
			dragging = true;
			if (pressedControl != null && pressedRoot.InputControl == pressedControl)
			{
				pressedControl.OnInputMove(point, false);
			}
			pressedRoot.InputControl = pressedScroller;
			pressedScroller.BeginDrag();
		}
		if (dragging)
		{
			Vector2 last = pressedRoot.ScreenToRoot(pointerLast);
			pressedScroller.Drag(point - last);
		}
		else if (pressedControl != null && pressedRoot.InputControl == pressedControl)
		{
			pressedControl.OnInputMove(point, pressedControl.HitTest(point, pressedRect));
		}
	}

	void Release()
	{
		if (worldPressed)
		{
			worldPressed = false;
			SendToWorld("OnRelease", pointerLast);
		}
		if (pressedRoot != null && pressedRoot.InputControl != null)
		{
			if (dragging)
			{
				pressedScroller.EndDrag();
			}
			else if (pressedControl != null && pressedRoot.InputControl == pressedControl)
			{
				Vector2 point = pressedRoot.ScreenToRoot(pointerLast);
				pressedControl.OnInputEnd(point, pressedControl.HitTest(point, pressedRect));
			}
			pressedRoot.InputControl = null;
		}
		pressedRoot = null;
		pressedControl = null;
		pressedScroller = null;
		dragging = false;
	}

	/// <summary>
	/// Sends the message with the screen position to the behaviours of the active objects.
	/// </summary>
	static void SendToWorld(string message, Vector2 screenPosition)
	{
		HashSet<GameObject> sent = new HashSet<GameObject>();
		foreach (MonoBehaviour behaviour in FindObjectsOfType<MonoBehaviour>())
		{
			if (sent.Add(behaviour.gameObject))
			{
				behaviour.gameObject.SendMessage(message, screenPosition, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// The roots that may take input: the modal ones when any is active, else every active root.
	/// </summary>
	static List<UIRoot> InputRoots()
	{
		List<UIRoot> roots = UIRoot.ActiveRoots();
		if (roots.Exists(x => x.Modal))
		{
			roots.RemoveAll(x => !x.Modal);
		}
		return roots;
	}
}
