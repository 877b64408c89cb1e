/*
 * Bobs an object vertically on a sine wave above a recorded base height, either in world space or
 * following its parent.
 */
using UnityEngine;

public class BounceMe : MonoBehaviour
{
	public Vector3 vstartPos = new Vector3(0f, 0f, 0f);
	public float bounceRate = 0.1f;
	public float bounceAmount = 2.0f;
	public bool relativeToParent = false;
	
	private float timer = 0;
	
	void Start()
	{
		SetupPositioning( this.transform.position );
		// A random phase from 0 to 1000 keeps several objects from bobbing in step.
		timer = Random.Range( 0f,1000f );
	}
	
	public void SetupPositioning( Vector3 pos)
	{
		if( relativeToParent && this.transform.parent != null )
		{
			// In relative mode the parent-to-object offset is stored, so later parent movement
			// carries the bob along.
			vstartPos = pos - this.transform.parent.position;
		}
		else
		{
			vstartPos = pos;
		}
	}
	
	void Update ()
	{
		// The timer gains bounceRate radians per second. At 0.1 one cycle takes about 62.8
		// seconds.
		timer += Time.deltaTime * bounceRate;
		// Sin+1 runs from 0 to 2, so the lift stays between 0 and twice bounceAmount, never below
		// the base. For an amount of 2 that is 0 to 4.
		float offset = ((Mathf.Sin( timer ) + 1.0f) * bounceAmount);

		Vector3 newPos;
		if( relativeToParent && this.transform.parent != null )
		{
			newPos = this.transform.parent.position + vstartPos;
			newPos.y += offset;
		}
		else
		{
			// World mode sets only y, leaving x and z free to be moved elsewhere.
			newPos = this.transform.position;
			newPos.y = vstartPos.y + offset;
		}

		this.transform.position = newPos;
	}
}
