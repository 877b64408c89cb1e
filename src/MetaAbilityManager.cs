/*
 * Loads ability card definitions from a server data file, registers them and their title and body
 * text builders with the card definition manager, and normalises their condition arrays. It also
 * tracks which ability cards are equipped, rejected or locked, keeping an equipped card list and a
 * matching list of their definitions that the friendly-ID queries read. Text building strips a
 * level suffix from a definition's friendly ID to find message keys, then fills placeholders. Stat
 * and damage modifiers return their input, with stats floored at zero, and two parsers test
 * random-chance and weapon or enemy conditions.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class MetaAbilityManager : MonoSingletonAuto<MetaAbilityManager>
{
	/// <summary>
	/// Pairs an apply and a remove callback, each taking a card and its definition and returning a
	/// bool; the private parameterless constructor means both must be supplied.
	/// </summary>
	private class AbilityCardActionPair
	{
		public Func<MetaCard, AbilityCardDefinition, bool> applyAction;
		public Func<MetaCard, AbilityCardDefinition, bool> removeAction;

		private AbilityCardActionPair()
		{
		}

		public AbilityCardActionPair(Func<MetaCard, AbilityCardDefinition, bool> apply, Func<MetaCard, AbilityCardDefinition, bool> remove)
		{
			this.applyAction = apply;
			this.removeAction = remove;
		}
	}

	/// <summary>
	/// Stays null until the AbilityCards.JSON callback in LoadData runs, so ValidateAbilityCards
	/// must not run earlier because it iterates this list.
	/// </summary>
	List<AbilityCardDefinition> abilityCardDefs = null;

	/// <summary>
	/// Equipped cards and their definitions are added, removed and cleared together by the Equip
	/// and DeEquip methods.
	/// </summary>
	List<MetaCard> equippedAbilityCards = new List<MetaCard>();
	List<MetaCard> rejectedAbilityCards = new List<MetaCard>();
	List<MetaCard> lockedAbilityCards = new List<MetaCard>();
	List<AbilityCardDefinition> equippedAbilityCardDefs = new List<AbilityCardDefinition>();
	/// <summary>
	/// Zero means no secondary weapon skill; EquipSecondaryWeaponSkillFromWeaponID reports success
	/// only for a value above zero.
	/// </summary>
	int equippedWeaponSkill = 0;

	public void Start()
	{
	}

	public void Awake()
	{
	}

	public IEnumerable<AbilityCardDefinition> AbilityCardDefs()
	{
		return abilityCardDefs;
	}
	
	public void LoadData()
	{
		// All setup happens in the callback: parse the JSON into definitions, register them,
		// register the title and body text builders, then normalise condition arrays.
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(
			"AbilityCards.JSON", 
			(data) => {

			abilityCardDefs = ZALVATIAJson.ToObject<List<AbilityCardDefinition>>(data, ZALVATIAJson.JsonLib.UnityJson);

			MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions<AbilityCardDefinition>(abilityCardDefs.Cast<CardDefinition>());
			MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardTitleTextMap<AbilityCardDefinition>(GetAbilityCardTitleText);
			MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardBodyTextMap<AbilityCardDefinition>(GetAbilityCardBodyText);

			ValidateAbilityCards();
			
		});
	}

	/// <summary>
	/// When stat and amount lengths match and conditions are empty, fills conditions with one empty
	/// string per stat; other length mismatches are left unchanged. Example: stats [Hp, Speed],
	/// amounts [5, 10], conditions [] gives conditions ["", ""].
	/// </summary>
	public void ValidateAbilityCards()
	{
		foreach (AbilityCardDefinition def in abilityCardDefs) {		
			if (def.modifyStatA.Length != def.modifyAmountA.Length) {
			} else if (def.conditionA.Length == 0 && def.modifyStatA.Length > 0) {
				def.conditionA = new string[def.modifyStatA.Length];
				for(int i = 0 ; i < def.modifyStatA.Length ; i++) 
				{ 
					def.conditionA[i] = string.Empty; 
				}
			} else if (def.conditionA.Length != def.modifyAmountA.Length) {
			}

			// Runs for every definition, mismatched ones included, so "*" always ends up as an
			// empty condition.
			for(int i=0; i<def.conditionA.Length; i++) {
				if (def.conditionA[i] == "*") {
					def.conditionA[i] = string.Empty;
				}
			}
		}
	}

	/// <summary>
	/// A null initialiser leaves the card untouched, and a non-string initialiser makes the cast
	/// throw. "name:3" sets amount 3; any other part count or a non-numeric second part sets 0.
	/// </summary>
	MetaCard OnAbilityCardInstanced(CardDefinition d, MetaCard c, object initialiser)
	{
		AbilityCardDefinition atd = d as AbilityCardDefinition;
		MetaCard card = c;

		// Handle the instance initialiser
		string initString = (string)initialiser;

		if (initString != null)
		{
			string[] param = initString.Split(new char[]{':'});
			int amount = 0;

			if (param.Length == 2)
			{
				Int32.TryParse(param[1], out amount);
			}

			card.SetAbilityCardAmount(amount);
		}

		return card;
	}

	/// <summary>
	/// Strips the last "_&lt;level&gt;" from the friendly ID to form the key: "shield_2" at level 2
	/// gives "CTITLE_shield". If that suffix is absent, LastIndexOf returns -1 and Substring
	/// throws.
	/// </summary>
	string GetAbilityCardTitleText(MetaCard card) 
	{
		AbilityCardDefinition etd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AbilityCardDefinition>(card.FID);
		if (etd == null) 
		{
			return string.Empty;
		}

		// Remove level information from the friendly ID
		int suffixStart = etd.friendlyID.LastIndexOf("_" + etd.level.ToString());
		string baseFriendlyID = etd.friendlyID.Substring(0, suffixStart);
		string titleText = TextManager.Msg("CTITLE_" + baseFriendlyID);
		
		return titleText;
	}

	/// <summary>
	/// Looks up the CBODY_ key of the level-stripped friendly ID. Award cards with extra IDs return
	/// early with &lt;CLIP&gt; and &lt;DAMAGE&gt; filled from a weapon record; other cards fill
	/// &lt;VALUE&gt; from one of three sources.
	/// </summary>
	string GetAbilityCardBodyText(MetaCard card) 
	{
		AbilityCardDefinition etd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AbilityCardDefinition>(card.FID);
		if (etd == null) 
		{
			return string.Empty;
		}

		int value = 0;
		int newValue = 0;

		GetMasterySubstitutionValues(card, etd, out value, out newValue);

		int suffixStart = etd.friendlyID.LastIndexOf("_" + etd.level.ToString());
		string baseFriendlyID = etd.friendlyID.Substring(0, suffixStart);
		string bodyText = TextManager.Msg("CBODY_" + baseFriendlyID);

		// Cut our empty apostrophe (it was only there for spreadsheet management)
		if (bodyText.StartsWith("'")) {
			bodyText = bodyText.Substring(1);
		}

		// For KO Gun damage we need to replace a few parts...
		if (etd.actionType == "awardPrimary" || etd.actionType == "awardSecondary") 
		{
			if (etd.awardExIDs.Length > 0)
			{
				Debug.LogError("This needs implementing...getting weapon id from ability card?");
				WeaponDatabase.WeaponDBItem inst = WeaponDatabase.GetWeaponByID("dummyWeapon");
				if (inst != null) {
        			// Base damage 100 is scaled by the weapon damage multiplier, then by
        			// (mastery+100)/100 for a positive boost: multiplier 1 and mastery 20 give
        			// 120.
        			float damage = 100.0f;
					int ammo = inst.clipCapacity;

					// Ability boost
		            damage *= MonoSingletonAuto<MetaWeaponManager>.Instance.GetAbilityWeaponDamageMultiplier();

					// Mastery boost
					int mastery = GetMasteryBoost(card);
					if (mastery > 0) {
						damage *= (mastery+100.0f)/100.0f;
					}

					// Update text
			    	bodyText = bodyText.Replace("<CLIP>", ammo.ToString());	
					if (inst.blastCount > 1) {
						// Divides the truncated total in integer arithmetic: 120 over 3 blasts
						// gives 40, shown as "40 x 3"; 100 over 3 gives 33.
						damage = ((int)damage)/inst.blastCount;
				    	return bodyText.Replace("<DAMAGE>", ((int)damage).ToString() + " x " + inst.blastCount.ToString());
					} else {
				    	return bodyText.Replace("<DAMAGE>", ((int)damage).ToString());
					}
				}
			}
		}

		// Build card text
		if (newValue > 0) {
			// Swaps the old number in subText for the new one: "+5%" with values 5 and 10 gives
			// "+10%". Replace changes every occurrence of those digits.
			string subText = etd.subText.Replace(value.ToString(), newValue.ToString());
			return bodyText.Replace("<VALUE>", subText);
		} else if (etd.subText != string.Empty) {
			// Dynamic output
			return bodyText.Replace("<VALUE>", etd.subText);
		} else {
			// Falls back to level times the step: level 3 gives 3 × 10 = "30".
			return bodyText.Replace("<VALUE>", (etd.level * AttributePercentageStep(etd.actionType)).ToString());
		}
	}

	public int GetMasteryBoost(MetaCard card) {
		return 0;
	}

	void GetMasterySubstitutionValues(MetaCard card, AbilityCardDefinition cardDef,
		out int statValue, out int newStatValue) 
	{
		statValue = 0;
		newStatValue = 0;
	}

	public void RegisterCards(IList<MetaID> selectedCards, IList<MetaID> rejectedCards, IList<MetaID> lockedCards)
	{
	}

	/// <summary>
	/// FindCard returning null skips the card; repeated calls add duplicates, since no existence
	/// check is made.
	/// </summary>
	public void RegisterRejectedCard(MetaID internalID)
	{
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(internalID);
		if (card != null)
		{
			rejectedAbilityCards.Add(card);
		}
	}

	/// <summary>
	/// Same rules as RegisterRejectedCard, applied to the locked list.
	/// </summary>
	public void RegisterLockedCard(MetaID internalID)
	{
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(internalID);
		if (card != null)
		{
			lockedAbilityCards.Add(card);
		}
	}

	/// <summary>
	/// Clears all four lists but leaves equippedWeaponSkill as it is.
	/// </summary>
	public void ClearCards()
	{
		rejectedAbilityCards.Clear();
		lockedAbilityCards.Clear();
		equippedAbilityCards.Clear();
		equippedAbilityCardDefs.Clear();
	}

	/// <summary>
	/// If FindCard returns null, the card overload throws on that null.
	/// </summary>
	public bool EquipAbilityCard(MetaID internalID)
	{			
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(internalID);
		return EquipAbilityCard(card);
	}

	public bool DeEquipAbilityCard(MetaID internalID)
	{			
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(internalID);
		return DeEquipAbilityCard(card);
	}

	/// <summary>
	/// Adds only when no equipped card shares the IID, so a repeat call changes nothing, and always
	/// returns true. A null card throws when its IID or FID is read. The definition lookup result
	/// is added as returned.
	/// </summary>
	public bool EquipAbilityCard(MetaCard card)
	{			
		if (equippedAbilityCards.Find(x => x.IID == card.IID) == null)
		{
			equippedAbilityCards.Add(card);
			equippedAbilityCardDefs.Add(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AbilityCardDefinition>(card.FID));
		}
		
		return true;
	}

	public bool DeEquipAbilityCard(MetaCard card)
	{			
		// Checks presence by IID, then removes the given object and the first entry equal to its
		// definition; returns true in every case.
		if (equippedAbilityCards.Find(x => x.IID == card.IID) != null)
		{
			equippedAbilityCards.Remove(card);
			AbilityCardDefinition eqCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AbilityCardDefinition>(card.FID);
			equippedAbilityCardDefs.Remove(eqCardDef);
		}
		
		return true;
	}

	public bool AbilityCardEquipped(MetaCard card)
	{			
		return equippedAbilityCards.Find(x => x.IID == card.IID) != null;
	}

	/// <summary>
	/// Empties the equipped lists only; rejected and locked cards stay, unlike in ClearCards.
	/// </summary>
	public void DeEquipAbilityCards()
	{
		equippedAbilityCards.Clear();
		equippedAbilityCardDefs.Clear();
	}

	public void IndexEquippedCards()
	{
	}

	public IEnumerable<AbilityCardDefinition> EquippedAbilityCardDefs()
	{
		return equippedAbilityCardDefs;
	}

	public IEnumerable<MetaCard> EquippedAbilityCards()
	{
		return equippedAbilityCards;
	}

	public IEnumerable<string> EquippedAbilityFriendlyIDs()
	{
		List<string> eqList = new List<string>();

		foreach (AbilityCardDefinition eqCardDef in equippedAbilityCardDefs)
		{
			eqList.Add(eqCardDef.friendlyID);
		}

		return eqList;
	}

	/// <summary>
	/// Keeps only definitions with extra award IDs, the same test the body text uses for award
	/// cards.
	/// </summary>
	public IEnumerable<string> EquippedWeaponAbilityFriendlyIDs()
	{
		List<string> eqList = new List<string>();

		foreach (AbilityCardDefinition eqCardDef in equippedAbilityCardDefs)
		{
			if (eqCardDef.awardExIDs.Length > 0)
			{
				eqList.Add(eqCardDef.friendlyID);
			}
		}

		return eqList;
	}
	
	/// <summary>
	/// Returns FIDs in registration order, duplicates included.
	/// </summary>
	public IEnumerable<string> RejectedAbilityFriendlyIDs()
	{
		List<string> rejList = new List<string>();

		foreach (MetaCard rejCard in rejectedAbilityCards)
		{
			rejList.Add(rejCard.FID);
		}

		return rejList;
	}

	public IEnumerable<string> LockedAbilityFriendlyIDs()
	{
		List<string> lockList = new List<string>();

		foreach (MetaCard lockCard in lockedAbilityCards)
		{
			lockList.Add(lockCard.FID);
		}

		return lockList;
	}

	float AttributePercentageStep(string boostAttribute)
	{
		// Returns 10 for any attribute, so fallback body text shows level × 10.
		return 10.0f;
	}

	public bool EquipSecondaryWeaponSkillFromWeaponID(int externalID)
	{
		// secWpnSkill is always 0 here, so each call clears the skill and returns false.
		int secWpnSkill = 0;
		equippedWeaponSkill = secWpnSkill;
		return secWpnSkill > 0;
	}

	public void DeEquipSecondaryWeaponSkill()
	{
		equippedWeaponSkill = 0;
	}

	public int EquippedWeaponSkill()
	{
		return equippedWeaponSkill;
	}

	// Returns a modified stat
	public float ModifyStat(float value, string StatName, bool flashCard = true, DamageReceiver damageHandler = null, DamageHandlerCarrier[] carriers = null)
	{
		// Ignores the stat name and the other arguments and only clamps negatives: -5 becomes 0,
		// 12.5 stays 12.5.
		return Mathf.Max(0, value);
	}
	
	public string ModifyEnemyDamageString(string damageString, WeaponProjectile wproj)
	{
		// The three-argument overload returns the string unchanged, so the modify type has no
		// effect.
		damageString = ModifyDamageString(damageString, "EnemyAttack", wproj);
		return damageString;
	}
	
	public string ModifyPlayerDamageString(string damageString, WeaponProjectile wproj)
	{
		damageString = ModifyDamageString(damageString, "WeaponDamage", wproj);
		return damageString;
	}

	string ModifyDamageString(string damageString, string modifyType)
	{
		return damageString;
	}

	string ModifyDamageString(string damageString, string modifyType, WeaponProjectile wproj)
	{
		return damageString;
	}

	/// <summary>
	/// Any HP condition logs an error and returns false. For "Rand", a two-character operator and a
	/// number follow: "Rand&lt;%30" is true when a roll from 0 to 100 is below 30. Unparsable or
	/// unknown operators give false, and fewer than two characters after "Rand" make Substring
	/// throw.
	/// </summary>
	bool CheckModifyStatCondition(string condition)
	{
		bool checkCondition = false;

		int index = condition.IndexOf("HP");
		if (index >= 0) {
			Debug.LogError("CheckModifyStatCondition HP condition needs implementing");
			return checkCondition;
		}

		index = condition.IndexOf("Rand");
		if (index >= 0) {
			string val = condition.Substring(index+"Rand".Length);
			float param = 0;
			// Invariant culture reads "12.5" the same on any device locale.
			if (float.TryParse(val.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out param)) {
				float rand = UnityEngine.Random.Range (0f, 100f);

				val = val.Substring(0, 2);
				switch(val) {
				case "<%":
					checkCondition = rand < param;
					break;
				case ">%":
					checkCondition = rand > param;
					break;
				case "==":
					checkCondition = rand == param;
					break;
				}
			}
		}

		return checkCondition;
	}

	/// <summary>
	/// Tests three forms in order and returns true at the first match; everything after the key is
	/// the parameter, and a null projectile makes every form false. "EnemyWeap=" compares the
	/// weapon type name case-sensitively, "Weapon=" compares case-insensitively, and "Enemy=" looks
	/// for "&lt;param&gt;_ON" in an enemy's damage string.
	/// </summary>
	bool CheckAbilityCondition(string condition, WeaponProjectile wproj)
	{		
		int index = condition.IndexOf("EnemyWeap=");
		if (index >= 0) {
			string param = condition.Substring(index+"EnemyWeap=".Length);
			if (wproj != null) {
				string type = wproj.WeaponDBInstance.weaponType.ToString();
				if (param == type) {
					return true;
				}
			}
		}

		index = condition.IndexOf("Weapon=");
		if (index >= 0) {
			string param = condition.Substring(index+"Weapon=".Length).ToLower();
			if (wproj != null && wproj.WeaponDBInstance != null) {
				string type = wproj.WeaponDBInstance.weaponType.ToString().ToLower();
				// Maps the assault rifle type name onto "automatic", so "Weapon=Automatic" matches
				// assault rifles.
				if (type == "assaultrifle")
					type = "automatic";

				if (type == param) {
					return true;
				}
			}
		}

		index = condition.IndexOf("Enemy=");
		if (index >= 0) {
			string param = condition.Substring(index+"Enemy=".Length);

		    if (wproj != null) {

				Transform trans = wproj.transform;
				CharController charController = null;

				// Walks from the projectile's own transform up through its parents and stops at
				// the first CharController; the check passes only if that one is an
				// EnemyBaseController.
				while(trans != null && charController == null) {
					charController = trans.GetComponent<CharController>();
					trans = trans.parent;
				}

				if (charController != null) {
					EnemyBaseController enemy = charController as EnemyBaseController;
					if (enemy != null) {
						if (enemy.damageReceiveString.Contains(param+"_ON")) {
							return true;
						}						
					}
				}
			}
		}

		return false;
	}
}
