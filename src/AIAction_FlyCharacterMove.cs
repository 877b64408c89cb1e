using UnityEngine;

/// <summary>
/// Moves a flying enemy straight through the air to its stand position, turning towards it, and
/// reports each arrival to the brain so the path actions pick the next point.
/// </summary>
public class AIAction_FlyCharacterMove : AIAction
{
	public float flySpeed = 6f;

	/// <summary>
	/// Turn rate passed to CharController.RotateTowardsDest.
	/// </summary>
	public float turnRate = 4f;

	public float closeProximity = 0.5f;

	protected float distanceToTarget = -1f;

	private bool locationReached;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		locationReached = false;
	}

	protected override int EvaluateWeight()
	{
		if (ownerBrain.isDead())
		{
			return 0;
		}

		return (int)ActionWeights.BACKGROUND;
	}

	public override void BrainAwakeUpdate()
	{
		ownerBrain.SetRender(true);

		if (ownerBrain.isDead())
		{
			return;
		}

		Transform ownerTransform = ownerBrain.ownerObject.transform;
		Vector3 offset = ownerBrain.vStandPos - ownerTransform.position;
		distanceToTarget = offset.magnitude;

		if (distanceToTarget <= closeProximity)
		{
			if (!locationReached)
			{
				locationReached = true;
				ownerBrain.Message_LocationReached();
			}
			return;
		}

		locationReached = false;
		float step = Mathf.Min(flySpeed * Time.deltaTime, distanceToTarget);
		ownerTransform.position += offset / distanceToTarget * step;
		TurnTowardsTarget();
	}

	protected virtual void TurnTowardsTarget()
	{
		float angle;
		ownerBrain.ownerChar.RotateTowardsDest(turnRate * Time.deltaTime, ownerBrain.vStandPos, out angle);
	}

	public override string ActionName()
	{
		return "AIAction_FlyCharacterMove";
	}

	public override string ActionTokenName()
	{
		return "flymove";
	}

	public override string ActionStatus()
	{
		return base.ActionStatus() + string.Format(" {0:0.00}m", distanceToTarget);
	}
}
