using UnityEngine;

public class PhysicsObject : MonoBehaviour
{
	public const float maxIdleTimeSecs = 3f;
	
	float idleTime;
	float startY;

	void Awake()
	{
		startY = transform.localPosition.y;
	}
	
	// Update is called once per frame
	void Update ()
	{
		float velocity = this.GetComponent<Rigidbody>().velocity.sqrMagnitude;
		// Idle while squared speed is under 0.1 (speed about 0.32) or it has fallen below local y
		// -1.
		if(velocity < 0.1f || transform.localPosition.y < -1f)
		{
			idleTime += Time.deltaTime;
			if(idleTime >= maxIdleTimeSecs)
			{
				NewPosition();
			}
		}
		else
		{
			// Any faster movement restarts the idle count.
			idleTime = 0f;
		}
	}

	void NewPosition()
	{
		Vector3 pos = Random.insideUnitSphere * 4.75f;
		// Keeps the horizontal scatter within radius 4.75, restoring the height recorded in Awake.
		pos.y = startY;
		transform.localPosition = pos;
		transform.localEulerAngles = Random.insideUnitSphere * 180f;
		idleTime = 0f;
	}
}
