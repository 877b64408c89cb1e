using UnityEngine;

/// <summary>
/// An object of the 3D scene that a tap can pick (found through its collider by UIGame). A
/// selectable that CanInvoke is invoked by the tap; the base can not.
/// </summary>
public class UISelectable : MonoBehaviour
{
	public virtual bool CanInvoke()
	{
		return false;
	}

	/// <summary>
	/// What a tap does; the base does nothing, as it can not be invoked.
	/// </summary>
	public virtual void Invoke()
	{
	}
}
