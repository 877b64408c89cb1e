/*
 * Per-position cover settings, placed as child components under a CoverPoint.
 */
using UnityEngine;

public sealed class CoverPointPositioner : MonoBehaviour
{
	public bool rightHandCover=false;
	public bool standingCover=false;
	public bool noCover=false;
	public bool view1stPerson=false;
	
	public int coverAnimType=0;
	
	public bool usePlayerActivationTime=false;
	public float activatePlayerNormalisedTime=0.75f;
		
	/// <summary>
	/// Runtime-only flag that is not saved with the scene; ActiveBegin clears it on the main player
	/// positioner.
	/// </summary>
	[System.NonSerialized]
	public bool playerActivated;
	
	public bool inactivePlayer=false;
	
	public CoverPointPositioner()
	{
		playerActivated = false;
	}
}
