/*
 * Holds a list of AttackPattern objects and passes turret events on to them. Each
 * ProcessAttackPatterns call resets the facing and pitch rotations to identity. Every enabled
 * pattern that applies to the named turret then adjusts those rotations, in list order.
 * SetAttackPatternString picks which patterns get activated from a dot-separated string of names.
 */
using UnityEngine;
using System.Collections.Generic;



//##########################################
public class AttackPatternManager : MonoBehaviour 
{
	public bool refreshAttackPatterns;
	public List<AttackPattern> attackPatterns = new List<AttackPattern>();
	public bool bOnTarget;
	public Animator anim;
	bool togglestate;
	public TurretController turretController;
	
	public void Start()
	{
		this.anim = GetComponent<Animator>();
	}
	
	//#################################
	public void ProcessAttackPatterns(string turretName, ref Quaternion qFaceAdjust, ref Quaternion qPitchAdjust)
	{
		// Resetting here keeps adjustments from building up across calls, and later patterns see
		// the changes made by earlier ones.
		qFaceAdjust = Quaternion.identity;
		qPitchAdjust = Quaternion.identity;
		
		int i = 0;
		int count = attackPatterns.Count;
		for (; i < count; ++i)
		{
			AttackPattern ap = attackPatterns[i];
			// An empty appliesTo list matches every turret.
			if (ap.appliesTo.Count > 0)
			{
				if (!ap.appliesTo.Contains(turretName))
				{
					continue;
				}
			}
			
			
			if(ap.enableMe)
			{			
				// IsActive only picks which update an enabled pattern gets.
				if (ap.IsActive())
				{
					ap.ActiveUpdateAttackPattern(ref qFaceAdjust, ref qPitchAdjust);
				}
				else
				{
					ap.InactiveUpdateAttackPattern(ref qFaceAdjust, ref qPitchAdjust);
				}
			}
		}
	}
	
	//#################################
	public void RegisterAttackPattern(AttackPattern ap)
	{
		// Null and already-registered patterns are ignored, so each pattern is listed at most
		// once.
		if (ap != null && !attackPatterns.Contains(ap))
		{
			attackPatterns.Add(ap);
		}
	}
	
	//#################################
	public void SetIsOnTarget(bool isOnTarget)
	{
		bOnTarget = isOnTarget;
		// Sent to every pattern, with no turret filter or enableMe check.
		for (int i = 0; i < attackPatterns.Count; ++i)
		{
			attackPatterns[i].SetOnTarget(isOnTarget);
		}	
	}
	
	public void OnShotFired(int numberShotsFired)
	{
		for (int i = 0; i < attackPatterns.Count; ++i)
		{
			attackPatterns[i].OnShotFired(numberShotsFired);
		}	
	}
	
	public void OnReload(TurretController tc)
	{
		if (tc == null)
			return;
		
		for (int i = 0; i < attackPatterns.Count; ++i)
		{
			AttackPattern ap = attackPatterns[i];
			// Uses the same turret filter as ProcessAttackPatterns, matched on the controller's
			// turretName.
			if (ap != null && ap.appliesTo.Count > 0)
			{
				if (!ap.appliesTo.Contains(tc.turretName))
				{
					continue;
				}
			}
			ap.OnReload(tc);
		}
	}

	//#################################
    public void SetAttackPatternString(string attackPatternString)
    {
		// Disabling first makes the string replace the earlier selection instead of adding to it.
		DisableAllAttackPatterns();
        EnableAttackPatterns(attackPatternString, true);
    }
	
	//#################################
	void DisableAllAttackPatterns()
	{
		foreach(AttackPattern ap in attackPatterns)
		{
			ap.SetActivation(false);
		}	
	}
	
	//#################################
	void EnableAttackPattern(string attackPatternName, bool enabled = true)
	{
		foreach(AttackPattern ap in attackPatterns)
		{
			// A pattern with no names matches any requested name.
			if (ap.patternName.Contains(attackPatternName) || ap.patternName.Count == 0)
			{
				ap.SetActivation(enabled);
			}			
		}	
	}
	
	//#################################
	void EnableAttackPatterns(List<string> attackPatternNames, bool enabled = true)
	{
		foreach(AttackPattern ap in attackPatterns)
		{
			foreach (string apn in attackPatternNames)
			{
				if (ap.patternName.Contains(apn) || ap.patternName.Count == 0)
				{
					ap.SetActivation(enabled);
				}
			}
		}	
	}
	
	//#################################
	void EnableAttackPatterns(string attackPatternNames, bool enabled = true)
	{
		// The string "a.b" splits into "a" and "b", and a pattern is set if its names contain
		// either one.
		string[] stringParams = attackPatternNames.Split('.');
		foreach(AttackPattern ap in attackPatterns)
		{
			foreach (string apn in stringParams)
			{
				if (ap.patternName.Contains(apn) || ap.patternName.Count == 0)
				{
					ap.SetActivation(enabled);
				}
			}
		}	
	}

}
