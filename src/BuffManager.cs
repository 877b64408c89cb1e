/*
 * Collects the buffs that change stats and damage during a level and applies them on request. Buff
 * definitions arrive as JSON through LoadData, and the level event listeners registered in Awake
 * rebuild two lists. The player's list comes from attribute cards, the barracks skill and the
 * squad cards once a level is ready. The opponent's list comes from a PVP profile or from local
 * cards when a level starts loading. ModifyStat and ModifyDamageString pick one list by stat name,
 * filter it by source type, and either fold each matching effect into a number or append it to a
 * damage string, with conditions written as small text expressions joined by "&&".
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

using ZALVATIA;

using UnityEngine;

public class BuffManager: MonoSingletonAuto<BuffManager>
{
	/// <summary>
	/// Wrapper type handed to ZALVATIAJson.ToObject together with the target list type when the
	/// buff file is parsed.
	/// </summary>
	public class ListBuffDefinition
	{
		public List<BuffDefinition> data;
	}

	/// <summary>
	/// Set only by the LoadData callback and read by GetGeneralBuff, so it has to be loaded before
	/// any general buff is equipped.
	/// </summary>
	private List<BuffDefinition>		generalBuffDefs;
	
	/// <summary>
	/// The player's buffs. RefreshFrontendBuffs and EquipLevelBuffs rebuild it from scratch, and
	/// every Equip method except EquipOpponentBuff adds to it.
	/// </summary>
	private List<EquippedBuff>			equippedGeneralBuffs	= new List<EquippedBuff>();
	/// <summary>
	/// The opposing side's buffs. GetBuffList routes the BuildingHP, BuildingATK, MinefieldAttack
	/// and BoosterEfficiency stats here unless own buffs are forced.
	/// </summary>
	private List<EquippedBuff>			opponentBuffs			= new List<EquippedBuff>();
	
	
	/// <summary>
	/// Linear search by friendlyID that returns the first match, or null when nothing matches.
	/// </summary>
	public BuffDefinition GetGeneralBuff( string fid )
	{
		for (int idx = 0; idx < generalBuffDefs.Count; ++idx )
		{
			if ( generalBuffDefs[idx].friendlyID == fid )
				return generalBuffDefs[idx];
		}
		
		return null;
	}
	
	public void Start()
	{
	}
	
	/// <summary>
	/// Listeners are registered here once per instance, so the level events are what trigger
	/// opponent and level buff setup.
	/// </summary>
	public void Awake()
	{
		RegisterEventListeners();
	}
	
	/// <summary>
	/// Reports one data file, matching the single request that LoadData makes.
	/// </summary>
	public int EnumerateData()
	{
		return 1;
	}
	
	
	public void LoadData()
	{
		// generalBuffDefs changes only when this callback runs, and the whole list is replaced
		// each time.
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("GeneralBuffCards.JSON", delegate(string data2) {
			generalBuffDefs = ZALVATIAJson.ToObject<List<BuffDefinition>, ListBuffDefinition>(data2, ZALVATIAJson.JsonLib.UnityJson);
        });
	}
	
	private void RegisterEventListeners()
	{
		// Both handlers ignore the sender and arguments and simply forward to the private level
		// methods.
		ZALVATIA.EventSet.EventDelegate ed = delegate(MonoBehaviour obj, EventArgs args) {
			OnLevelReady();
        };
        
        EventManager.AddListener("OnLevelReady", ed);
        
        ed = delegate(MonoBehaviour obj, EventArgs args) {
			OnLevelLoadBegin();
        };
        
        EventManager.AddListener("OnLevelLoadBegin", ed);
	}
	
	/// <summary>
	/// A null peek, or one without cards, leaves the opponent with no buffs.
	/// </summary>
	void SetupOpponentBuffs( MetaProfilePeek mpp )
	{
		opponentBuffs.Clear();
		
		if (mpp != null && mpp.Cards != null)
		{
			SetupOpponentBuffCards(mpp.Cards);
		}
	}
	
	/// <summary>
	/// Only cards whose definition has the attribute card type and a non-empty buff contribute. The
	/// list is cleared first, so each call replaces the opponent set instead of adding to it.
	/// </summary>
	void SetupOpponentBuffCards(MetaCard[] cards)
	{
		opponentBuffs.Clear();
		if (cards != null)
		{
			foreach(MetaCard mc in cards)
			{
				CardDefinition cd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(mc.FID);
				if (cd != null && cd.cardType == ProfileManager.AttributeCardType)
				{
					AttributeCardDefinition ad = cd as AttributeCardDefinition;
					if (ad != null && !string.IsNullOrEmpty(ad.buff))
					{
						EquipOpponentBuff(ad.buff, ad.buffValues, EquippedBuff.SourceType.heroAttribute);
					}
				}
			}
		}
		
	}
	
	/// <summary>
	/// Chooses where the opponent's buffs come from. A live PVP session uses its profile peek, a
	/// local base test mission uses the player's own cards as the opponent, and anything else
	/// clears the opponent buffs.
	/// </summary>
	private void OnLevelLoadBegin()
	{
		if (MonoSingletonAuto<PVPManager>.Instance.PVPSessionContext() != null)
		{
			SetupOpponentBuffs(MonoSingletonAuto<PVPManager>.Instance.PVPSessionContext().profilePeek);
		}
		else if (MissionManager.ActiveMissionInstance != null && MissionManager.ActiveMissionInstance.IsLocalBaseTestMission())
		{
			SetupOpponentBuffCards(MonoSingletonAuto<ProfileManager>.Instance.cards.ToArray());
		}
		else {
			SetupOpponentBuffs(null);
		}
	}
	
	
	/// <summary>
	/// Rebuilds only the attribute-card buffs, without the barracks and squad steps of
	/// EquipLevelBuffs, and then adds the test buffs.
	/// </summary>
	public void RefreshFrontendBuffs()
	{
		equippedGeneralBuffs.Clear();
		
		// Collect all player passive buffs.
		MetaCard[]	cards	= MonoSingletonAuto<ProfileManager>.Instance.AttributeCards();
		
		foreach (MetaCard mc in cards)
		{
			AttributeCardDefinition	cardDef	= MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(mc.FID);
			if (cardDef != null && !string.IsNullOrEmpty(cardDef.buff))
			{
				EquipHeroItemBuff( cardDef.buff, cardDef.buffValues, EquippedBuff.SourceType.heroAttribute );
			}
		}
		
		AddTestBuffs();
	}
	
	public void AddTestBuffs()
	{
	}
	

	/// <summary>
	/// Uses the mission's selected squad and its barracks card. A null barracks card is replaced by
	/// the default barracks inside EquipLevelBuffs.
	/// </summary>
	private void OnLevelReady()
	{
		EquipLevelBuffs(MonoSingletonAuto<MissionManager>.Instance.selectedSquadCards.ToArray(),
						MonoSingletonAuto<ProfileManager>.Instance.FindCard(MonoSingletonAuto<MissionManager>.Instance.barracksIID));
	}
	
	/// <summary>
	/// Rebuilds the player's list in a fixed order: attribute cards, then the barracks passive
	/// skill, then each squad card's own buffs and skill buffs. The ability-used list is cleared
	/// first because the squad passive methods register their abilities again. forceAlive turns
	/// passiveAlive skills into unconditional passives.
	/// </summary>
	public void EquipLevelBuffs(MetaCard[] squadCards, MetaCard barrackCard, bool forceAlive = false)
	{
		MonoSingletonAuto<MissionManager>.Instance.ClearAbilityUsedList();
		equippedGeneralBuffs.Clear();
		
		// Collect all player passive buffs.
		MetaCard[]	cards	= MonoSingletonAuto<ProfileManager>.Instance.AttributeCards();
		
		foreach (MetaCard mc in cards)
		{
			AttributeCardDefinition	cardDef	= MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(mc.FID);
			if (cardDef != null && !string.IsNullOrEmpty(cardDef.buff))
			{
				EquipHeroItemBuff( cardDef.buff, cardDef.buffValues, EquippedBuff.SourceType.heroAttribute );
			}
		}
		
		// Fallback so that a level without a chosen barracks still gets the default barracks
		// skill.
		if (barrackCard == null)
		{
			barrackCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(MonoSingletonAuto<SquadManager>.Instance.DefaultBarracksID());
		}
		
		if (barrackCard != null)
		{
			BarrackCardDefinition	barracksDef	= MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BarrackCardDefinition>(barrackCard.FID);
			if (barracksDef != null && !string.IsNullOrEmpty(barracksDef.skill) )
			{
				SquadSkillDefinition	squadDef	= MonoSingletonAuto<SquadSkillManager>.Instance.GetSkillDef(barracksDef.skill);
				if (squadDef != null && squadDef.buffs != null)
				{
					for (int buffIdx = 0; buffIdx < squadDef.buffs.Length; ++buffIdx )
					{
						if ( !string.IsNullOrEmpty( squadDef.buffs[buffIdx] ) )
						{
							// Each buff takes only the value at its own index, and a missing value
							// leaves the array null. For example, two buffs with buffValues {5}
							// give {5} to the first buff and null to the second.
							float[]	buffval = null;
							
							if (squadDef.buffValues != null && squadDef.buffValues.Length > buffIdx)
								buffval = new float[] { squadDef.buffValues[buffIdx] };
							
							// Only passive barracks skills equip anything. They pass no squad ID,
							// so nothing is registered as used.
							if (squadDef.tense == "passive")
							{
								EquipSquadPassiveBuff( squadDef.buffs[buffIdx], buffval, null, EquippedBuff.SourceType.barrackSkill);
							}
						}
					}
				}
				
			}
		}
		
		// Collect all squad buffs
		int squadIdx	= 0;
		foreach (MetaCard mc in squadCards)
		{
			// Card buffs are looked up as general buffs, so an ID that is missing from the loaded
			// definitions is dropped without notice.
			for (int buffIndex = 0; buffIndex < mc.BuffCount(); ++buffIndex)
			{
				string	buffID	= mc.Buff(buffIndex);
				if (!string.IsNullOrEmpty(buffID))
				{
					EquipGeneralBuff(buffID);
				}
			}
			
			string skillID = mc.Skill;
			
			if (!string.IsNullOrEmpty(skillID))
			{
				SquadSkillDefinition skillDef	= MonoSingletonAuto<SquadSkillManager>.Instance.GetSkillDef(skillID);
				if (skillDef != null && skillDef.buffs != null)
				{
					for (int buffIdx = 0; buffIdx < skillDef.buffs.Length; ++buffIdx )
					{
						if ( !string.IsNullOrEmpty( skillDef.buffs[buffIdx] ) )
						{
							float[]	buffval = null;
							
							if (skillDef.buffValues != null 
								&& skillDef.buffValues.Length > buffIdx)
							{
								buffval = new float[] { skillDef.buffValues[buffIdx] };
							}
							
							// The tense decides the condition. passive, or passiveAlive with
							// forceAlive, is unconditional; passiveAlive requires the squad to be
							// alive; passiveThis requires the squad to be active. Other tenses
							// equip nothing in this loop.
							if (skillDef.tense == "passive" || (skillDef.tense == "passiveAlive" && forceAlive))
								EquipSquadPassiveBuff( skillDef.buffs[buffIdx], buffval, mc.IID, EquippedBuff.SourceType.squadPassiveSkill );
							else if (skillDef.tense == "passiveAlive")
								EquipSquadPassiveAliveBuff( skillDef.buffs[buffIdx], buffval, mc.IID);
							else if (skillDef.tense == "passiveThis")
								EquipSquadPassiveThisBuff( skillDef.buffs[buffIdx], buffval, mc.IID);
						}
					}
				}
				
				// Active skills equip only their first buff, with the whole buffValues array,
				// gated on a SkillActive condition that names the skill.
				if (skillDef != null && skillDef.tense == "active"  && skillDef.buffs != null && skillDef.buffs.Length > 0 && !string.IsNullOrEmpty( skillDef.buffs[0] ) )
				{
					EquipHeroItemBuff( skillDef.buffs[0], skillDef.buffValues, EquippedBuff.SourceType.specialAttack, 0, mc.Skill );
				}
			}
			squadIdx++;
		}
		
		AddTestBuffs();
	}
	
	

	
	/// <summary>
	/// Values come from the definition, not from the caller, and unknown IDs are ignored.
	/// </summary>
	public void EquipGeneralBuff( string buffid )
	{
		BuffDefinition	buffDef = GetGeneralBuff(buffid);
		if (buffDef != null)
		{
			equippedGeneralBuffs.Add( new EquippedBuff(buffid, buffDef.values, null, EquippedBuff.SourceType.generalSkill) );
		}
	}
	
	/// <summary>
	/// A skill condition ID becomes the condition "SkillActive=$" followed by the ID. A non-zero
	/// goldBoost scales each value by 1 + goldBoost, so values {10, 4} with goldBoost 0.5 become
	/// {15, 6}. Without a boost the caller's array is stored as passed.
	/// </summary>
	public void EquipHeroItemBuff( string buffid, float[] buffValues, EquippedBuff.SourceType source, float goldBoost = 0f, string skillConditionID = null )
	{
		string		ifCondition			= null;
		
		if (!string.IsNullOrEmpty(skillConditionID))
		{
			ifCondition = "SkillActive=$" + skillConditionID;
		}
		
		if (goldBoost != 0f)
		{
			float[] boostedValues = new float[buffValues.Length];
			
			for (int idx = 0; idx < buffValues.Length; ++idx)
				boostedValues[idx] = buffValues[idx] * (1 + goldBoost);
			
			equippedGeneralBuffs.Add( new EquippedBuff(buffid, boostedValues, ifCondition, source) );
		}
		else
		{
			equippedGeneralBuffs.Add( new EquippedBuff(buffid, buffValues, ifCondition, source) );
		}
	}
	
	/// <summary>
	/// Registers the ability and gates the buff on a SquadAlive condition, which
	/// CheckStatConditionSingle evaluates later.
	/// </summary>
	public void EquipSquadPassiveAliveBuff( string buffid, float[] buffValues, MetaID squadID)
	{
		MonoSingletonAuto<MissionManager>.Instance.RegisterAbilityUsed(buffid);
		equippedGeneralBuffs.Add( new EquippedBuff(buffid, buffValues, "SquadAlive=$" + squadID.ToString(), EquippedBuff.SourceType.squadPassiveSkill) );
	}

	/// <summary>
	/// Registers the ability and gates the buff on a SquadActive condition, which
	/// CheckStatConditionSingle evaluates later.
	/// </summary>
	public void EquipSquadPassiveThisBuff( string buffid, float[] buffValues, MetaID squadID)
	{
		MonoSingletonAuto<MissionManager>.Instance.RegisterAbilityUsed(buffid);
		equippedGeneralBuffs.Add( new EquippedBuff(buffid, buffValues, "SquadActive=$" + squadID.ToString(), EquippedBuff.SourceType.squadPassiveSkill) );
	}
	
	/// <summary>
	/// Only squad-linked passives count as used abilities; barracks passives pass null and skip
	/// registration. No condition is attached.
	/// </summary>
	public void EquipSquadPassiveBuff( string buffid, float[] buffValues, MetaID squadID, EquippedBuff.SourceType source = EquippedBuff.SourceType.squadPassiveSkill )
	{
		if (squadID != null)
		{
			MonoSingletonAuto<MissionManager>.Instance.RegisterAbilityUsed(buffid);
		}
		equippedGeneralBuffs.Add( new EquippedBuff(buffid, buffValues, null, source) );
	}

	public void EquipOpponentBuff( string buffid, float[] buffValues, EquippedBuff.SourceType type)
	{
		opponentBuffs.Add( new EquippedBuff(buffid, buffValues, null, type) );
	}
	
	/// <summary>
	/// The four listed stats read the opponent buffs unless forceOwnBuffs is set. Every other stat
	/// reads the player's list.
	/// </summary>
	List<EquippedBuff> GetBuffList( string StatName, bool forceOwnBuffs = false )
	{
		if (!forceOwnBuffs && (StatName == "BuildingHP" || StatName == "BuildingATK" || StatName == "MinefieldAttack" || StatName == "BoosterEfficiency"))
			return opponentBuffs;
		
		return equippedGeneralBuffs;
	}
	

	/// <summary>
	/// Applies each list buff whose source type shares a flag with buffTypes, in list order, and
	/// then the owner building's booster buffs. Order matters because effects chain. Starting from
	/// 100, "20%" then "10" gives 130, while "10" then "20%" gives 132.
	/// </summary>
	public float ModifyStat( float value, string StatName, bool flashCard = true, 
							DamageReceiver damageHandler = null, DamageHandlerCarrier[] carriers = null, bool forceOwnBuffs = false, BuildingController ownerBuilding = null,
		                    EquippedBuff.SourceType	buffTypes	= EquippedBuff.SourceType.all )
	{
		List<EquippedBuff>	buffList = GetBuffList(StatName, forceOwnBuffs);
		foreach (EquippedBuff buff in buffList)
		{
			if ((buff.sourceType & buffTypes) != 0)
				value = ModifyStatBuff(buff, value, StatName, flashCard, damageHandler);
		}
		
		if (ownerBuilding != null && ownerBuilding.Buffs() != null)
		{
			foreach (KeyValuePair<GridLocation, List <EquippedBuff> > boosterBuffs in ownerBuilding.Buffs())
			{
				if (boosterBuffs.Value != null)
				{
					foreach (EquippedBuff buff in boosterBuffs.Value)
					{
						if ((buff.sourceType & buffTypes) != 0)
							value = ModifyStatBuff(buff, value, StatName, flashCard, damageHandler);
					}
				}
			}
		}
		

		return value;
	}
	
	/// <summary>
	/// Each index of modifyStat pairs with the same index of effectSub and conditionSub. An entry
	/// applies only if it names StatName and has a non-empty effect, and any non-empty condition
	/// must also pass CheckStatCondition. The result is clamped so it never drops below zero.
	/// </summary>
	protected float ModifyStatBuff( EquippedBuff buff, float value, string StatName, bool flashCard, DamageReceiver	damageHandler )
	{
		if (buff != null && buff.def != null && buff.def.modifyStat != null)
		{
			for ( int statIdx = 0; statIdx < buff.def.modifyStat.Length; ++statIdx )
			{
				if ( buff.def.modifyStat[statIdx] == StatName && buff.effectSub[statIdx] != String.Empty )
				{
					if (!( buff.conditionSub[statIdx] != String.Empty && !CheckStatCondition( buff.conditionSub[statIdx], damageHandler ) ))
					{
						if (flashCard)
						{
							buff.FlashCard();
						}
						
						string		modifyStr	= buff.effectSub[statIdx];
						
						// A definition effect that starts with "#" replaces the value with the
						// number after the first character of effectSub. Unparsable text leaves
						// the value unchanged.
						if (buff.def.effect[statIdx].StartsWith("#"))
						{
							float mod		= 0;	
							
							if ( float.TryParse( modifyStr.Substring(1, modifyStr.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture, out mod ) )
							{
								value = mod;
							}
						}
						else if (modifyStr.EndsWith("%"))
						{
							// A trailing percent scales the value: "20%" turns 50 into 60, and
							// "-50%" turns 50 into 25.
							float mod		= 0;	
							
							if ( float.TryParse( modifyStr.Substring(0, modifyStr.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture, out mod ) )
							{
								value *= ( 100 + mod ) / 100;
							}
						}
						else if (modifyStr.StartsWith("%"))
						{
							// A leading percent is read the same way, so "%20" also means plus
							// twenty percent.
							float mod		= 0;	
							
							if ( float.TryParse( modifyStr.Substring(1, modifyStr.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture, out mod ) )
							{
								value *= ( 100 + mod ) / 100;
							}
						}
						else
						{
							// Plain numbers are added. "-150" on 100 gives -50, which the final
							// clamp raises to 0.
							float mod		= 0;	
							
							if ( float.TryParse( modifyStr, NumberStyles.Float, CultureInfo.InvariantCulture, out mod ) )
							{
								value += mod;
							}
						}
					}
				}
			}
		}
		return Mathf.Max( 0, value );
	}
	
	/// <summary>
	/// Uses the weapon's attack damage handler and never forces own buffs.
	/// </summary>
	public string ModifyDamageString( string damageString, string modifyType, Weapon wproj, BuildingController ownerBuilding = null )
	{
		DamageAttacker		damageHandler	= wproj.attackDamageHandler;
	
		return ModifyDamageString(damageString, modifyType, damageHandler, wproj, false, ownerBuilding);
	}
	
	/// <summary>
	/// Appends each matching effect's text to damageString instead of computing a number. Booster
	/// buffs are added only when sourceTypes includes the boosterBuilding flag, and they are not
	/// filtered by source type any further.
	/// </summary>
	public string ModifyDamageString( string damageString, string modifyType, DamageHandlerBase handler, Weapon wproj = null, bool forceOwnBuffs = false, 
		                             BuildingController ownerBuilding = null, EquippedBuff.SourceType	sourceTypes	= EquippedBuff.SourceType.all )
	{
		List<EquippedBuff>	buffList = GetBuffList(modifyType, forceOwnBuffs);
		foreach (EquippedBuff buff in buffList)
		{
			if ((buff.sourceType & sourceTypes) != 0)
				damageString += GetBuffString(buff, modifyType, handler, wproj);
		}
		
		// World buffs are stored differently
		if (((sourceTypes & EquippedBuff.SourceType.boosterBuilding) != 0) && ownerBuilding != null && ownerBuilding.Buffs() != null)
		{
			foreach (KeyValuePair<GridLocation, List <EquippedBuff> > boosterBuffs in ownerBuilding.Buffs())
			{
				if (boosterBuffs.Value != null)
				{
					foreach (EquippedBuff buff in boosterBuffs.Value)
					{
						damageString += GetBuffString(buff, modifyType, handler, wproj);
					}
				}
			}
		}
		
		return damageString;
	}
	
	/// <summary>
	/// Returns each matching effect prefixed with a space, so effects "10%" and "5" give " 10% 5".
	/// When an entry has a condition, CheckConditionalEffect decides whether the effect is included
	/// and may also pass the failing parts to the handler.
	/// </summary>
	string GetBuffString( EquippedBuff buff, string modifyType, DamageHandlerBase handler, Weapon wproj )
	{
		string		damageString	= string.Empty;
		
		if (buff != null && buff.def != null)
		{
			for ( int statIdx = 0; statIdx < buff.def.modifyStat.Length; ++statIdx )
			{
				if ( buff.def.modifyStat[statIdx] == modifyType )
				{
					bool		conditionResult	= true;
					if (buff.conditionSub[statIdx] != string.Empty)
					{
						string condition = buff.conditionSub[statIdx];
						string conditionResultStr = buff.effectSub[statIdx];
						conditionResult = CheckConditionalEffect(condition, conditionResultStr, handler, wproj, buff.friendlyID);
					}
					
					if (conditionResult && buff.effectSub[statIdx] != string.Empty)
					{
						damageString	+= " " + buff.effectSub[statIdx];
					}
				}
			}
		}
		
		return damageString;
	}
	
	
	/// <summary>
	/// Splits the condition on "&amp;&amp;" and tests each part now against the weapon and the
	/// handler. Each part that fails becomes DamageConditions handed to the handler along with the
	/// effect text, and the method then returns false so the caller does not append the effect
	/// directly. It returns true only if every part passes now.
	/// </summary>
	public bool CheckConditionalEffect( string conditionStr, string modifyAmountStr, DamageHandlerBase handler, Weapon wproj, string friendlyID)
	{
		bool			copyEffectStr			= true;
		
		string[]		conditions				= conditionStr.Split( new string[] { "&&" }, StringSplitOptions.None );
		
		List<DamageHandlerBase.DamageCondition>	effectList				= new List<DamageHandlerBase.DamageCondition>();
		
		foreach (string condition in conditions)
		{
			if (!CheckDamageStringCondition(condition, wproj, handler))
			{
				copyEffectStr		= false;
				// Scans every ConditionType name except None for a substring match in the failed
				// part, and each match adds a condition.
				IList<string> values = EnumHelper.EnumNames( typeof(DamageHandlerBase.ConditionType) );
	
				foreach (string type in values)
				{
					if (type != "None")
					{
						int			typeIdx		= condition.IndexOf(type);
						if (typeIdx >= 0)
						{
							// The _ON type uses the text before it as a state name.
							if (type == "_ON")
							{
								string			name	= condition.Substring(0, typeIdx);
								effectList.Add( new DamageHandlerBase.DamageCondition(name) );
							}
							else
							{
								// The two characters after the type name select the comparison,
								// and the rest is the operand. For example, a type name followed
								// by ">%50" gives GreatherThan with 50. A prefix that is not
								// recognised adds nothing.
								string			statAmount			= condition.Substring(typeIdx + type.Length);
								
								DamageHandlerBase.ConditionComparison	comparison	= DamageHandlerBase.ConditionComparison.None;
								
								if (statAmount.StartsWith(">%"))
								{
									comparison			= DamageHandlerBase.ConditionComparison.GreatherThan;
								}
								else if (statAmount.StartsWith("<%"))
								{
									comparison			= DamageHandlerBase.ConditionComparison.LessThan;
								}
								else if (statAmount.StartsWith("=%"))
								{
									comparison			= DamageHandlerBase.ConditionComparison.Equals;
								}
								else if (statAmount.StartsWith("//"))
								{
									comparison			= DamageHandlerBase.ConditionComparison.Modulus;
								}
								else if (statAmount.StartsWith("=$"))
								{
									comparison			= DamageHandlerBase.ConditionComparison.EqualsString;
								}
								
								if (comparison != DamageHandlerBase.ConditionComparison.None)
								{
									if (comparison != DamageHandlerBase.ConditionComparison.EqualsString)
									{
										float countAmount	= 0;
										if (float.TryParse(statAmount.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out countAmount))
										{
											effectList.Add( new DamageHandlerBase.DamageCondition(
																	(DamageHandlerBase.ConditionType)EnumHelper.EnumIntValue(typeof(DamageHandlerBase.ConditionType), type),
														            comparison,
																	countAmount));
										}
									}
									else
									{
										// String comparisons are built only when a handler is
										// given. A DamageElement name becomes its enum value, and
										// any other text stays a string.
										if (handler != null)
										{
											if ( EnumHelper.Contains(typeof(DamageHandlerBase.DamageElement), statAmount.Substring(2)) )
											{
												effectList.Add( new DamageHandlerBase.DamageCondition(
																	(DamageHandlerBase.ConditionType)EnumHelper.EnumIntValue(typeof(DamageHandlerBase.ConditionType), type),
																	comparison,
																	EnumHelper.EnumIntValue(typeof(DamageHandlerBase.DamageElement), statAmount.Substring(2) ))
																);
											}
											else
											{
												effectList.Add( new DamageHandlerBase.DamageCondition(
																	(DamageHandlerBase.ConditionType)EnumHelper.EnumIntValue(typeof(DamageHandlerBase.ConditionType), type),
																	comparison,
																	statAmount.Substring(2))
																 );
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		
		if (effectList.Count > 0 && handler != null)
		{
			handler.AddConditionList(effectList, modifyAmountStr, friendlyID); 
		}

		return copyEffectStr;
	}
	
	// Need to be more specific and figure out which damage handler it is being checked against
	public bool CheckStatCondition( string condition, DamageReceiver damageHandler)
	{
		// Every "&&" part is evaluated, even after one has failed, and all of them must pass.
		string[]		conditions				= condition.Split( new string[] { "&&" }, StringSplitOptions.None );
		
		bool		conditionPassed				= true;
		
		foreach (string conditionStr in conditions )
			conditionPassed &= CheckStatConditionSingle(conditionStr, damageHandler);
		
		return conditionPassed;
	}
	
	bool CheckStatConditionSingle( string condition, DamageReceiver damageHandler)
	{
		// Checks the tokens in order. An HP match returns at once, but later matches overwrite
		// conditionPassed, so the last matching token decides. A part that matches no token fails.
		bool		conditionPassed				= false;
		int				opIndex						= 0;
		
		// If we need more complex if checks, we should impliment a proper parser!
		opIndex	= condition.IndexOf("HP");
		if ( opIndex >= 0)
		{
			Debug.LogError("CheckModifyStatCondition HP condition needs implementing");
			string	condSubStr	= condition.Substring(opIndex + ("HP").Length);
			float	condVal		= 0;
			
			float		hUnit		=  100;
			
			if (float.TryParse(condSubStr.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out condVal))
			{
				condSubStr		= condSubStr.Substring(0, 2);
				switch (condSubStr)
				{
				case "<%":
					conditionPassed	= hUnit < condVal;
					break;

				case ">%":
					conditionPassed	= hUnit > condVal;
					break;

				case "==":
					conditionPassed	= hUnit == condVal;
					break;
				}
			}
			return conditionPassed;
		}
		
		// Rand compares a uniform roll between 0 and 100. "Rand<%25" reads "<%" as the operator
		// and 25 as the bound, so it passes about a quarter of the time.
		opIndex	= condition.IndexOf("Rand");
		if ( opIndex >= 0)
		{
			string			lbMoveStrCond	= condition.Substring(opIndex + ("Rand").Length);
			float			compVal;
			if (float.TryParse(lbMoveStrCond.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out compVal))
			{
				float		randomVal		= UnityEngine.Random.Range(0.0f, 100.0f);
				lbMoveStrCond				= lbMoveStrCond.Substring(0, 2);

				switch (lbMoveStrCond)
				{
					case "<%":
						conditionPassed		= randomVal < compVal;
						break;
						
					case ">%":
						conditionPassed		= randomVal > compVal;
						break;
					
					case "==":
						conditionPassed		= randomVal == compVal;
						break;
				}
			}
		}
		
		// Needs a receiver; without one, the element check leaves the earlier result in place.
		opIndex	= condition.IndexOf("ourElement=$");
		if ( opIndex >= 0)
		{
			string	targetElementStr						= condition.Substring(opIndex + ("ourElement=$".Length));
			if (Enum.IsDefined(typeof(DamageHandlerBase.DamageElement), targetElementStr))
			{
				DamageHandlerBase.DamageElement targetElement = (DamageHandlerBase.DamageElement)Enum.Parse(typeof(DamageHandlerBase.DamageElement), targetElementStr);
				if (damageHandler != null)
				{
					conditionPassed = damageHandler.GetDamageElement() == targetElement;
				}
			}
		}

		opIndex	= condition.IndexOf("BoosterActive=$");
		if ( opIndex >= 0)
		{
			conditionPassed		= BuildingController.IsBoosterActive(condition.Substring(opIndex + ("BoosterActive=$".Length)));
		}
		
		opIndex	= condition.IndexOf("SquadAlive=$");
		if ( opIndex >= 0)
		{
			string targetKey = condition.Substring(opIndex + ("SquadAlive=$".Length));
			// The implicit string conversion wraps the key text as a MetaID, matching the
			// squadID.ToString() text that the squad passive methods wrote into the condition.
			MetaID squadSetupKey = targetKey;
			
			conditionPassed	= MonoSingletonAuto<SquadController>.Instance.IsSquadAlive(squadSetupKey);
		}
		
		opIndex	= condition.IndexOf("SquadActive=$");
		if ( opIndex >= 0)
		{
			string targetKey = condition.Substring(opIndex + ("SquadActive=$".Length));
			MetaID squadSetupKey = targetKey;
			
			conditionPassed	= MonoSingletonAuto<SquadController>.Instance.IsSquadActive(squadSetupKey);
		}
		
		
		// squadElementMatch_ON is checked before the general _ON case because it also contains
		// _ON. Other states are compared in uppercase against the receiver's active keys.
		if (damageHandler != null)
		{
			opIndex	= condition.IndexOf("squadElementMatch_ON");
			if ( opIndex >= 0)
			{
				conditionPassed		= MonoSingletonAuto<SquadManager>.Instance.allSquadElementMatch;
			}
			else
			{
				opIndex	= condition.IndexOf("_ON");
				if ( opIndex >= 0)
				{
					string	conditionState	= condition.Substring(0, opIndex);

					conditionPassed = damageHandler.activeKeys.ContainsKey( conditionState.ToUpper() );
				}
			}
		}
		
		
		return conditionPassed;
	}
	
	/// <summary>
	/// Returns true as soon as any recognised token matches. A part that matches no token, or whose
	/// check fails, returns false.
	/// </summary>
	bool CheckDamageStringCondition( string condition, Weapon wproj, DamageHandlerBase handler )
	{
		int				opIndex						= 0;
	
		opIndex	= condition.IndexOf("EnemyWeap=");
		if ( opIndex >= 0)
		{
			string	wepStr	= condition.Substring(opIndex + ("EnemyWeap=").Length);
			if (wproj != null && wproj.WeaponDBInstance != null)
			{
				string		wepName	= wproj.WeaponDBInstance.weaponType.ToString();
				
				if (wepStr == wepName)
				{
					return true;
				}
			}
		}
		
		opIndex	= condition.IndexOf("Weapon=");
		if ( opIndex >= 0)
		{
			// The Weapon= check ignores case and treats assaultrifle as automatic, so
			// "Weapon=Automatic" matches an assault rifle.
			string	wepStr	= condition.Substring(opIndex + ("Weapon=").Length).ToLower();
			if (wproj != null && wproj.WeaponDBInstance != null)
			{
				string		wepName	= wproj.WeaponDBInstance.weaponType.ToString().ToLower();
				if (wepName == "assaultrifle")
				{
					wepName = "automatic";
				}
				
				if (wepName == wepStr)
				{
					return true;
				}
			}
		}
		
		opIndex	= condition.IndexOf("Enemy=");
		if ( opIndex >= 0)
		{
			string enemyType	= condition.Substring(opIndex + ("Enemy=").Length);
			
			if (wproj != null)
			{
				// Walks up from the weapon's transform to the nearest CharController. It matches
				// only enemy controllers whose damageReceiveString contains the type plus _ON.
				Transform		tran			= wproj.transform;
				CharController	charController	= null;
				
				while (tran != null && charController == null)
				{
					charController = tran.GetComponent<CharController>();
					tran = tran.parent;
				}
				
				if (charController != null)
				{
					EnemyBaseController	enemyController	= charController as EnemyBaseController;
					if (enemyController != null && enemyController.damageReceiveString.Contains( enemyType + "_ON" ))
					{
						return true;
					}
				}
			}
		}
		
		// The state is checked first on the given handler and then on the weapon's attack handler,
		// in uppercase both times.
		opIndex	= condition.IndexOf("_ON");
		if ( opIndex >= 0)
		{
			string	conditionState	= condition.Substring(0, opIndex);
			if (handler != null && handler.activeKeys.ContainsKey( conditionState.ToUpper() ) )
			{
				return true;
			}
			
			if (wproj != null && wproj.attackDamageHandler != null && wproj.attackDamageHandler.activeKeys.ContainsKey( conditionState.ToUpper() ) )
			{
				return true;
			}
		}
		
		return false;
	}
}
