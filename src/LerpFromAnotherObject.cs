/*
 * Moves this object from the start object's position toward the target's position, using the red
 * curve at the sibling TimeModifier's local time as the blend factor. Both positions are read once
 * in OnEnable, so later movement of either object is not followed.
 */
using UnityEngine;

public class LerpFromAnotherObject : MonoBehaviour {
	public AnimationCurve red;
	public AnimationCurve green;
	public AnimationCurve blue;
	public AnimationCurve alpha;

	public GameObject Target;
	public GameObject StartPosition;

	private Vector3 initialRot;
	private Vector3 initialPos;
	private Vector3 destinationPos;
	private float threadTime;
	TimeModifier timeMod;
	// Use this for initialization
	void OnEnable () {
		timeMod = GetComponent<TimeModifier>();

		
		if (Target != null)
		{
			initialPos = StartPosition.transform.position;			
		}
		destinationPos = Target.transform.position;
		transform.position = StartPosition.transform.position;
	}
	
	// Update is called once per frame
	void Update () {
		lerpObject();
	}

	void lerpObject()

	{
		threadTime = timeMod.LocalTime;
		Vector4 col = new Vector4(0, 0, 0, 0);
				
		col.x = red.Evaluate(threadTime);
		float col_4 = col.x;
		
		// A curve value of 0 keeps the start position and 1 reaches the destination; Vector3.Lerp
		// clamps values outside 0..1.
		transform.position = Vector3.Lerp(initialPos, destinationPos, col_4);
	
	}
}
