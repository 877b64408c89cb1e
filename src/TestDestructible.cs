using UnityEngine;

public class TestDestructible : MonoBehaviour {
	
#if UNITY_EDITOR
	/// <summary>
	/// Call OnDestroyed for this object
	/// </summary>
	void Update () 
	{
		if ( Input.GetKeyUp(KeyCode.X) )
		{
			LTEvent evt = new LTEvent((int)GameEvents.DESTRUCTIBLE_MODEL_DESTROYED,12345);
			Destructible destruct = GetComponentInChildren<Destructible>();
			destruct.requestingCardID = MonoSingletonAuto<LTActivePlayer>.Instance.GetComponentInChildren<Destructible>().EntityID;
			destruct.BroadcastMessage("OnDestroyed", evt,SendMessageOptions.DontRequireReceiver);
		}
		else
			if ( Input.GetKeyUp(KeyCode.V) )
		{
			MonoBehaviour.print("in restored");
			LTEvent evt = new LTEvent((int)GameEvents.DESTRUCTIBLE_MODEL_RESTORED,12345);
			BroadcastMessage("OnRestored", evt,SendMessageOptions.DontRequireReceiver);
		}
	}
#endif
}
