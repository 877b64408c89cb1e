using UnityEngine;

/// <summary>
/// A part of an action scene that completes (a spawner, a counter, a race, a child scene): when
/// it completes it tells the nearest action scene above it, which moves on or completes in turn.
/// </summary>
public class ActionElement : MonoBehaviour
{
	protected bool complete = false;
	private bool elementEnabled = true;

	public bool Complete
	{
		get { return complete; }
	}

	/// <summary>
	/// Whether the element may act (a spawner uses it to spawn once until it is enabled again).
	/// </summary>
	public bool ElementEnabled
	{
		get { return elementEnabled; }
		set { elementEnabled = value; }
	}

	protected virtual void Awake()
	{
	}

	/// <summary>
	/// Completes the action element on the object, if it has one that is not complete yet.
	/// </summary>
	public static void OnElementComplete(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}

		ActionElement element = obj.GetComponent<ActionElement>();
		if (element != null && !element.complete)
		{
			element.OnComplete();
		}
	}

	protected virtual void OnComplete()
	{
		complete = true;

		ActionScene parentScene = ParentScene();
		if (parentScene != null)
		{
			parentScene.OnChildElementComplete();
		}
	}

	/// <summary>
	/// The nearest action scene above this element, not counting the element itself.
	/// </summary>
	protected ActionScene ParentScene()
	{
		for (Transform t = transform.parent; t != null; t = t.parent)
		{
			ActionScene scene = t.GetComponent<ActionScene>();
			if (scene != null)
			{
				return scene;
			}
		}
		return null;
	}
}
