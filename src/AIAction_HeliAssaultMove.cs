using UnityEngine;

/// <summary>
/// Flies an assault helicopter between its path points like a flying character, but it keeps its
/// nose on the player and banks into its sideways movement.
/// </summary>
public class AIAction_HeliAssaultMove : AIAction_FlyCharacterMove
{
	/// <summary>
	/// Roll in degrees at full sideways speed.
	/// </summary>
	public float maxBank = 20f;

	private Vector3 vPreviousPosition;

	private float bank;

	public override void InitialiseAction()
	{
		base.InitialiseAction();
		vPreviousPosition = ownerBrain.ownerObject.transform.position;
		bank = 0f;
	}

	protected override void TurnTowardsTarget()
	{
		Transform ownerTransform = ownerBrain.ownerObject.transform;
		Vector3 facePos = (AIBrainManager.mainPlayer != null) ? AIBrainManager.vPlayerPos_Base : ownerBrain.vStandPos;
		float angle;
		ownerBrain.ownerChar.RotateTowardsDest(turnRate * Time.deltaTime, facePos, out angle);

		// Sideways speed as a share of the fly speed sets the bank, leaning into the move.
		Vector3 velocity = (Time.deltaTime > 0f) ? (ownerTransform.position - vPreviousPosition) / Time.deltaTime : Vector3.zero;
		vPreviousPosition = ownerTransform.position;
		float sideways = (flySpeed > 0f) ? Vector3.Dot(velocity, ownerTransform.right) / flySpeed : 0f;
		bank = Mathf.Lerp(bank, -Mathf.Clamp(sideways, -1f, 1f) * maxBank, 0.1f);

		Vector3 euler = ownerTransform.rotation.eulerAngles;
		ownerTransform.rotation = Quaternion.Euler(0f, euler.y, bank);
	}

	public override string ActionName()
	{
		return "AIAction_HeliAssaultMove";
	}

	public override string ActionTokenName()
	{
		return "helimove";
	}
}
