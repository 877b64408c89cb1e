/*
 * Flies an object around a list of waypoint transforms. Each frame it turns its yaw toward the
 * current node at a capped rate, moves forward along its flattened facing while climbing or
 * descending toward the node, and tilts with bank and pitch eased from how much turn remains. Once
 * within pathNodeProximity of the node, it picks the next one, either in order with wrap-around or
 * at random. Start places the object on a starting node and then targets the next.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPathFollower : MonoBehaviour
{
	public enum PathFollowMethod
	{
		LoopPath = 0,
		RandomPath,
	}

	public List<Transform>	PathList = new List<Transform>();

	/// <summary>
	/// Always brought back into 0 to maxPathNodes - 1 by the modulo in SetNextNodeIndex.
	/// </summary>
	int	pathNodeIndex = 0;
	
	/// <summary>
	/// Taken from PathList in Start only, so nodes added later are not visited.
	/// </summary>
	int	maxPathNodes = 0;

	public PathFollowMethod	moveMode = PathFollowMethod.LoopPath;

	public float speed = 10f;
	public float upDownSpeed = 10f;
	/// <summary>
	/// Degrees of yaw per second.
	/// </summary>
	public float turnRate = 1f;
	
	public float pitchMax = 20f;
	float pitchCurrent = 0f;
	/// <summary>
	/// Degrees of remaining turn at which pitch and bank reach their limits.
	/// </summary>
	public float pitchMaxAt = 3f;
	public float pitchInterp = 0.05f;

	public float bankMax = 20f;
	float bankCurrent = 0f;
	public float bankMaxAt = 3f;
	public float bankInterp = 0.05f;

	public float pathNodeProximity = 5f;

	public Vector3 currentVelocity = Vector3.zero;
	public float velocityLerp = 0.1f;

	public bool startAtRandomNode = true;

	Vector3 vDeltaToTarget = Vector3.zero;

	void Start()
	{
		maxPathNodes = PathList.Count;
		
		if(startAtRandomNode)
		{
			pathNodeIndex = Random.Range(0, maxPathNodes);
		}
		else
		{
			pathNodeIndex = 0;
		}
		// Snaps onto the start node and aims at the next, so the first leg begins on the path.
		transform.position = PathList[pathNodeIndex].position;
		
		SetNextNodeIndex();
	}
	
	void Update()
    {
		// Worked out before the target switch, so on the frame a node is reached the object still
		// steers toward that node.
		vDeltaToTarget = PathList[pathNodeIndex].position - transform.position;

		UpdatePathTarget();

        UpdateTurn();

        UpdateMove();

        UpdatePitch();
        
        UpdateBanking();
	}

    void UpdatePathTarget()
    {
		// Compares squared lengths to avoid a square root.
		if(vDeltaToTarget.sqrMagnitude < pathNodeProximity * pathNodeProximity)
		{
			SetNextNodeIndex();
		}
	}

    void UpdateTurn()
    {
        Vector3 vInstanceDeltaToTarget = vDeltaToTarget;
        vInstanceDeltaToTarget.y = 0;
        float distSqr = vInstanceDeltaToTarget.magnitude;

        float targetAngle = Mathf.Atan2(vInstanceDeltaToTarget.x, vInstanceDeltaToTarget.z) * Mathf.Rad2Deg;

        // rot is currentRot (0 to 360) to targetAngle (-180 to 180)
        float currYRot = transform.rotation.eulerAngles.y;
        // Wraps the difference into -180 to 180: a target of -170 against a current 170 gives
        // -340, which becomes +20, a short turn instead of a long one.
        float requiredRot = targetAngle - currYRot;
        if(requiredRot > 180)
        {
            requiredRot -= 360;
        }
        else if (requiredRot < -180)
        {
            requiredRot += 360;
        }

        // With turnRate 90 and a 0.02 s frame, at most 1.8 degrees are turned this frame.
        float rotToApply = Mathf.Clamp(requiredRot, -turnRate * Time.deltaTime, turnRate * Time.deltaTime);
        currYRot += rotToApply;
        Quaternion turnRot = Quaternion.Euler(0, currYRot, 0);

		// A remaining turn of 1.5 degrees with bankMaxAt 3 gives 0.5, so the target is half of
		// bankMax.
		float dangerBankPercentage = Mathf.Clamp(requiredRot / bankMaxAt, -1f, 1f);
		float bankTarget = dangerBankPercentage * bankMax;

		bankCurrent = Mathf.Lerp (bankCurrent, bankTarget, bankInterp);
		Quaternion bankRotate = Quaternion.Euler (0.0f, 0.0f, bankCurrent);

		float dangerPitchPercentage = Mathf.Abs(Mathf.Clamp(requiredRot / pitchMaxAt, -1f, 1f));
		// Pitch is largest when facing the node (no turn left gives full pitchMax) and drops to
		// zero once the remaining turn reaches pitchMaxAt.
		float pitchTarget = (1.0f - dangerPitchPercentage) * pitchMax;

		pitchCurrent = Mathf.Lerp (pitchCurrent, pitchTarget, pitchInterp);
		Quaternion pitchRotate = Quaternion.Euler (pitchCurrent, 0.0f, 0.0f);

		// Yaw is applied first, then pitch and bank in that turned frame.
		transform.rotation = (turnRot * pitchRotate * bankRotate);
	}
	
    void UpdateMove()
    {
        Vector3 vTargetDir = vDeltaToTarget;
        vTargetDir.Normalize();
        
        // Flattened so that horizontal speed does not shrink with pitch.
        Vector3 vFlatFacingDir = transform.forward;
        vFlatFacingDir.y = 0;
        vFlatFacingDir.Normalize();

        Vector3 finalVelocity = vFlatFacingDir * speed * Time.deltaTime;
        // Vertical speed follows the direction to the node, so the object climbs or dives toward
        // the node's height.
        finalVelocity.y = vTargetDir.y * upDownSpeed * Time.deltaTime;

        // The blended value is already a per-frame step, and the fixed blend factor per frame
        // makes the easing depend on frame rate.
        currentVelocity = Vector3.Lerp(currentVelocity, finalVelocity, velocityLerp);

        transform.position = transform.position + currentVelocity;
	}
	
    void UpdatePitch()
    {
	}
	
	void UpdateBanking()
	{
	}
	
    void SetNextNodeIndex()
    {
        if(moveMode == PathFollowMethod.RandomPath)
        {
            pathNodeIndex = Random.Range(0, maxPathNodes);
        }
        else
        {
			pathNodeIndex++;
		}
		// Wraps the index to the first node after the last; in random mode, the same node can be
		// chosen again.
		pathNodeIndex = pathNodeIndex % maxPathNodes;
	}
}
