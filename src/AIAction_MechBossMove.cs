/*
 * Drives a boss that spawns, then paces sideways around its spawn position using root-motion
 * strafe animation, pausing between legs and now and then roaring or taunting. When called outside
 * section play, EvaluateWeight eases the strafe to zero and fires a taunt after a countdown. While
 * spawndelay runs, it fires the spawn trigger and bids INTRO weight. BrainAwakeUpdate tracks the
 * start position while a spawn state plays, runs a one-off intro step, counts down the delay, then
 * hands off to UpdateMovement, which strafes toward vTargetPos and, on arrival, picks the next
 * target on the opposite side.
 */
using UnityEngine;


public class AIAction_MechBossMove : AIAction {

	/// <summary>
	/// Flipped by every GetNewTargetPos call, so successive targets alternate between the left and
	/// right of vStartPos.
	/// </summary>
	private bool goLeft = false;
	private float speed = 0f;
	private float currentStrafe = 0f;
	/// <summary>
	/// Set to -1, 0 or 1; currentStrafe is smoothed toward it and fed to the Strafe animator float,
	/// with strafeVel holding the SmoothDamp velocity.
	/// </summary>
	private float targetStrafe = 0f;
	private float strafeVel	= 0f;

	/// <summary>
	/// Arrivals left before the next taunt; DoTaunt re-rolls it.
	/// </summary>
	private int tauntCounter = 0;
	/// <summary>
	/// While non-negative, EvaluateWeight counts this down and bids INTRO. A value of 0 fires the
	/// spawn trigger on the first call, because it drops below zero at once.
	/// </summary>
	public float spawndelay = 0.0f;
	private bool runInitialTaunt =false;

	public bool spawnTaunt = false;

    private Vector3 vStartPos = Vector3.zero;
	private Vector3 vTargetPos = Vector3.zero;

	public float sideExtents = 4f;
	
	public float minDelay = 2f;
	public float maxDelay = 3f;
	private float delay = 2f;

	public int tauntMin = 3;
	public int tauntMax = 5;

	public bool turnPlayerControlOn = true;
	/// <summary>
	/// The first taunt after leaving section play comes 2 seconds later, and each one after that
	/// comes every 10 seconds.
	/// </summary>
	private float finalTauntTimer = 2f;

	public AIAction_MechBossMove()
		: base() {
		
	}
	
	private static int animState_Spawn = Animator.StringToHash("Base Layer.SPAWN");
	private static int animState_SpawnB = Animator.StringToHash("Base Layer.SPAWNFIRSTFRAME");
	
	protected static int animVAR_Strafe = Animator.StringToHash("Strafe");
	protected static int animVAR_Roar = Animator.StringToHash("Roar");
	protected static int animVAR_Taunt = Animator.StringToHash("Taunt");
	public static int animID_SpawnTrigger = Animator.StringToHash("SpawnTrigger");

	#region Setup/Simple Getters

	private void SetNewDelay(){
		delay = UnityEngine.Random.Range(minDelay, maxDelay);
	}

	private void GetNewTargetPos(){
		goLeft = !goLeft;

		// Example: with sideExtents 4, the target lies 1 to 4 units from vStartPos along the
		// owner's right or left axis, taken at the moment of the call.
		Vector3 vDir = goLeft ? -ownerBrain.transform.right : ownerBrain.transform.right;
		vTargetPos = vStartPos + (vDir) * UnityEngine.Random.Range(1f, sideExtents);
	}

	private void SetNewTauntCounter(){
		// The integer Random.Range excludes its maximum, so the defaults 3 and 5 give a counter of
		// 3 or 4.
		tauntCounter = UnityEngine.Random.Range(tauntMin, tauntMax);
	}

	#endregion

	public override void InitialiseAction() {
		base.InitialiseAction();
		SetNewDelay();

		SetNewTauntCounter();
		// Slow motion stays off until the intro delay in BrainAwakeUpdate expires.
		SquadController.Instance.SetSlowMoAllowed(false);
    }

    public override void LateInit() {
		
		ownerBrain.ownerAnim.applyRootMotion = true;

		// remove IK proxy because he can root motion now
		IKProxy ikProxy = ownerBrain.ownerAnim.GetComponent<IKProxy>();
		if (ikProxy != null) {
			UnityEngine.Object.Destroy(ikProxy);
		}
    }

	public override void PostWeaponAdd() {
		base.PostWeaponAdd();
		Helper.SetLayer(ownerBrain.gameObject, 18, true);
	}
	
	protected override int EvaluateWeight() {
		if (ownerBrain.isDead()) {
			return 0;
		}

		if (GunSquadGameController.Instance.GetMode() != GunSquadGameController.GameMode.SectionPlay){
			targetStrafe = 0f;
			UpdateStrafeAnim();
			ownerBrain.ownerAnim.SetFloat(animVAR_Strafe,currentStrafe);
			// start final taunt countdown
			
			if (finalTauntTimer > 0f){
				finalTauntTimer -= Time.deltaTime;
				if (finalTauntTimer <= 0f){
					finalTauntTimer = 10f;
					DoTaunt();
				}
			}
			return 0;
		}

		if (spawndelay >= 0.0f) {
			spawndelay -= Time.deltaTime;
			if (spawndelay <= 0.0f) {
				ownerBrain.ownerAnim.SetTrigger(AIAction_Intro.animID_SpawnTrigger);
				ownerBrain.SetRender(true);
			}
			return (int)ActionWeights.INTRO;
		}
		
		return (int)ActionWeights.BACKGROUND;
	}
	
	#region Update

	public override void BrainAwakeUpdate() {
		ownerBrain.ownerAnim.applyRootMotion = true;

		// While either spawn state plays, the start position follows the boss, damage is blocked
		// and the intro step is re-armed for when spawning ends.
		if (ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == animState_Spawn || ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == animState_SpawnB) {
			// track starting position during spawn
			vStartPos = ownerBrain.transform.position;

			GetNewTargetPos();
			ownerBrain.okToDamage = false;
			runInitialTaunt = false;
			return;
		}
			
		// do the intro taunt and get control back
		if (!runInitialTaunt){
			turnPlayerControlOn = true;
			Helper.SetLayer(ownerBrain.gameObject, 9, true);

			if(spawnTaunt) {
				SetNewDelay();
				DoTaunt();
			}
			delay = 0.25f;
			runInitialTaunt = true;
		}

		ownerBrain.okToDamage = true;
		 
		UpdateStrafeAnim();
		
		// In the first mode, expiry re-allows slow motion and clears the flag. In the other, the
		// strafe eases to zero and the boss holds still for the rolled pause between legs.
		if (delay > 0f) {
			if (turnPlayerControlOn) {
				delay -= Time.deltaTime;
				if (delay <= 0f) {
					SquadController.Instance.SetSlowMoAllowed(true);
					turnPlayerControlOn = false;
				}
				return; }

			targetStrafe = 0f;
			delay -= Time.deltaTime;
			return;
		}
		
		UpdateMovement();
	}
	
	private void UpdateStrafeAnim() {
		currentStrafe = Mathf.SmoothDamp(currentStrafe, targetStrafe, ref strafeVel, 0.15f);
		ownerBrain.ownerAnim.SetFloat(animVAR_Strafe, currentStrafe);
	}

	private void UpdateMovement() {
		
		// The target's local x gives its side relative to the character: positive means it lies to
		// the right.
		Vector3 vLocalTarget = ownerBrain.ownerChar.transform.InverseTransformPoint(vTargetPos);
		float deadZone = 0.1f;
		
		// strafe towards the target pos until it is roughly in front of us
		if (vLocalTarget.x > deadZone) {
			targetStrafe = 1f;
		} else if (vLocalTarget.x < -deadZone) {
			targetStrafe = -1f;
		} else {
			targetStrafe = 0f;
			Fabric.EventManager.Instance.PostEvent("Mech/FS_End_Strafe");
			SetNewDelay();
			GetNewTargetPos();
			
			// With a counter of 3, the fourth arrival taunts and re-rolls the counter.
			if (tauntCounter > 0) {
				tauntCounter--;
			} else {
				DoTaunt();
			}
		}		
	}

	private void DoTaunt(){

		if (UnityEngine.Random.Range(0, 100) < 50) {
			ownerBrain.ownerAnim.SetTrigger(animVAR_Roar);
        } else {
			ownerBrain.ownerAnim.SetTrigger(animVAR_Taunt);
		}
		SetNewTauntCounter();
	}

	#endregion

	public override void OnAnimEvent_AIBrainHandler(string function) {
		// Animation events are handled only while strafing. "shake" shakes the camera, and any
		// other name is posted as an audio event on the boss object.
		if(targetStrafe != 0f ) {
			if(function == "shake") {
				CameraManager.SetShake(0.5f, 5f);
				return;
			}else {
				if(ownerBrain && ownerBrain.gameObject) {
				Fabric.EventManager.Instance.PostEvent(function, ownerBrain.gameObject);
				}
			}
		}

	}

	public override string ActionName() {
		return "AIAction_MechBossMove";
	}
	
	public override string ActionTokenName() {
		return "mechbossmove";
	}
	
	
	public override string ActionStatus() {
		return base.ActionStatus();
	}
}
