using UnityEngine;

/// <summary>
/// Everything about one hit: who attacked (damage handler, source, weapon) and who receives it,
/// where it landed, what kind of hit it was and the damage it carries once resolved.
/// </summary>
public class HitInfo
{
	[System.Flags]
	public enum DamageType
	{
		Normal = 0,
		Explosion = 1 << 0,
		CriticalHit = 1 << 1,
		HeadShot = 1 << 2,
		OneHitKill = 1 << 3,
		/// <summary>Removes the target without a kill: no score, no reward.</summary>
		RemoveHit = 1 << 4,
	}

	public DamageAttacker attackDamageHandler;
	public DamageReceiver receiverDamageHandler;
	public MonoBehaviour attackingObject;
	public Weapon.AttackSource attackSource = Weapon.AttackSource.Unknown;
	public WeaponDatabase.WeaponType weaponType = WeaponDatabase.WeaponType.Undefined;
	public string ownerWeaponID = string.Empty;

	public Vector3 hitPoint = Vector3.zero;
	public Collider receivingCollider;
	public DamageType damageType = DamageType.Normal;
	public HitBonus hitBonus = HitBonus.None;

	/// <summary>No score or medals for this kill.</summary>
	public bool noXP;
	public bool hitKill;
	public bool hitKillShield;
	public bool hitDestructibleDestroyed;
	public int damageCash;

	private float hitDamage;

	public void SetDamage(float damage)
	{
		hitDamage = damage;
	}

	public float GetHitDamage()
	{
		return hitDamage;
	}

	/// <summary>
	/// True for a hit already marked one-hit-kill, or whose attacker holds the ONEHITKILL key
	/// against this receiver.
	/// </summary>
	public bool IsOneHitKill()
	{
		if ((damageType & DamageType.OneHitKill) != 0)
		{
			return true;
		}
		return attackDamageHandler != null && attackDamageHandler.IsKeyActive("ONEHITKILL", receiverDamageHandler);
	}

	/// <summary>
	/// The attacker's owner decides; without a damage handler a crew slot source counts as the
	/// player.
	/// </summary>
	public bool AttackerIsPlayer()
	{
		if (attackDamageHandler != null && attackDamageHandler.GetOwner() != DamageHandlerBase.Owner.Undefined)
		{
			return attackDamageHandler.GetOwner() == DamageHandlerBase.Owner.Player;
		}
		return attackSource == Weapon.AttackSource.Crew_Slot0 || attackSource == Weapon.AttackSource.Crew_Slot1 || attackSource == Weapon.AttackSource.Crew_Slot2;
	}

	public string AttackerDamageElementString()
	{
		return attackDamageHandler != null ? attackDamageHandler.GetDamageElementString() : DamageHandlerBase.DamageElement.Undefined.ToString();
	}

	public string ReceiverDamageElementString()
	{
		return receiverDamageHandler != null ? receiverDamageHandler.GetDamageElementString() : DamageHandlerBase.DamageElement.Undefined.ToString();
	}
}
