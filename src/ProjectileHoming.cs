/*
 * Steers a pooled projectile toward a chosen point or a moving marker after a delay.
 * DecodeHomingBehaviourString parses a '|'-separated list of comma-separated sections (time, turn,
 * acc, target) into fields, copies the delay into homingTurnOffTime, and picks a target through
 * TargetMarkerManager. Each frame, Update refreshes the destination from a tracked marker,
 * advances homingTime, recomputes the turn rate and rotates the transform toward the destination.
 * Reset, reached through Start and PoolObject_Start, clears the timer and puts the on/off object
 * lists in their pre-homing state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class ProjectileHoming : MonoBehaviour, IPoolRecycleable
{
	public enum HomingTarget
	{
		Enemies,
		Player,
		Squad,
		EnemiesTrack,
		PlayerTrack,
		SquadTrack,
		EnemiesRoot,
		PlayerRoot,
		SquadRoot,
	};
	
	public float homingTurnOffTime = 1f;
	public float homingTurnRate = 90f;
	private float homingTime;
	private string homingStringID = string.Empty;
	
	/// <summary>
	/// The parsed values start at -1 so a negative value marks a section never decoded; each is
	/// only overwritten when its section appears, so a later string lacking a section leaves the
	/// earlier value in place.
	/// </summary>
	private float time1 = -1f;
	private float time2 = -1f;
	private float turn1 = -1f;
	private float turn2 = -1f;
	private float turn3 = -1f;
	private float accTime = -1f;

	private ProjectileHoming.HomingTarget homingTarget;
	public TargetMarker homingTargetMarker;
	public Vector3 vHomingDestination = Vector3.zero;

	private Projectile projectile;
	
	public List<GameObject> homingActiveTurnOnList = new List<GameObject>();
	public List<GameObject> homingActiveTurnOffList = new List<GameObject>();

	public bool allCollisionAfterTurnOff = true;
	
	private bool isHoming;
	public bool canBeShot;
	
	public string HomingBehaviour = string.Empty;
	
	void IPoolRecycleable.PoolObject_Warmup()
	{
	}
	
	public void PoolObject_Start()
	{
		Start();
	}

	public void PoolObject_OnDestroy()
	{
	}

	private void InitialiseBehaviourValues()
	{
		if( time1 >= 0f )
		{
			homingTurnOffTime = time1;
		}
	}

	public void DecodeHomingBehaviourString(string HomingBehaviour, string projectileID)
	{
		// Parsing is skipped when the same projectileID was decoded last, but acceleration, the
		// turn-off time and target selection still run on every call.
		if( homingStringID != projectileID )
		{
			string[] sections = HomingBehaviour.Split('|');
        
			for(int i = 0; i < sections.Length; i++)
			{
				string[] elements = sections[i].Split(',');
				// Example: "time,0.5,2|turn,180,90,30|target,ET" sets time1=0.5, time2=2, turn
				// rates 180/90/30 and EnemiesTrack; a section with an unknown key or the wrong
				// element count is ignored.
				switch(elements[0])
				{
				case "time":
					if(elements.Length == 3)
					{
						// float.Parse throws on a malformed number and uses the invariant culture's
						// decimal separator.
						time1 = float.Parse(elements[1], CultureInfo.InvariantCulture);
						time2 = float.Parse(elements[2], CultureInfo.InvariantCulture);
					}
					break;
				case "turn":
					if(elements.Length == 4)
					{
						turn1 = float.Parse(elements[1], CultureInfo.InvariantCulture);
						turn2 = float.Parse(elements[2], CultureInfo.InvariantCulture);
						turn3 = float.Parse(elements[3], CultureInfo.InvariantCulture);
					}
					break;
				case "acc":
					if(elements.Length == 2)
					{
						accTime = float.Parse(elements[1], CultureInfo.InvariantCulture);
					}
					break;
				case "target":
					if(elements.Length == 2)
					{
						homingTarget = DecodeTarget(elements[1]);
					}
					break;
				}
			}
		}
		
		homingStringID = projectileID;
		if( accTime >= 0f )
		{
			Projectile projectile = GetComponent<Projectile>();
			if( projectile != null )
			{
				projectile.accelerateTime = accTime;
			}
		}
		
		InitialiseBehaviourValues();
		SelectTarget();
	}
	
	/// <summary>
	/// Player and Squad variants both draw from Squad markers; the suffix decides how the target is
	/// followed. Track keeps the marker so Update follows its vWorldPos, Root aims once at the
	/// marker's transform position, and the plain form aims once at vWorldPos.
	/// </summary>
	private void SelectTarget()
	{
		TargetMarker.TargetType enemyTarget = TargetMarker.TargetType.Enemy;
		bool bTrackTarget = false;
		bool bGroundTarget = false;
		switch(homingTarget)
		{
		case HomingTarget.Enemies:
			enemyTarget = TargetMarker.TargetType.Enemy;
			break;
		case HomingTarget.EnemiesTrack:
			enemyTarget = TargetMarker.TargetType.Enemy;
			bTrackTarget = true;
			break;
		case HomingTarget.EnemiesRoot:
			enemyTarget = TargetMarker.TargetType.Enemy;
			bGroundTarget = true;
			break;
		case HomingTarget.Player:
			enemyTarget = TargetMarker.TargetType.Squad;
			break;
		case HomingTarget.PlayerTrack:
			enemyTarget = TargetMarker.TargetType.Squad;
			bTrackTarget = true;
			break;
		case HomingTarget.PlayerRoot:
			enemyTarget = TargetMarker.TargetType.Squad;
			bGroundTarget = true;
			break;
		case HomingTarget.Squad:
			enemyTarget = TargetMarker.TargetType.Squad;
			break;
		case HomingTarget.SquadTrack:
			enemyTarget = TargetMarker.TargetType.Squad;
			bTrackTarget = true;
			break;
		case HomingTarget.SquadRoot:
			enemyTarget = TargetMarker.TargetType.Squad;
			bGroundTarget = true;
			break;
		}

		TargetMarker target = TargetMarkerManager.GetRandomTarget(enemyTarget);
		if( target != null )
		{
			if(bTrackTarget)
			{
				homingTargetMarker = target;
			}
			else if(bGroundTarget)
			{
				homingTargetMarker = null;
				vHomingDestination = target.gameObject.transform.position;
			}
			else
			{
				homingTargetMarker = null;
				vHomingDestination = target.vWorldPos;
			}
		}
		else
		{
			// With no marker available the projectile aims at a point 100 units ahead along its
			// current forward direction.
			homingTargetMarker = null;
			vHomingDestination = this.transform.position + this.transform.forward * 100.0f;
		}
	}
	
	private HomingTarget DecodeTarget(string targetString)
	{
		// Codes not in the table fall back to Enemies.
		HomingTarget target = HomingTarget.Enemies;
		switch(targetString)
		{
		case "E": target = HomingTarget.Enemies; break;
		case "P": target = HomingTarget.Player; break;
		case "S": target = HomingTarget.Squad; break;
		case "ET": target = HomingTarget.EnemiesTrack; break;
		case "PT": target = HomingTarget.PlayerTrack; break;
		case "ST": target = HomingTarget.SquadTrack; break;
		case "ER": target = HomingTarget.EnemiesRoot; break;
		case "PR": target = HomingTarget.PlayerRoot; break;
		case "SR": target = HomingTarget.SquadRoot; break;
		default: break;
		}
		return target;
	}
	
	void Start () 
	{
		Reset();
	}
	
	public void Reset()
	{
		isHoming = false;
		
		homingTime = 0.0f;
		
		projectile = GetComponent<Projectile>();
		if(projectile)
		{
			// canBeShot becomes true if either this component or the Projectile had it true, and
			// both end up holding the same value.
			canBeShot = projectile.canBeShot = canBeShot || projectile.canBeShot;
		}

		HomingStarted(false);
	}

	void Update () 
	{
		if( homingTargetMarker )
		{
			vHomingDestination = homingTargetMarker.vWorldPos;
			// A heightClamp above -99999.9 counts as set and flattens the tracked destination to
			// that height.
			if( projectile && projectile.heightClamp > -99999.9f )
			{
				vHomingDestination.y = projectile.heightClamp;
			}
		}
		
		homingTime += Time.deltaTime;
		
		UpdateTurnRates();
		
		HomeToTarget();
	}
	
	void UpdateTurnRates()
	{
		// A negative turn1 means no "turn" section was decoded, so the turn rate is left as it is.
		if( turn1 < 0f )
		{
			return;
		}
		// Example with time1=0.5, time2=2 and turns 180/90/30: at homingTime 0.3 the factor is
		// negative so the rate is 180; at 1.25 the factor is 0.5, giving 60; from 2 onward it
		// stays 30.
		float factor = (homingTime - time1)/(time2 - time1);
		if( factor < 0f )
		{
			homingTurnRate = turn1;
		}
		else
		{
			homingTurnRate = Mathf.Lerp(turn2, turn3, Mathf.Clamp(factor, 0.0f, 1.0f));
		}
	}
	
	/// <summary>
	/// Reset calls this with false, showing the turn-off list and hiding the turn-on list;
	/// HomeToTarget calls it with true on the first homing frame.
	/// </summary>
	void HomingStarted(bool bStarted = true)
	{
		foreach( GameObject go in homingActiveTurnOnList )
		{
			go.SetActive(bStarted);
		}
		foreach( GameObject go in homingActiveTurnOffList )
		{
			go.SetActive(!bStarted);
		}
	}
	
	void HomeToTarget()
	{
		// The projectile flies straight until homingTime reaches homingTurnOffTime, which is time1
		// when a time section was decoded.
		if( homingTime < homingTurnOffTime )
		{
			isHoming = false;
			return;
		}

		if(!isHoming)
		{
			HomingStarted();
			isHoming = true;
			
			// The merged canBeShot from Reset is applied to the Projectile again when homing
			// begins.
			projectile.canBeShot = canBeShot;
		}

		// RotateTowards caps turning at homingTurnRate degrees per second; for example 90 at 60
		// frames per second allows 1.5 degrees a frame.
		var step = homingTurnRate * Time.deltaTime;
		var desiredRot = Quaternion.LookRotation(vHomingDestination - transform.position);
		transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredRot, step);
		
		// Draws the aim line only in the editor's Scene view.
		Debug.DrawLine(transform.position, vHomingDestination, Color.cyan);
	}
}
