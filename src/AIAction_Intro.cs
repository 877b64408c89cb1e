/*
 * Plays an enemy's spawn animation and holds the brain on it until it finishes. PostWeaponAdd
 * hides the model and tries to place the character. BrainActiveUpdate repeats that placement
 * attempt until layer 0 reaches SpawnAnim, keeps the model rendered and allows shooting only while
 * on screen. EvaluateWeight keeps the intro weight until the animation passes normalisedEnd,
 * removeMeFromBrain is set or an animation event enables hit reactions, then returns -1. Numbered
 * animation events switch the hit, death and shoot flags along the way.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIAction_Intro : AIAction 
{
	// anim vars
	public static int animID_SpawnTrigger = Animator.StringToHash("SpawnTrigger");
	
	protected static int spawnAnimID = Animator.StringToHash("SpawnAnim");
	
	// anim states
	private static int animState_SpawnAnim = Animator.StringToHash("Base Layer.SpawnAnim");
		
	public  List<int> spawnAnims = new List<int>();	
	
	public bool instantOffscreen = true;
	public bool triggerAnim= true;
	public float normalisedEnd = 0.9f;
	public bool proximityEnd = false;
	public bool useFaceToTarget = true;
	public float	faceRate = 0.35f;
	
	bool faceToTarget = false;
	bool matchTargetActive = false;
	
	private bool introFirstFrame = true;
	
	public override void InitialiseAction() 
	{
 		// Hit reactions stay blocked until animation event 1006 allows
 		// them.
 		ownerBrain.okToShoot = true;
		ownerBrain.okToHitReact = false;
		ownerBrain.okToDieReact = true;	
		matchTargetActive = false;
		introFirstFrame = true;

		base.InitialiseAction();
	}	

	protected virtual void SetupIntroAnim() 
	{
		ownerBrain.okToHitReact = false;
		ownerBrain.okToDieReact = true;	
		// Cleared here, so EvaluateWeight waits for the spawn anim before counting the intro
		// as complete.
		removeMeFromBrain = false;
		
		if (useFaceToTarget)
		{
			ownerBrain.AdjustAimToTargetPoint(ownerBrain.vFireAtPos, 1.0f, 1.0f);
		}
		
		ownerBrain.SetRender(true, false);
	}

	/// <summary>
	/// Latches matchTargetActive once layer 0's full-path hash equals Base Layer.SpawnAnim. Only
	/// InitialiseAction clears it.
	/// </summary>
	void ActivateMatchTarget()
	{
		if(!matchTargetActive)
		{
			if (ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == animState_SpawnAnim)
			{
				matchTargetActive = true;
			}		
		}
	}


	public override void PostWeaponAdd()
	{
		ownerBrain.SetRender(false, false);
		SetupIntroAnim();

		// make sure lerp from first frame is ok
		SetInitialPosition();
	}

	protected override bool RemoveActionOnDeactivate()
	{
		return true;
	}

	
	/// <summary>
	/// Finds the foot bones once and caches them, then checks whether the midpoint of the feet is
	/// within 0.5 of the spawn node by comparing squared distances. A midpoint 0.4 away gives 0.16
	/// against 0.25, so it returns true. Missing bones give false.
	/// </summary>
	private bool CloseToEndTargetPosition()
	{
	
		if (leftFootBone == null)
		{
		
			leftFootBone = ownerBrain.ownerChar.SearchHierarchyForBone(ownerBrain.transform, "L_Foot");		
		}	
					
		if (rightFootBone == null)
		{
					
			rightFootBone = ownerBrain.ownerChar.SearchHierarchyForBone(ownerBrain.transform, "R_Foot");			
		}	
		
		
		if (leftFootBone && rightFootBone)
		{
			Vector3 vfootPos = (leftFootBone.transform.position + rightFootBone.transform.position) / 2.0f;

			float closeRange = 0.5f;
			
			bool clostToEndTarget = (vfootPos - ownerBrain.ownerChar.spawnNode.transform.position).sqrMagnitude < (closeRange * closeRange);
			
			return clostToEndTarget;
		}	
		
		return false;
	}
		
	
	protected override int EvaluateWeight() 
	{
		AnimatorStateInfo currentState = ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0);

		bool complete = false;
	
		
		if (proximityEnd)
		{
			CloseToEndTargetPosition();		
		}
	
		// Any one of the three conditions ends the intro. With normalisedEnd at 0.9, a state at
		// normalised time 0.95 completes it even while hit reactions are still blocked.
		if (currentState.normalizedTime > normalisedEnd || 
			removeMeFromBrain == true||
			ownerBrain.okToHitReact == true)
		{	
			complete = true;
		}



		// on death, stop the idle anims 
		if (ownerBrain.isDead())
		{
			if (complete)
			{
				// A dead enemy whose intro is complete gets hit reactions re-enabled before the
				// action leaves.
				ownerBrain.okToHitReact = true;

				return -1;
			}
			
			return (int)ActionWeights.INTRO;	
		}
		
		if (complete)
		{			
			return -1;
		}
			
		return (int)ActionWeights.INTRO;
	}

	public override void BrainActiveUpdate()
	{	// these only need to be done when position is important
		ActivateMatchTarget();
		SetInitialPosition();

		ownerBrain.SetRender(true, false);

		
		// Recomputed on every update, so it overrides the true set by InitialiseAction and by
		// event 1101 whenever the enemy is off screen.
		ownerBrain.okToShoot = ownerBrain.isOnScreen(0.1f, 0.1f);
	}
	
	// on intro the last frame of the anim
	// and when most of the ik on the npc reaches the spawnPoints on the animation
	protected virtual void SetInitialPosition()
	{
			
		// Limits the positioning-bone snap to the first call made while in SpawnAnim. Earlier
		// calls do nothing, and InitialiseAction re-arms the flag.
		if (introFirstFrame)
		{
			if (ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).nameHash == animState_SpawnAnim)
			{
				// frist update		
				ownerBrain.SetInitialPositionFromPositioningBone();
				
				introFirstFrame = false;
			}	
		}
		
		
	}
	
	public override void OnAnimEvent_AIBrainHandler(int i)
	{
		if (i == 1005)
		{
			Vector3 vAttractPos = ownerBrain.spawnNode.transform.position;
			
			// If the message at the spawn node position is not handled, it is retried at the
			// character's head position.
			if (MonoSingletonAuto<InteractManager>.Instance.ProcessInteractMessage(vAttractPos) == false)
			{
				MonoSingletonAuto<InteractManager>.Instance.ProcessInteractMessage(ownerBrain.ownerChar.GetHeadPos());
			}
		}	
		else if (i == 1006) 
		{
			// allow hitreact
			ownerBrain.okToHitReact = true;
		
			if (useFaceToTarget)
			{
				faceToTarget = true;
			}
		}
		else if (i == 1100)
		{
			ownerBrain.okToHitReact = false;
			ownerBrain.okToDieReact = false;
		}
		else if (i == 1101)
		{
			ownerBrain.okToDieReact = true;
			ownerBrain.okToShoot = true;
		}

	}
	
	public override string ActionName()
	{
		return "AIAction_Intro";
	}
	public override string ActionTokenName()
	{
		return "intro";
	}
	
	// MATCH target stuff
	private Transform leftFootBone = null;
	private Transform rightFootBone = null;
}
