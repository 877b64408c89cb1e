using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The attacking side of a hit: a base attack in an element, the modifiers the buffs added to its
/// damage string, and the deferred effects whose conditions are judged per shot or per target.
/// ApplyToReceiver gives the damage one hit does to a receiver.
/// </summary>
public class DamageAttacker : DamageHandlerBase
{
	private Owner owner = Owner.Undefined;
	private float baseAttack;
	private int shotNumber;
	private List<Modifier> modifiers = new List<Modifier>();

	// What the last ApplyToReceiver found, so IsKeyActive agrees with the damage just dealt.
	private DamageReceiver lastReceiver;
	private List<string> lastConditionalKeys = new List<string>();

	public Owner GetOwner()
	{
		return owner;
	}

	public void SetOwner(Owner owner)
	{
		this.owner = owner;
	}

	/// <summary>
	/// Sets the element and base attack and reads the damage string (modifiers and keys) built by
	/// BuffManager. Keys and deferred effects already added are kept. The weapon argument is the
	/// firing weapon when there is one; weapon conditions were already judged by BuffManager.
	/// </summary>
	public void ParseAttacker(DamageElement element, float attack, string damageString, Weapon weapon = null)
	{
		damageElement = element;
		baseAttack = attack;
		modifiers.Clear();

		List<string> keys = new List<string>();
		ParseTokens(damageString, modifiers, keys);
		AddKeys(keys);
	}

	/// <summary>
	/// Reads the effect strings of the deferred effects into modifiers and keys.
	/// </summary>
	public void ParseConditionStrings()
	{
		foreach (ConditionalEffect effect in conditionalEffects)
		{
			effect.modifiers.Clear();
			effect.keys.Clear();
			ParseTokens(effect.effectString, effect.modifiers, effect.keys);
			effect.parsed = true;
		}
	}

	/// <summary>
	/// Judges the deferred conditions that need no target (shot count, active skills, squad
	/// members, boosters) for the shot about to be fired.
	/// </summary>
	public void UpdateConditions(int shotNumber = 0)
	{
		this.shotNumber = shotNumber;
		foreach (ConditionalEffect effect in conditionalEffects)
		{
			bool state = true;
			foreach (DamageCondition condition in effect.conditions)
			{
				if (!condition.NeedsReceiver && !CheckCondition(condition, null))
				{
					state = false;
					break;
				}
			}
			effect.updatedState = state;
		}
	}

	/// <summary>
	/// Damage one hit does to the receiver: base attack, general and element modifiers, the
	/// deferred effects that hold, then the element factor (MetaConsts tables, 100 is neutral)
	/// and the player or enemy damage scale.
	/// </summary>
	public float ApplyToReceiver(DamageReceiver receiver)
	{
		lastReceiver = receiver;
		lastConditionalKeys.Clear();

		DamageElement receiverElement = receiver != null ? receiver.GetDamageElement() : DamageElement.Undefined;
		string elementName = receiverElement == DamageElement.Undefined ? null : receiverElement.ToString();

		float damage = ApplyModifiers(baseAttack, modifiers, elementName, true);

		foreach (ConditionalEffect effect in conditionalEffects)
		{
			if (effect.parsed && EffectHolds(effect, receiver))
			{
				damage = ApplyModifiers(damage, effect.modifiers, elementName, true);
				lastConditionalKeys.AddRange(effect.keys);
			}
		}

		damage *= ElementFactor(damageElement, receiverElement) / 100f;
		damage *= OwnerScale();

		return Mathf.Max(0f, damage);
	}

	/// <summary>
	/// True when the attacker holds the key, or a deferred effect that sets it held on the last
	/// hit against this receiver.
	/// </summary>
	public bool IsKeyActive(string key, DamageReceiver receiver)
	{
		if (HasKey(key))
		{
			return true;
		}

		if (receiver != null && receiver == lastReceiver)
		{
			return lastConditionalKeys.Contains(key.ToUpper());
		}

		foreach (ConditionalEffect effect in conditionalEffects)
		{
			if (effect.parsed && effect.keys.Contains(key.ToUpper()) && EffectHolds(effect, receiver))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The value of one entry of the damage string with the buffs that need no target: an element
	/// name gives the attack against that element, any other name (for example "clip") the total
	/// of the modifiers aimed at it, 0 when there are none.
	/// </summary>
	public float GetResolvedDamage(string key)
	{
		DamageElement element;
		bool isElement = TryParseElement(key, out element);
		string target = isElement ? element.ToString() : (key ?? string.Empty).ToLower();

		float value = isElement ? baseAttack : 0f;
		value = ApplyModifiers(value, modifiers, target, isElement);

		foreach (ConditionalEffect effect in conditionalEffects)
		{
			if (effect.parsed && effect.updatedState && !NeedsReceiver(effect))
			{
				value = ApplyModifiers(value, effect.modifiers, target, isElement);
			}
		}

		return isElement ? Mathf.Max(0f, value) : value;
	}

	private static bool NeedsReceiver(ConditionalEffect effect)
	{
		foreach (DamageCondition condition in effect.conditions)
		{
			if (condition.NeedsReceiver)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Applies, in order, the modifiers aimed at no target (when includeGeneral) and those aimed at
	/// the given target.
	/// </summary>
	private static float ApplyModifiers(float value, List<Modifier> list, string target, bool includeGeneral)
	{
		foreach (Modifier modifier in list)
		{
			if ((modifier.target == null && includeGeneral) || (modifier.target != null && modifier.target == target))
			{
				value = modifier.Apply(value);
			}
		}
		return value;
	}

	private bool EffectHolds(ConditionalEffect effect, DamageReceiver receiver)
	{
		if (!effect.updatedState)
		{
			return false;
		}

		foreach (DamageCondition condition in effect.conditions)
		{
			if (condition.NeedsReceiver && !CheckCondition(condition, receiver))
			{
				return false;
			}
		}
		return true;
	}

	private bool CheckCondition(DamageCondition condition, DamageReceiver receiver)
	{
		switch (condition.type)
		{
		case ConditionType._ON:
			// A key on the target ("TANK_ON") or on the attacker itself.
			return (receiver != null && receiver.HasKey(condition.stringValue)) || HasKey(condition.stringValue);

		case ConditionType.Element:
			if (receiver == null)
			{
				return false;
			}
			return condition.Compare((int)receiver.GetDamageElement());

		case ConditionType.Rand:
			return condition.Compare(Random.Range(0f, 100f));

		case ConditionType.Shot:
			return condition.Compare(shotNumber);

		case ConditionType.SkillActive:
			return MonoSingletonAuto<SquadSkillManager>.Instance.IsSkillActive(condition.stringValue);

		case ConditionType.SquadAlive:
			return MonoSingletonAuto<SquadController>.Instance.IsSquadAlive((MetaID)condition.stringValue);

		case ConditionType.SquadActive:
			return MonoSingletonAuto<SquadController>.Instance.IsSquadActive((MetaID)condition.stringValue);

		case ConditionType.BoosterActive:
			return BuildingController.IsBoosterActive(condition.stringValue);
		}
		return false;
	}

	/// <summary>
	/// The receiver element's table from MetaConsts, indexed by the attacker element; 100 when
	/// either element is undefined or no table is loaded.
	/// </summary>
	public static int ElementFactor(DamageElement attacking, DamageElement receiving)
	{
		if (attacking == DamageElement.Undefined || receiving == DamageElement.Undefined || MetaConstsManager.metaConsts == null)
		{
			return 100;
		}

		MetaConsts consts = MetaConstsManager.metaConsts;
		int[] table = null;
		switch (receiving)
		{
		case DamageElement.RED:
			table = consts.damageRedFactors;
			break;
		case DamageElement.BLUE:
			table = consts.damageBlueFactors;
			break;
		case DamageElement.GREEN:
			table = consts.damageGreenFactors;
			break;
		case DamageElement.YELLOW:
			table = consts.damageYellowFactors;
			break;
		case DamageElement.PURPLE:
			table = consts.damagePurpleFactors;
			break;
		}

		if (table == null || (int)attacking >= table.Length)
		{
			return 100;
		}
		return table[(int)attacking];
	}

	private float OwnerScale()
	{
		MetaConsts consts = MetaConstsManager.metaConsts;
		if (consts == null)
		{
			return 1f;
		}

		MetaABTestFloat scale = null;
		if (owner == Owner.Player)
		{
			scale = consts.damagePlayerScale;
		}
		else if (owner == Owner.Enemy)
		{
			scale = consts.damageEnemyScale;
		}

		// An unset scale (missing or never resolved) leaves the damage as it is.
		if (scale == null || (float)scale <= 0f)
		{
			return 1f;
		}
		return scale;
	}
}
