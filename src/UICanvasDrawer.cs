using UnityEngine;

/// <summary>
/// Shows a copy of a UI prefab over an object of the 3D scene: the copy (DrawableElement) lives on
/// a screen-wide canvas shared by all drawers and follows the screen position of the object's
/// position plus Offset, seen through the 3D camera. It is hidden while that point is behind the
/// camera, and goes when the drawer goes.
/// </summary>
public sealed class UICanvasDrawer : MonoBehaviour
{
	static UICanvas sharedCanvas;

	UIElement prefab;
	UIElement drawableElement;
	Vector3 offset;

	/// <summary>
	/// The world-space offset from the object's position to the point the element is drawn at.
	/// </summary>
	public Vector3 Offset
	{
		get { return offset; }
		set { offset = value; }
	}

	/// <summary>
	/// Setting the prefab replaces the drawn element with a new copy of it.
	/// </summary>
	public UIElement Prefab
	{
		get { return prefab; }
		set
		{
			prefab = value;
			DestroyDrawable();
			if (prefab != null)
			{
				GameObject copy = Object.Instantiate(prefab.gameObject);
				drawableElement = copy.GetComponent<UIElement>();
				// A copy of the drawer's own object carries a copy of the drawer; it draws nothing.
				UICanvasDrawer copiedDrawer = copy.GetComponent<UICanvasDrawer>();
				if (copiedDrawer != null)
				{
					Object.Destroy(copiedDrawer);
				}
				SharedCanvas().AddChild(drawableElement);
				Follow();
			}
		}
	}

	public UIElement DrawableElement
	{
		get { return drawableElement; }
	}

	/// <summary>
	/// Removes the drawn element and this drawer.
	/// </summary>
	public void Destroy()
	{
		DestroyDrawable();
		Object.Destroy(this);
	}

	void DestroyDrawable()
	{
		if (drawableElement != null)
		{
			Object.Destroy(drawableElement.gameObject);
			drawableElement = null;
		}
	}

	void OnDestroy()
	{
		DestroyDrawable();
	}

	void LateUpdate()
	{
		Follow();
	}

	/// <summary>
	/// Puts the drawn element's pivot on the screen position of the followed point.
	/// </summary>
	void Follow()
	{
		if (drawableElement == null)
		{
			return;
		}
		Camera camera = MonoSingleton<UIGame>.ValidInstance() ? MonoSingleton<UIGame>.Instance.Camera3D : Camera.main;
		UIRoot root = SharedCanvas().Root;
		if (camera == null || root == null)
		{
			return;
		}
		Vector3 screen = camera.WorldToScreenPoint(transform.position + offset);
		if (screen.z < 0f)
		{
			drawableElement.Visibility = UIElement.VisibilityType.Hidden;
			return;
		}
		drawableElement.Visibility = UIElement.VisibilityType.Visible;
		drawableElement.Offset = root.ScreenToRoot(new Vector2(screen.x, screen.y)) - drawableElement.PivotOffset();
	}

	/// <summary>
	/// The canvas all drawers draw on, under a root of its own, made on first use.
	/// </summary>
	static UICanvas SharedCanvas()
	{
		if (sharedCanvas == null)
		{
			GameObject rootObject = new GameObject("UICanvasDrawer Root");
			Object.DontDestroyOnLoad(rootObject);
			rootObject.AddComponent<UIRoot>();
			GameObject canvasObject = new GameObject("UICanvasDrawer Canvas");
			canvasObject.transform.SetParent(rootObject.transform, false);
			sharedCanvas = canvasObject.AddComponent<UICanvas>();
		}
		return sharedCanvas;
	}
}
