using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Shared part of the damage model: the element, the active keys ("TANK_ON" style tags) and the
/// conditional effects that buffs hand over when their condition can only be judged at hit time.
/// DamageAttacker and DamageReceiver build on it.
/// </summary>
public class DamageHandlerBase
{
	/// <summary>
	/// Undefined is -1 so the five colours index the MetaConsts factor tables directly.
	/// </summary>
	public enum DamageElement
	{
		Undefined = -1,
		RED = 0,
		BLUE,
		GREEN,
		YELLOW,
		PURPLE,
	}

	public enum Owner
	{
		Undefined = 0,
		Player,
		Enemy,
	}

	/// <summary>
	/// Condition words a buff condition can hold; BuffManager finds them by name in the condition
	/// text. _ON is a key test ("TANK_ON"), the others take a comparison and a value.
	/// </summary>
	public enum ConditionType
	{
		None = 0,
		_ON,
		Shot,
		Rand,
		Element,
		SkillActive,
		SquadAlive,
		SquadActive,
		BoosterActive,
	}

	public enum ConditionComparison
	{
		None = 0,
		GreatherThan,
		LessThan,
		Equals,
		Modulus,
		EqualsString,
	}

	/// <summary>
	/// One part of a deferred condition, tested when the attack is resolved.
	/// </summary>
	public class DamageCondition
	{
		public ConditionType type;
		public ConditionComparison comparison;
		public float value;
		public string stringValue;

		public DamageCondition(string keyName)
		{
			type = ConditionType._ON;
			comparison = ConditionComparison.EqualsString;
			stringValue = (keyName ?? string.Empty).Trim().ToUpper();
		}

		public DamageCondition(ConditionType type, ConditionComparison comparison, float value)
		{
			this.type = type;
			this.comparison = comparison;
			this.value = value;
			this.stringValue = value.ToString(CultureInfo.InvariantCulture);
		}

		public DamageCondition(ConditionType type, ConditionComparison comparison, string value)
		{
			this.type = type;
			this.comparison = comparison;
			this.stringValue = value ?? string.Empty;
			float.TryParse(this.stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out this.value);
		}

		/// <summary>
		/// Shot tests (and other conditions that need no target) are judged when the attacker
		/// updates; the rest wait for the receiver.
		/// </summary>
		public bool NeedsReceiver
		{
			get { return type == ConditionType._ON || type == ConditionType.Element || type == ConditionType.Rand; }
		}

		public bool Compare(float current)
		{
			switch (comparison)
			{
			case ConditionComparison.GreatherThan:
				return current > value;
			case ConditionComparison.LessThan:
				return current < value;
			case ConditionComparison.Equals:
				return Mathf.Approximately(current, value);
			case ConditionComparison.Modulus:
				// "Shot//3" holds on every third shot: shot numbers count from 0.
				int div = (int)value;
				return div > 0 && (((int)current + 1) % div) == 0;
			case ConditionComparison.EqualsString:
				return Mathf.Approximately(current, value);
			}
			return false;
		}
	}

	/// <summary>
	/// One parsed modifier of a damage string: "+5", "-10%", "#40", optionally aimed at an element
	/// or a stat ("RED:+20%", "clip:#30").
	/// </summary>
	protected class Modifier
	{
		public string target;
		public char op;
		public float amount;

		public float Apply(float value)
		{
			switch (op)
			{
			case '#':
				return amount;
			case '%':
				return value * (100f + amount) / 100f;
			default:
				return value + amount;
			}
		}
	}

	/// <summary>
	/// A buff effect that applies only while its conditions hold.
	/// </summary>
	protected class ConditionalEffect
	{
		public List<DamageCondition> conditions;
		public string effectString;
		public List<Modifier> modifiers = new List<Modifier>();
		public List<string> keys = new List<string>();
		public bool parsed;
		public bool updatedState = true;
	}

	public Dictionary<string, bool> activeKeys = new Dictionary<string, bool>();

	/// <summary>
	/// Shown over the target instead of the damage number when set.
	/// </summary>
	public string hudDamageDisplayString;

	protected DamageElement damageElement = DamageElement.Undefined;

	protected List<ConditionalEffect> conditionalEffects = new List<ConditionalEffect>();

	public DamageElement GetDamageElement()
	{
		return damageElement;
	}

	public string GetDamageElementString()
	{
		return damageElement.ToString();
	}

	public bool HasKey(string key)
	{
		return !string.IsNullOrEmpty(key) && activeKeys.ContainsKey(key.ToUpper());
	}

	/// <summary>
	/// Keeps an effect whose condition failed when the damage string was built, so that it can
	/// apply later once the condition holds.
	/// </summary>
	public void AddConditionList(List<DamageCondition> conditions, string effectString, string friendlyID)
	{
		if (conditions == null || conditions.Count == 0 || string.IsNullOrEmpty(effectString))
		{
			return;
		}

		ConditionalEffect effect = new ConditionalEffect();
		effect.conditions = new List<DamageCondition>(conditions);
		effect.effectString = effectString;
		conditionalEffects.Add(effect);
	}

	/// <summary>
	/// Splits a damage string into keys ("X_ON") and modifiers; unknown words are skipped.
	/// </summary>
	protected void ParseTokens(string text, List<Modifier> modifiers, List<string> keys)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}

		string[] tokens = text.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
		foreach (string token in tokens)
		{
			if (token.EndsWith("_ON"))
			{
				string key = token.Substring(0, token.Length - 3).ToUpper();
				if (key.Length > 0)
				{
					keys.Add(key);
				}
				continue;
			}

			Modifier modifier = ParseModifier(token);
			if (modifier != null)
			{
				modifiers.Add(modifier);
			}
		}
	}

	protected static Modifier ParseModifier(string token)
	{
		string target = null;
		string body = token;
		int colon = token.IndexOf(':');
		if (colon >= 0)
		{
			target = NormaliseTarget(token.Substring(0, colon));
			body = token.Substring(colon + 1);
		}

		if (body.Length == 0)
		{
			return null;
		}

		Modifier modifier = new Modifier();
		modifier.target = target;
		string number = body;

		if (body.StartsWith("#"))
		{
			modifier.op = '#';
			number = body.Substring(1);
		}
		else if (body.EndsWith("%"))
		{
			modifier.op = '%';
			number = body.Substring(0, body.Length - 1);
		}
		else if (body.StartsWith("%"))
		{
			modifier.op = '%';
			number = body.Substring(1);
		}
		else
		{
			modifier.op = '+';
		}

		if (!float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out modifier.amount))
		{
			return null;
		}

		return modifier;
	}

	/// <summary>
	/// Element names are kept upper case ("RED"), stat names lower case ("clip").
	/// </summary>
	protected static string NormaliseTarget(string target)
	{
		DamageElement element;
		if (TryParseElement(target, out element))
		{
			return element.ToString();
		}
		return target.ToLower();
	}

	public static bool TryParseElement(string text, out DamageElement element)
	{
		element = DamageElement.Undefined;
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}

		foreach (DamageElement value in Enum.GetValues(typeof(DamageElement)))
		{
			if (value != DamageElement.Undefined && string.Equals(value.ToString(), text, StringComparison.OrdinalIgnoreCase))
			{
				element = value;
				return true;
			}
		}
		return false;
	}

	protected void AddKeys(List<string> keys)
	{
		foreach (string key in keys)
		{
			activeKeys[key] = true;
		}
	}
}
