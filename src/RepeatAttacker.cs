using UnityEngine;

/// <summary>
/// Added to a character by a skill with repeated damage: every interval it hits the character
/// with the skill's attack, count times. A negative count heals instead, by the same amount each
/// time.
/// </summary>
public class RepeatAttacker : MonoBehaviour
{
	private CharController target;
	private DamageAttacker attacker;
	private float interval;
	private float timer;
	private int remaining;
	private bool heal;

	/// <summary>
	/// Starts (or restarts) the repeated hits of this skill on the character.
	/// </summary>
	public static RepeatAttacker AddRepeatAttacker(CharController target, EquippedSkill skill, float interval, int count)
	{
		if (target == null || skill == null || count == 0)
		{
			return null;
		}

		RepeatAttacker repeat = target.gameObject.AddComponent<RepeatAttacker>();
		repeat.Init(target, skill, interval, count);
		return repeat;
	}

	private void Init(CharController target, EquippedSkill skill, float interval, int count)
	{
		this.target = target;
		this.interval = Mathf.Max(interval, 0f);
		this.timer = this.interval;
		this.remaining = Mathf.Abs(count);
		this.heal = count < 0;

		float attack = skill.squadAttack;
		if (skill.def != null && skill.includeSkillDefScale)
		{
			attack *= skill.def.attackScale;
		}

		DamageHandlerBase.DamageElement element = DamageHandlerBase.DamageElement.Undefined;
		if (skill.def != null)
		{
			DamageHandlerBase.TryParseElement(skill.def.damageElement, out element);
		}

		attacker = new DamageAttacker();
		attacker.SetOwner(DamageHandlerBase.Owner.Player);
		attacker.ParseAttacker(element, attack, string.Empty);
	}

	private void Update()
	{
		if (target == null || remaining <= 0 || target.IsDead())
		{
			Destroy(this);
			return;
		}

		timer -= Time.deltaTime;
		if (timer > 0f)
		{
			return;
		}
		timer += interval;
		remaining--;

		if (heal)
		{
			float amount = attacker.ApplyToReceiver(target.damageHandlerRef);
			target.ApplyHealthAdjustment(amount);
		}
		else
		{
			HitInfo hitInfo = new HitInfo();
			hitInfo.attackDamageHandler = attacker;
			hitInfo.receiverDamageHandler = target.damageHandlerRef;
			hitInfo.attackingObject = this;
			hitInfo.hitPoint = target.GetHeadPos();
			target.Hit(hitInfo);
		}
	}
}
