using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Globalization;
using ZALVATIA;

[Serializable]
public class SquadSkillDefinition
{
	public string friendlyID;		        //e.g. "BaseDamageBoost"
	public int uses;			            //total number of times the skill can be used, -1 for infinite
	public float duration;			        //in seconds
	public float cooldown;			        //in seconds
	public string tense;			        //player action we're controlling
	public string triggerCondition;	        //condition that will cause the skill to begin if it's otherwise ready to go
	public string damageElement;	        //element type this skill causes damage as, eg. Air/Earth/etc
	public string[] buffs;			        //types of buff eg. DamageMult
	public float[] buffValues;		        //how big the buffs should be
	public float attackScale;		        //scale factor for the squad's base attack
	public string[] conditions;		        //which enemy/player actions are we controlling - see Expression for vocab
	public string[] effects;		        //what we want them to be
	public string[] targets;		        //targeting that includes squad/enemy/building/all
	public string effectName;		        //use squadskilltimeline - array lists for which animations and which particle effects to use on casting & on targets
	public string[] extraEffects;			//extra effects that can be added to the skill - e.g. "SquadHealth<50%"

	public int repeatDamageCount;		    //includes +ve damage or -ve heal
	public float repeatDamageInterval;
}

/// <summary>
/// A skill as equipped by one member, with its timers, use count and the trigger and extra effects
/// parsed from its definition.
/// </summary>
public class EquippedSkill
{
	public enum TriggerCondition
	{
		None,
		OnCoverPoint,
		OnSquadHealth,
		OnClick = None	// no automatic trigger: the player's skill button starts it
	}

	public enum ExtraEffect
	{
		None,
		SquadHealth,
		DisableSkills,
		ResetSkills
	}

	public string friendlyID;               //ID of the player skill - links into skills definitions from CSV
	public SquadSkillDefinition def;	    //deprecated - we'll fill it in at init
	public string[] conditionSub;		    //there's a finite list of valid enemy and player actions we can 
	public string[] effectSub;		        //control - this tells us what effect we want each to have
	public GameObject timeline;		        //which animation & particle effects will we use on cast/damage
	public float squadAttack;		        //the squad's attack stat at the time this was equipped
	public float durationTimer;		        //has the skill had its effect for the requisite amount of time?
	public float cooldownTimer;		        //have we been waiting to use this skill from last equip?
	public MetaID ownerID;                  //who's the squad member who owns this skill?
	public bool triggerAnim;		        //has this skill been anim'ed already or is this the first time?
	public float wepAnimType;              
	public List<GameObject> individualEffects;      //so we can destroy any particles we instantiated when we're done with the skill
	public int usedCount;			        //how many times the skill has been used (def.uses == -1 means infinite uses)

	public int hudSlot;

	public TriggerCondition triggerCondition;
	public float triggerConditionValue;

	public ExtraEffect[] extraEffect;
	public float[] extraEffectValue;

	public bool includeSkillDefScale;

	public EquippedSkill(string fID, float attack, float[] values = null, MetaID ownerID = null)
	{
		friendlyID = fID;
		def = SquadSkillManager.Instance.GetSkillDef(fID);

		squadAttack = attack;

		durationTimer = 0f;
		cooldownTimer = 0f;

		this.ownerID = ownerID;

		triggerAnim = false;

		usedCount = 0;

		// not sure if this has to be bound to squad slot when we create the skill. I can't remember why it would matter so I'll go with this for now
		hudSlot = 0;

		individualEffects = new List<GameObject>();

		this.includeSkillDefScale = true;

		if (def != null)
		{
			// The condition and effect arrays are padded to the same length with empty strings, so
			// the pairs line up by index.
			int maxLength = Mathf.Max((def.conditions == null) ? 0 : def.conditions.Length, (def.effects == null) ? 0 : def.effects.Length);

			conditionSub = new string[maxLength];
			effectSub = new string[maxLength];

			for (int i = 0; i < maxLength; ++i)
			{
				conditionSub[i] = (def.conditions != null && i < def.conditions.Length) ? def.conditions[i] : string.Empty;
				effectSub[i] = (def.effects != null && i < def.effects.Length) ? def.effects[i] : string.Empty;
			}
		}

		if (def == null || string.IsNullOrEmpty(def.triggerCondition))
		{
			triggerCondition = TriggerCondition.None;
			triggerConditionValue = 0.0f;
		}
		else
		{
			// handle any extra trigger condition parsing

			const string squadHealthTag = "OnSquadHealth<";
			// "OnSquadHealth<50" gives the value 50. Text that does not parse leaves the trigger
			// at None.
			int squadHealth = def.triggerCondition.IndexOf(squadHealthTag);
			if (squadHealth >= 0)
            {
				if (float.TryParse(def.triggerCondition.Substring(squadHealth + squadHealthTag.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out triggerConditionValue))
                {
					triggerCondition = TriggerCondition.OnSquadHealth;
                }
			}
			else if (def.triggerCondition.IndexOf("OnCoverPoint") >= 0)
            {
				triggerCondition = TriggerCondition.OnCoverPoint;
            }
		}

		if (def != null && def.extraEffects != null)
		{
			int extraEffectIndex = 0;
			// Entries that don't parse are not written. Their slots stay None and sit at the end
			// of the array, not at their own index.
			extraEffect = new ExtraEffect[def.extraEffects.Length];
			extraEffectValue = new float[def.extraEffects.Length];

			foreach (string extra in def.extraEffects)
			{
				int squadHealth = extra.IndexOf("SquadHealth");
				if (squadHealth >= 0)
				{
					float threshold = 0.0f;
					// The number is read after "SquadHealth" with any comparison sign and "%" trimmed,
					// so "SquadHealth<50%" gives 50.
					if (float.TryParse(extra.Substring(squadHealth + "SquadHealth".Length).Trim('<', '>', '=', '%', ' '), NumberStyles.Float, CultureInfo.InvariantCulture, out threshold))
					{
						extraEffect[extraEffectIndex] = ExtraEffect.SquadHealth;
						extraEffectValue[extraEffectIndex] = threshold;
						++extraEffectIndex;
					}
				}
				else if (extra.StartsWith("DisableSkills"))
				{
					extraEffect[extraEffectIndex] = ExtraEffect.DisableSkills;
					++extraEffectIndex;
				}
				else if (extra.StartsWith("ResetSkills"))
                {
					extraEffect[extraEffectIndex] = ExtraEffect.ResetSkills;
					extraEffectValue[extraEffectIndex] = 0.0f;
					// A missing or invalid number leaves the value at 0.
					float.TryParse(extra.Substring("ResetSkills".Length), NumberStyles.Float, CultureInfo.InvariantCulture, out extraEffectValue[extraEffectIndex]);
					++extraEffectIndex;
				}
			}
        }
	}

	/// <summary>
	/// Collects objects by target keyword. Enemies come from under the active building and from the
	/// enemy partition, with duplicates skipped. The squad part does not check for duplicates.
	/// </summary>
	public List<GameObject> GetTargetList()
	{
		List<GameObject> targetsList = new List<GameObject>();

		if (def != null && def.targets != null && def.targets.Count() > 0)
		{
			BuildingController bc = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(true);
			if (def.targets.Contains("enemy"))
			{
				if (bc != null)
				{
					EnemyBaseController[] infBattleEnemies = bc.gameObject.GetComponentsInChildren<EnemyBaseController>();
					for (int i = 0; i < infBattleEnemies.Length; i++)
					{
						EnemyBaseController ebc = infBattleEnemies[i];
						targetsList.Add(ebc.gameObject);
					}
				}
				GameObject partition = SceneManager.GetPartition(PartitionID.Enemy);
				if (partition)
				{
					foreach (Transform t in partition.transform)
					{
						if (t != null && !targetsList.Contains(t.gameObject))
						{
							targetsList.Add(t.gameObject);
						}
					}
				}
			}
			if (def.targets.Contains("building"))
			{
				if (bc != null)
				{
					targetsList.Add(bc.gameObject);
				}
			}
			if (def.targets.Contains("squad"))
			{
				List<EnemyBaseController> squadControllers = MonoSingletonAuto<SquadController>.Instance.GetSquad();
				for (int i = 0; i < squadControllers.Count; i++)
				{
					EnemyBaseController sbc = squadControllers[i];
					targetsList.Add(sbc.gameObject);
				}
			}
		}

		return targetsList;
	}

	/// <summary>
	/// Effects collected here belong to this skill, which destroys them when it finishes.
	/// </summary>
	public void AddEffect(GameObject effect)
	{
		individualEffects.Add(effect);
	}
}
