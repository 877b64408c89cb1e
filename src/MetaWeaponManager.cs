/*
 * Gives weapon lookups over the card definitions held by the CardDefinitionManager singleton. It
 * resolves a craft part's friendly ID to its prefab path and lists craft part IDs by weapon type
 * and part type. It also builds localized weapon names and reads a part-card amount from an
 * initialiser string.
 */
using System.Collections.Generic;
using System.Linq;

public class MetaWeaponManager : MonoSingletonAuto<MetaWeaponManager>
{
	private List<WeaponBaseCardDefinition> weaponBaseCardDefs;

	private List<WeaponBasePartCardDefinition> weaponBasePartCardDefs;

	private List<WeaponCraftPartCardDefinition> weaponCraftPartCardDefs;

	public void LoadData()
	{
	}

	public float GetAbilityWeaponDamageMultiplier()
	{
		return 1f;
	}

	/// <summary>
	/// The initialiser must be a string or null. Null leaves the card untouched. Otherwise the text
	/// is split on ':' and the amount is read from the second segment only when there are exactly
	/// two segments. For example, "barrel:3" gives 3, while "barrel", "a:b:c" or "barrel:x" all
	/// give 0, since TryParse also writes 0 on failure.
	/// </summary>
	private MetaCard OnWeaponBasePartCardInstanced(CardDefinition d, MetaCard c, object initialiser)
	{
		MetaCard card = c;
		string initString = (string)initialiser;
		if (initString != null)
		{
			string[] param = initString.Split(':');
			int amount = 0;
			if (param.Length == 2)
			{
				int.TryParse(param[1], out amount);
			}
			card.SetWeaponBasePartCardAmount(amount);
		}
		return card;
	}

	public string GetWeaponBasePartCardBodyText(MetaCard card)
	{
		return string.Empty;
	}

	public string GetWeaponBasePartCardBodyText(MetaCard card, int currPieces, bool showFull, bool profile = false)
	{
		return string.Empty;
	}

	public string WeaponAssetFromFriendlyID(string id)
	{
		CardDefinition cardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(id);
		if (cardDefinition == null)
		{
			return string.Empty;
		}
		// A definition that exists but is not a WeaponCraftPartCardDefinition makes the cast yield
		// null before prefabPath is read.
		return (cardDefinition as WeaponCraftPartCardDefinition).prefabPath;
	}

	public IList<string> EnumerateWeaponPartFriendlyIDs(string weaponType, string weaponPartType)
	{
		List<string> partIDs = new List<string>();
		IEnumerable<WeaponCraftPartCardDefinition> partDefinitions = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions(typeof(WeaponCraftPartCardDefinition)).Cast<WeaponCraftPartCardDefinition>();
		// Both filters are exact, case-sensitive string comparisons. IDs keep the order in which
		// CardDefinitions returns the definitions.
		partIDs.AddRange(from x in partDefinitions
			where x.type == weaponType && x.partType == weaponPartType
			select x.friendlyID);
		return partIDs;
	}

	public IList<string> EnumerateWeaponPartFriendlyIDs(string weaponType)
	{
		List<string> partIDs = new List<string>();
		// Runs the two-argument overload once per CraftWeaponPartTypes name. Results are grouped
		// by part type, in the order EnumNames yields them.
		IEnumerable<string> partTypes = EnumHelper.EnumNames(typeof(CraftWeaponPartTypes));
		foreach (string partType in partTypes)
		{
			partIDs.AddRange(EnumerateWeaponPartFriendlyIDs(weaponType, partType));
		}
		return partIDs;
	}

	public string CraftWeaponName(string weaponType)
	{
		// The key is built by plain concatenation, so weapon type "Rifle" looks up
		// "WEAP_Name_Rifle".
		return TextManager.Msg("WEAP_Name_" + weaponType);
	}

	public IEnumerable<int> EnumeratePlayerMetaWeaponPartExternalIDs()
	{
		List<int> list = new List<int>();
		return list;
	}

	public string PlayerMetaWeaponType()
	{
		string fid = string.Empty;
		MetaCard metaCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(fid);
		if (metaCard != null)
		{
			// The card's FID is looked up again as a definition. Only a WeaponBaseCardDefinition
			// supplies a type, and every other outcome falls through to "Unknown".
			WeaponBaseCardDefinition weaponBaseCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(metaCard.FID) as WeaponBaseCardDefinition;
			if (weaponBaseCardDefinition != null)
			{
				return weaponBaseCardDefinition.type;
			}
		}
		return "Unknown";
	}

	public IEnumerable<string> EnumeratePlayerMetaWeaponAssets()
	{
		List<string> list = new List<string>();
		return list;
	}

	public DamageAttacker SetupPlayerWeaponDamageHandler(WeaponProjectile wproj, WeaponDatabase.AmmoType ammoType = WeaponDatabase.AmmoType.Normal)
	{
		// Each call returns a new attacker marked as player-owned.
		DamageAttacker damageAttacker = new DamageAttacker();
		damageAttacker.SetOwner(DamageHandlerBase.Owner.Player);
		return damageAttacker;
	}
}
