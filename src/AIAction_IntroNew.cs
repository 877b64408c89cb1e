using UnityEngine;

/// <summary>
/// Intro that moves the root so the Camera_Prop bone lands on the spawn node.
/// </summary>
public class AIAction_IntroNew : AIAction_Intro 
{
	private Transform	camBoneTrans = null;
	private Transform	rootBoneTrans = null;

	// be default disable
	private int setInitialPosition = 0;

	private float blendNormalisedStart = 0.0f;

	public bool hackHeight = false;

	private Vector3 vTargetPosition = Vector3.zero;

	protected override void SetInitialPosition()
	{
		// Resetting to 0 makes the next LateUpdate do a full snap; after that the counter goes
		// negative and the position blends.
		setInitialPosition = 0;


		vTargetPosition = ownerBrain.ownerChar.spawnNode.transform.position;

		base.SetInitialPosition();
	}

	public override void BrainActiveUpdate()
	{
		base.BrainActiveUpdate();
	}

	public override void BrainActiveLateUpdate()
	{
		// be default disable

		if (setInitialPosition == 0)
		{
			// At 0 this is a full snap with lerp 1; below 0 the lerp eases by normalized time.
			SetPositionFromPositioningBone(true, vTargetPosition);
		}
		else if (setInitialPosition < 0)
		{
			SetPositionFromPositioningBone(false, vTargetPosition);
		}

		setInitialPosition--;

	
	}
	private void SetPositionFromPositioningBone(bool initialSet, Vector3 vTargetPos)
	{
		

		if (camBoneTrans == null)
		{
			camBoneTrans = ownerBrain.ownerChar.SearchHierarchyForBone(ownerBrain.transform, "Camera_Prop");

			if (camBoneTrans == null)
			{
				// Without either bone nothing is moved on that frame, and the search runs again on
				// the next call.
				return;
			}
		}	



		
		if (rootBoneTrans == null)
		{
			rootBoneTrans = ownerBrain.ownerChar.SearchHierarchyForBone(ownerBrain.transform, "GameRoot");
			
			if (rootBoneTrans == null)
			{
				return;
			}
		}
		
		
		
		// Offset from the camera bone back to the root, so target plus offset puts the camera bone
		// on the target.
		Vector3 differencePos = -(camBoneTrans.position - rootBoneTrans.position);
		
		if (hackHeight)
		{
			differencePos.y = 0.0f;
		}


		// want the anim to still blend position so spawning anims always move towards their target position
		// but slowly be able to take their for an initial position
		// this can only be done if this code is always calculating the final position
		// ie blend between current position and target position over xx frames

		float lerpValue = 1.0f;

		if (!initialSet)
		{
			float delta = 1.0f - blendNormalisedStart;
			float normTime = ownerBrain.ownerAnim.GetCurrentAnimatorStateInfo(0).normalizedTime - blendNormalisedStart;
			
			// With blendNormalisedStart at 0 this is just normalized time, for example 0.5 of the
			// clip gives 0.5 before easing.
			lerpValue = normTime / delta;
			lerpValue = AIBrain.EaseNormalised(lerpValue, 2.0f);
		}

		ownerBrain.transform.position = Vector3.Lerp(ownerBrain.transform.position, 
		                                       vTargetPos + differencePos,
		                                       lerpValue);
	}
	

	public override string ActionName()
	{
		return "AIAction_IntroNew";
	}
	public override string ActionTokenName()
	{
		return "intronew";
	}
	
}
