/*
 * Deals repeated explosion damage to characters inside a circle around the object, ignoring
 * height, for a limited time. Initialise stores the attacker, radius, lifetime and source, and
 * picks from the source which TargetMarker set to scan. It then calls Update once so the first
 * scan happens immediately. Each Update counts lifetime down and scans when the hit timer has run
 * out. A scan that hits anything resets the timer to 1 / hitRate seconds, and a scan that misses
 * is repeated next frame. Each victim gets a HitInfo sent to its CharController and recorded by
 * WeaponStatManager.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class VolumeDamage : MonoBehaviour
{
	private DamageAttacker attackHandler;
	private float radius;
	private float hitRate;
	private float hitTimer;
	private float lifetime;
	private Weapon.AttackSource attackSource;
	private string weaponID;
	private TargetMarker.TargetType targetType;
	private DestroyDelayed destroyDelayed;

	public VolumeDamage()
	{
		radius = 1f;
		hitRate = 2f;
		// A negative timer makes the next Update scan at once.
		hitTimer = -1f;
		lifetime = 1E-06f;
		weaponID = "Unknown";
	}

	public void Initialise(DamageAttacker _damageAttacker, float _radius, float _lifetime, Weapon.AttackSource _attackSource, string _weaponID)
	{
		attackHandler = _damageAttacker;
		radius = _radius;
		// The clamp keeps lifetime positive, so the Update call below always scans once, even for
		// a zero lifetime. DestroyDelayed still receives the unclamped value.
		lifetime = Mathf.Max(_lifetime, 0.001f);
		attackSource = _attackSource;
		weaponID = _weaponID;
		hitTimer = -1f;
		destroyDelayed = GetComponent<DestroyDelayed>();
		if (destroyDelayed != null)
		{
			destroyDelayed.delay = _lifetime;
		}
		// The three crew slots share one target set, and Enemy and every other source share
		// another.
		switch (_attackSource)
		{
		case Weapon.AttackSource.Crew_Slot0:
		case Weapon.AttackSource.Crew_Slot1:
		case Weapon.AttackSource.Crew_Slot2:
		{
			targetType = (TargetMarker.TargetType)6;
			break;
		}
		case Weapon.AttackSource.Enemy:
		{
			targetType = (TargetMarker.TargetType)129;
			break;
		}
		default:
		{
			targetType = (TargetMarker.TargetType)129;
			break;
		}
		}
		Update();
	}

	private void Start()
	{
	}

	private void Update()
	{
		bool hitAny = false;
		if (lifetime > 0f)
		{
			// Lifetime drops before the scan, so the scan still runs in the frame lifetime reaches
			// zero. After that, Update does nothing.
			lifetime -= Time.deltaTime;
			if (hitTimer <= 0f)
			{
				hitAny = DoCollisionChecks();
				if (hitAny)
				{
					// Example: hitRate 2 gives 0.5 seconds. Each later frame subtracts deltaTime,
					// and scanning resumes on the first Update that finds the timer at or below
					// zero.
					hitTimer = 1f / hitRate;
				}
			}
			else
			{
				hitTimer -= Time.deltaTime;
			}
		}
	}

	private bool DoCollisionChecks()
	{
		bool result = false;
		HashSet<TargetMarker> targetMarkerList = TargetMarkerManager.GetTargetMarkerList(targetType);
		Vector3 center = base.transform.position;
		// Comparing squared distances avoids a square root. Example with radius 2: an offset of
		// (1, 10, 1) becomes (1, 0, 1), and 2 < 4 counts as a hit.
		float radiusSq = radius * radius;
		foreach (TargetMarker targetMarker in targetMarkerList)
		{
			if (targetMarker != null)
			{
				Vector3 offset = targetMarker.vWorldPos - center;
				offset.y = 0f;
				if (offset.sqrMagnitude < radiusSq)
				{
					ApplyDamageToVictim(targetMarker);
					// The result counts as a hit even when the marker's owner has no
					// CharController and ApplyDamageToVictim does nothing.
					result = true;
				}
			}
		}
		return result;
	}

	private void ApplyDamageToVictim(TargetMarker tm)
	{
		if (!(tm == null) && !(tm.ownerObj == null))
		{
			CharController character = tm.ownerObj.GetComponent<CharController>();
			if (character != null)
			{
				ApplyDamageToCharacter(character);
			}
		}
	}

	private void ApplyDamageToCharacter(CharController character)
	{
		HitInfo hitInfo = new HitInfo();
		// The hit is placed at the character's head position, whatever part of the character lies
		// in the volume.
		hitInfo.hitPoint = character.GetHeadPos();
		hitInfo.attackDamageHandler = attackHandler;
		hitInfo.receiverDamageHandler = character.damageHandlerRef;
		hitInfo.damageType = HitInfo.DamageType.Explosion;
		hitInfo.attackSource = attackSource;
		hitInfo.weaponType = WeaponDatabase.WeaponType.Undefined;
		hitInfo.attackingObject = this;
		hitInfo.ownerWeaponID = weaponID;
		character.Hit(hitInfo);
		WeaponStatManager.RegisterExplosionHit(hitInfo);
	}

	private void DoDebugVolumeDamage(bool successfulHit, bool activelyAttacking)
	{
		Color baseColor = Color.magenta;
		Color altColor = Color.magenta;
		// The crew target type set in Initialise matches the first mask, and the other type
		// matches the second.
		if (((uint)targetType & 6u) > 0u)
		{
			baseColor = Color.red;
			altColor = (successfulHit ? Color.yellow : Color.red);
		}
		else if (((uint)targetType & 0x81u) > 0u)
		{
			baseColor = Color.blue;
			altColor = (successfulHit ? Color.cyan : Color.blue);
		}
		if (!activelyAttacking)
		{
			baseColor = Color.black;
			altColor = Color.black;
		}
		Vector3 prevPoint = base.transform.position;
		bool useBaseColor = true;
		// Twelve points at 30 degree steps lie on a circle of the given radius in the object's
		// forward and right plane. The first line runs from the centre to the point at angle 0,
		// each later line joins consecutive points, and the colours alternate.
		for (float angle = 0f; angle < Mathf.PI * 2f; angle += Mathf.PI / 6f)
		{
			Vector3 point = Mathf.Sin(angle) * base.transform.forward * radius + Mathf.Cos(angle) * base.transform.right * radius;
			point += base.transform.position;
			Debug.DrawLine(prevPoint, point, useBaseColor ? baseColor : altColor);
			useBaseColor = !useBaseColor;
			prevPoint = point;
		}
	}
}
