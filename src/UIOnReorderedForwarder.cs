using UnityEngine;

// this class is a master hack of a quick cover to deal with a generic delegate issue when binding event to a subroutine in a C# script
// it will forward OnReordered messages to a specific target for processing
public class UIOnReorderedForwarder : MonoBehaviour
{
	public GameObject target;
	
	/// <summary>
	/// Passes OnReordered on to the target. DontRequireReceiver keeps a target with no handler from
	/// logging an error.
	/// </summary>
	private void OnReordered()
	{
		if(target) {
			target.SendMessage("OnReordered", SendMessageOptions.DontRequireReceiver);
		}
	}
}
