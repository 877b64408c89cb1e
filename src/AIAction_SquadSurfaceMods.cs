/*
 * Flags whether the active squad member is standing on glue or smoke. Each awake update recomputes
 * both flags from scratch. It casts a 2-unit ray straight down from 1 unit above the brain against
 * layer 12 and ORs in the modifier of every AISurfaceBehaviour it hits. The action itself always
 * evaluates to BACKGROUND weight.
 */
using UnityEngine;

public class AIAction_SquadSurfaceMods: AIAction_SquadMember
{
    public bool effectGlue = false;
    public bool effectSmoke = false;
    
    public override void InitialiseAction()
    {
        base.InitialiseAction();
    }

    protected override int EvaluateWeight()
    { 
        return (int)ActionWeights.BACKGROUND;
    }

    public override void BrainAwakeUpdate()
    {
        if( IsActiveSquadMember() == true )
        {
            CheckForSurfaceBehaviour();
        }
    }

    void CheckForSurfaceBehaviour()
    {
        // Cleared first, so a flag stays true only while a matching surface is still under the
        // member.
        effectGlue = false;
        effectSmoke = false;

        Vector3 _startPos	= ownerBrain.transform.position + Vector3.up;
		Vector3 _dir 		= -Vector3.up;
		float _dist 		= 2.0f;
		int _layerMask      = 1<<12;
		// RaycastAll returns every surface along the ray, so overlapping glue and smoke surfaces
		// set both flags together.
		RaycastHit[] _hits 	= Physics.RaycastAll(_startPos, _dir, _dist, _layerMask);
		for(int i = 0; i < _hits.Length; i++)
		{
			GameObject _obj = _hits[i].collider.gameObject;
			AISurfaceBehaviour _surfaceBehaviour = _obj.GetComponent<AISurfaceBehaviour>();

            effectGlue |= (_surfaceBehaviour.surfaceBehaviourModifier == AISurfaceBehaviour.SurfaceBehaviourModifier.Glue)?true:false;
            effectSmoke |= (_surfaceBehaviour.surfaceBehaviourModifier == AISurfaceBehaviour.SurfaceBehaviourModifier.Smoke)?true:false;
		}
    }

    public override string ActionName()
    {
        return "AIAction_SquadSurfaceMods";
    }

    public override string ActionTokenName()
    {
        return "squadsurfacemods";
    }

    public override string ActionStatus()
    {
        return string.Format("{0}\nSmoke {1}\nGlue {2}",
                             base.ActionStatus(), effectSmoke, effectGlue);
    }
}
