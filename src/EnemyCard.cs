using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One enemy of an enemy deck, read from its deck token:
/// "enemy:archetype|H:250|DPS:80|DPS2:20|AGG:25|ARM:0|FRQ:1.0|WEP:weaponID|AI:preset".
/// Optional fields: EQP (equipment weapon), SKN (skin), DMG (damage string of its weapons), RCV
/// (damage receiver keys, "X_ON" words). A card taken from an attribute carries that attribute.
/// </summary>
public class EnemyCard
{
	public string kind = "enemy";
	public string name = string.Empty;
	public int hitPoints;
	public float dps;
	public float dps2;
	public float aggression;
	public float armour;
	public float fireRate = 1f;
	public List<string> weaponIDs = new List<string>();
	public string equipmentID = string.Empty;
	public string skinID = string.Empty;
	public string damageWeaponString = string.Empty;
	public string damageReceiveString = string.Empty;
	public List<string> aiStrings = new List<string>();

	/// <summary>The attribute this troop came from; empty for the building's own troops.</summary>
	public string attributeFID = string.Empty;
	/// <summary>A single-use card: pulled once, then gone from its deck.</summary>
	public bool consumeCard;

	private List<string> expandedAI;

	public EnemyCard(string token)
	{
		Parse(token ?? string.Empty);
	}

	public EnemyCard(EnemyCard other)
	{
		kind = other.kind;
		name = other.name;
		hitPoints = other.hitPoints;
		dps = other.dps;
		dps2 = other.dps2;
		aggression = other.aggression;
		armour = other.armour;
		fireRate = other.fireRate;
		weaponIDs = new List<string>(other.weaponIDs);
		equipmentID = other.equipmentID;
		skinID = other.skinID;
		damageWeaponString = other.damageWeaponString;
		damageReceiveString = other.damageReceiveString;
		aiStrings = new List<string>(other.aiStrings);
		attributeFID = other.attributeFID;
		consumeCard = other.consumeCard;
	}

	private void Parse(string token)
	{
		string[] fields = token.Split('|');
		for (int i = 0; i < fields.Length; i++)
		{
			string field = fields[i];
			int colon = field.IndexOf(':');
			if (colon < 0)
			{
				continue;
			}

			string key = field.Substring(0, colon).Trim();
			string value = field.Substring(colon + 1).Trim();

			if (i == 0)
			{
				kind = key;
				name = value;
				continue;
			}

			switch (key)
			{
			case "H":
				hitPoints = (int)ParseFloat(value);
				break;
			case "DPS":
				dps = ParseFloat(value);
				break;
			case "DPS2":
				dps2 = ParseFloat(value);
				break;
			case "AGG":
				aggression = ParseFloat(value);
				break;
			case "ARM":
				armour = ParseFloat(value);
				break;
			case "FRQ":
				fireRate = ParseFloat(value);
				break;
			case "WEP":
				if (value.Length > 0)
				{
					weaponIDs.Add(value);
				}
				break;
			case "EQP":
				equipmentID = value;
				break;
			case "SKN":
				skinID = value;
				break;
			case "DMG":
				damageWeaponString = value;
				break;
			case "RCV":
				damageReceiveString = value;
				break;
			case "AI":
				if (value.Length > 0)
				{
					aiStrings.Add(value);
				}
				break;
			}
		}
	}

	private static float ParseFloat(string value)
	{
		float result;
		float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		return result;
	}

	public float DPSMin
	{
		get { return dps2 > 0f ? System.Math.Min(dps, dps2) : dps; }
	}

	public float DPSMax
	{
		get { return System.Math.Max(dps, dps2); }
	}

	public string GetPrimaryWeaponID()
	{
		return weaponIDs.Count > 0 ? weaponIDs[0] : string.Empty;
	}

	public List<string> GetAllWeaponIDs()
	{
		return new List<string>(weaponIDs);
	}

	public string GetEquipmentID()
	{
		return equipmentID ?? string.Empty;
	}

	/// <summary>
	/// The card's AI scripts with presets expanded: a bare name is a preset ("PRESET:name"),
	/// anything with spaces or parameters is a script as it stands.
	/// </summary>
	public List<string> expandedAIStrings
	{
		get
		{
			if (expandedAI == null)
			{
				List<string> list = new List<string>();
				foreach (string ai in aiStrings)
				{
					bool isScript = ai.Contains(" ") || ai.Contains(":");
					list.Add(isScript ? ai : "PRESET:" + ai);
				}

				MonoSingletonAuto<AIBrainManager>.Instance.DecodeAIStrings(ref list);
				expandedAI = list.FindAll(x => !string.IsNullOrEmpty(x) && x.Trim().Length > 0);
			}
			return expandedAI;
		}
	}

	/// <summary>
	/// Changes one stat by a modifier: "+10%" / "-20%" (percent), "#300" (set), "+5" / "-5" (add).
	/// Returns false for an unknown stat or modifier.
	/// </summary>
	public bool ApplyModifier(string stat, string modifier)
	{
		switch (stat)
		{
		case "H":
			float h = hitPoints;
			if (!Modify(ref h, modifier)) return false;
			hitPoints = (int)h;
			return true;
		case "DPS":
			return Modify(ref dps, modifier) && (dps2 <= 0f || Modify(ref dps2, modifier));
		case "AGG":
			return Modify(ref aggression, modifier);
		case "ARM":
			return Modify(ref armour, modifier);
		case "FRQ":
			return Modify(ref fireRate, modifier);
		}
		return false;
	}

	private static bool Modify(ref float value, string modifier)
	{
		if (string.IsNullOrEmpty(modifier))
		{
			return false;
		}

		float amount;
		if (modifier.StartsWith("#"))
		{
			if (!float.TryParse(modifier.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out amount)) return false;
			value = amount;
		}
		else if (modifier.EndsWith("%"))
		{
			if (!float.TryParse(modifier.Substring(0, modifier.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture, out amount)) return false;
			value *= (100f + amount) / 100f;
		}
		else
		{
			if (!float.TryParse(modifier, NumberStyles.Float, CultureInfo.InvariantCulture, out amount)) return false;
			value += amount;
		}
		return true;
	}
}
