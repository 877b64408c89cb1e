/*
 * Drives an enemy's left hand onto its weapon's left-hand locator using Unity inverse kinematics.
 * PostWeaponAdd caches the locator and subscribes OnAnimatorIK to the child IKProxy's event. It
 * also decides from the male/female flags and the weapon's anim index whether IK applies. On each
 * IK pass, OnAnimatorIK takes 1 or 0 from GetIKTargetWeight and eases the applied weight toward
 * it.
 */
using UnityEngine;

public class AIAction_IKHands : AIAction 
{
	protected static int animVAR_Curve_IKHandWeight = Animator.StringToHash("IKHandWeight");

	protected static int animState_Move 		= Animator.StringToHash("Move");
	protected static int animState_Strafe 		= Animator.StringToHash("Strafe");
	protected static int animState_BumpStart 	= Animator.StringToHash("BumpStart");
	protected static int animState_Fire = Animator.StringToHash("Fire");

	private Transform	ikLeftHandTarget = null;
	
	public bool   male = false;
	public bool   female = false;
	
	private bool   apply = false;

	public bool	useAnimCurve = false;

	private float   IKInfluence_Left = 1.0f;
	private float   targetIKInfluence_Left = 1.0f;
	
	/// <summary>
	/// Returns full weight only while layer 0 is in one of the four listed states, matched by short
	/// name hash. Death or a missing animator forces zero.
	/// </summary>
	private float GetIKTargetWeight()
	{		
		if(ownerBrain.isDead())
			return 0.0f;
		
		if(ownerBrain.ownerAnim == null)
			return 0.0f;
		
		int hash = ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).shortNameHash;
		
		// valid states for IK
		if (hash == animState_Move|| 
		    hash == animState_Strafe||
		    hash == animState_BumpStart ||
		    hash == animState_Fire) 
		{		
			return 1.0f;	
		}
				
		return 0.0f;	
	}
	
	public override void InitialiseAction() 
	{
		base.InitialiseAction();
	}


	public override void PostWeaponAdd() 
	{
		// Cleared first, so an early return for a missing enemy controller leaves IK off.
		apply = false;
		
		if (ownerBrain.ownerEnemyController == null)
		{
			return;
		}
		
		

		WeaponProjectile weapon;
		
		weapon = ownerBrain.ownerEnemyController.GetWeaponProjectile();
		
		if(weapon != null)
		{
			ikLeftHandTarget = weapon.leftHandLocator;
		}
		
		
		IKProxy ik = ownerBrain.GetComponentInChildren<IKProxy>();
		
		if(ik != null)
		{
			ik.onAnimatorIKEvent += OnAnimatorIK;
		}


		// Only the flag matching the enemy type counts, so a female enemy with only male set gets
		// no IK.
		if(ownerBrain.enemyType == AIBrain.EnemyType.Female)
		{
			apply = female?true:false;
		}
		else
		{
			apply = male?true:false;
		}

		if(apply == true && weapon != null && weapon.WeaponDBInstance != null)
		{
			// no left hand animation for this weapon
			if(weapon.WeaponDBInstance.GetWeaponAnimIndex() == 1.0f)
			{
				apply = false;
			}
		}
		
		

	}

	
	protected override int EvaluateWeight()
	{
		return (int)ActionWeights.BACKGROUND;
	}

	public override string ActionName()
	{
		return "AIAction_IKHands";
	}	

	public override string ActionTokenName()
	{	
		return "ikhands";
	}	


	///////////////////IK STUFF//////////////
	
	public void OnAnimatorIK (int layerIndex)
	{
		// Set the left hand target position and rotation, if one has been assigned
		if( apply == true && ikLeftHandTarget != null) 
		{			
			targetIKInfluence_Left = GetIKTargetWeight();
			// Closes a quarter of the remaining gap on each IK pass, so the weight goes from 1
			// toward 0 as 0.75, 0.5625, 0.42 and so on, with no pop when the state changes.
			IKInfluence_Left = Mathf.Lerp(IKInfluence_Left, targetIKInfluence_Left, 0.25f);
			
			ownerBrain.ownerAnim.SetIKPosition(AvatarIKGoal.LeftHand, ikLeftHandTarget.position);
			ownerBrain.ownerAnim.SetIKPositionWeight(AvatarIKGoal.LeftHand, IKInfluence_Left);
			
			ownerBrain.ownerAnim.SetIKRotation(AvatarIKGoal.LeftHand, ikLeftHandTarget.rotation);
			ownerBrain.ownerAnim.SetIKRotationWeight(AvatarIKGoal.LeftHand, IKInfluence_Left);
		}
	}

}
