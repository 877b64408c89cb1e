/*
 * A squad card definition is read by Unity serialization and computes stats for a player's squad
 * card. Each definition names a base definition through baseID, which supplies the HP and attack
 * ranges and acts as a fallback for the icon, skin and weapons. The static helpers resolve the
 * card's definition from its FID and then the base from that definition's baseID before doing the
 * maths. Level progression follows the levelUpID chain, and each walk stops once rank or level
 * stops rising.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using UnityEngine;
using System;
 
[System.Serializable] 
public class SquadCardDefinition : CardDefinition, ISerializationCallbackReceiver
{
    public int rank;
    public int level;
    public float hitPointsMod;
    public float attackPointsMod;
    public float speed;

    // Art Assets
    public string skinID;
    public string baseID;

    // Upgrade Assets
    public int levelUpTime;

    // Stats
    public int[] initialHitPoints;
    public int[] initialAttackPoints;

    public string[] initialWeapon;
    public string[] initialSkill;
    public string[] validBuffs;

    public string prestigeID;
    public string[] prestigeCost;
    public string[] sellReward;

    public string cardIcon;
    public string cardModel;
    public string groupName;

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        // The inherited strings are pooled first, then this class's own string fields are passed
        // through the shared string cache once deserialization is done.
        PoolBaseStrings();

        baseID = GlobalStringCache.String(baseID, typeof(SquadCardDefinition), "baseID\t\t");
        cardModel = GlobalStringCache.String(cardModel, typeof(SquadCardDefinition), "cardModel\t");
        GlobalStringCache.Strings(validBuffs, typeof(SquadCardDefinition), "validBuffs\t\t");
        GlobalStringCache.Strings(sellReward, typeof(SquadCardDefinition), "sellReward\t\t");
    }

    public int GetHP( MetaCard squadCard, SquadCardDefinition baseDef )
    {
        // BaseHP interpolates between initialHitPoints[0] and [1], so both arrays need at least
        // two entries; for example BaseHP 0.5 over [100,200] gives 150. hitPointsMod works as a
        // percentage: 150 × 120 × (1 + 2 prestige × 0.1) / 100 gives 216 after the final floor.
        int hp = Mathf.FloorToInt( squadCard.BaseHP * ( baseDef.initialHitPoints[1] - baseDef.initialHitPoints[0] ) + baseDef.initialHitPoints[ 0 ] );

        return Mathf.FloorToInt( hp
                               * this.hitPointsMod
                               * (1f + ( squadCard.PrestigeLevel * MetaConstsManager.metaConsts.squadHPScalePerPrestige ))
                               / 100f
                               );
    }

    public float GetATK(MetaCard squadCard, SquadCardDefinition baseDef )
    {
        // This follows the same interpolation as GetHP, but after the first floor the scaled
        // attack is returned as a float without rounding.
        int ap = Mathf.FloorToInt( squadCard.BaseAP * ( baseDef.initialAttackPoints[1] - baseDef.initialAttackPoints[0] ) + baseDef.initialAttackPoints[ 0 ] );        

        return ap
            * this.attackPointsMod
            * (1.0f + ( squadCard.PrestigeLevel* MetaConstsManager.metaConsts.squadAPScalePerPrestige ))
            / 100.0f ;
    }

    public static float GetATK(MetaCard squadCard)
    {        
        // The card's FID gives its own definition, whose baseID then gives the base that holds the
        // stat ranges.
        SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(squadCard.FID);
        SquadCardDefinition baseDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(cardDef.baseID);

        return cardDef.GetATK(squadCard, baseDef);
    }
    
    public static float GetHP(MetaCard squadCard)
    {        
        SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(squadCard.FID);
        SquadCardDefinition baseDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(cardDef.baseID);

        return cardDef.GetHP(squadCard, baseDef);
    }

    public static DamageHandlerBase.DamageElement GetATKType( MetaCard squadCard )
    {
        return MenuMode_Helpers.GetWeaponDamageType( squadCard.Weapon );
    }
    
    /// <summary>
    /// These stats include buffs, unlike GetHP and GetATK. HP goes through the "SquadHP" stat buff,
    /// and attack is resolved through a player-owned DamageAttacker for the weapon's element.
    /// </summary>
    public static void GetUIStats(MetaCard squadCard, out string baseFID, out string cardIcon, out int rank, out int level, out int hp, out float atk, out DamageHandlerBase.DamageElement attackType )
    {
        SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(squadCard.FID);   
        SquadCardDefinition baseDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>( cardDef.baseID );

        // check for defaults for card icon
        baseFID = cardDef.baseID;
        // The icon is taken from this card, else from the base definition, else it is left empty;
        // null and zero-length strings both count as missing.
        cardIcon = cardDef.cardIcon != null && cardDef.cardIcon.Length > 0 ? cardDef.cardIcon : baseDef.cardIcon != null && baseDef.cardIcon.Length > 0 ? baseDef.cardIcon : string.Empty;
        rank = cardDef.rank;
        level = cardDef.level;

        float hpBase = cardDef.GetHP(squadCard, baseDef);
        atk = cardDef.GetATK(squadCard, baseDef);
        attackType = MenuMode_Helpers.GetWeaponDamageType( squadCard.Weapon );

        // The receiver is parsed with the weapon's element and an empty string, then passed to the
        // HP buff calculation.
        DamageReceiver recv = new DamageReceiver();
        recv.ParseReceiver( attackType, string.Empty );

        hp = Mathf.FloorToInt(MonoSingletonAuto<BuffManager>.Instance.ModifyStat(hpBase, "SquadHP", false, recv, null, false, null, EquippedBuff.SourceType.all));
        
        DamageAttacker attacker = new DamageAttacker();
        attacker.SetOwner( DamageHandlerBase.Owner.Player );

        // The "SquadAttack" buff damage string starts from empty. It is then parsed together with
        // the raw attack, and the damage resolved for the weapon element's name replaces atk.
        string barrelModded = MonoSingletonAuto<BuffManager>.Instance.ModifyDamageString( 
            string.Empty, 
            "SquadAttack", 
            attacker, 
            null, 
            false, 
            null, 
            EquippedBuff.SourceType.all);

        attacker.ParseAttacker( attackType, atk, barrelModded, null );
        atk = attacker.GetResolvedDamage( attackType.ToString());
    }

    // gets the max level this card can prestige to
    public SquadCardDefinition GetMaxLevelDef()
    {
        // The walk starts at the definition this one levels up into, not at this one, and it keeps
        // the rank of that first step.
        SquadCardDefinition lastDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(this.levelUpID);
        int currentRank = lastDef.rank;

        while (!string.IsNullOrEmpty(lastDef.levelUpID))
        {
            SquadCardDefinition next = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(lastDef.levelUpID);
            
            // Stops at the end of the current rank, or where the level does not rise, so the walk
            // cannot loop forever on a chain that goes back on itself.
            if (next == null || currentRank != next.rank || next.level <= lastDef.level)
            {
                break;
            }

            lastDef = next;
        }
        return lastDef;
    }

    public List<CommodityAmount> GetLevelUpCost()
    {
        // levelUpCost is parsed as a cost string under the "BuildCost" context.
        return CommodityAmount.CostStringToCommodityList(this.levelUpCost, "BuildCost");        
    }

    public CommodityAmount GetImmediateLevelUpCost()
    {
        // The instant-completion cost is worked out from the buffed level-up time, so time buffs
        // also change this price.
        return CommodityAmount.GetImmediateLevelUpCost(levelUpCost, "BuildCost", GetBuffedLevelUpTime() );
    }
    
    public TimeSpan GetBuffedLevelUpTime()
    {
        // levelUpTime is in seconds and goes through "PromoteTime" buffs before it becomes a
        // TimeSpan.
        float prestigeTime = MonoSingletonAuto<BuffManager>.Instance.ModifyStat( this.levelUpTime, "PromoteTime", true, null, null, false, null, EquippedBuff.SourceType.all);
        
        return TimeSpan.FromSeconds( prestigeTime );
    }

    public string BaseDefinitionFriendlyID()
    {
        string ourID = friendlyID;
        // Only the part before the first underscore is kept, so "rifle_2_1" gives "rifle"; an ID
        // with no underscore is returned unchanged.
        if (ourID.Contains('_'))
            return ourID.Substring(0, ourID.IndexOf('_'));
        return ourID;
    }

    public List<string> AllWeaponIDs(SquadCardDefinition baseDef)
    {
        List<string> weaponIDs = new List<string>();
              
        string[] weps = this.initialWeapon;

        // A null or empty weapon list on this card falls back to the base definition's list.
        if (weps == null || weps.Length == 0)
            weps = baseDef.initialWeapon;
    
        // The IDs are copied into a new list, so callers can change the result without touching
        // the definition's array.
        foreach (string weaponID in weps)
        {
            weaponIDs.Add(weaponID);
        }

        return weaponIDs;
    }

    public static MetaCard CardInstanceDelegate( CardDefinition def, MetaCard card, object initialiser )
    {
        // The initialiser must be a string because the direct cast throws otherwise; it becomes
        // the card's FID, and the card's AP and HP start at zero.
        card.FID = (string) initialiser;

        SquadCardDefinition squadDef = def as SquadCardDefinition;
        SquadCardDefinition baseDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>( squadDef.baseID );

        card.AP = 0f;
        card.HP = 0f;

        return card;
    }

    public string SkinID()
    {
        if (!string.IsNullOrEmpty(skinID))
        {
            return skinID;
        }
        else
        {
            SquadCardDefinition baseDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>( baseID );
            // If the base is missing or has no skin, an empty string is returned instead of null.
            if (baseDef == null || string.IsNullOrEmpty(baseDef.skinID))
            {
                return System.String.Empty;
            }
            return baseDef.skinID;
        }
    }

    /// <summary>
    /// This walk starts at cardDef itself and keeps going while rank rises, or while level rises
    /// within the same rank. For example 1:1 → 1:2 → 2:1 → 1:3 returns rank 2.
    /// </summary>
    public static int GetMaxRank(SquadCardDefinition cardDef)
    {
        int rank = cardDef.rank;
        int level = cardDef.level;

        while (cardDef.levelUpID != null && cardDef.levelUpID.Length > 0)
        {
            cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(cardDef.levelUpID);
            // Stops when the chain steps back in rank, or does not rise in level within a rank,
            // which prevents a loop on a cyclic chain.
            if (cardDef.rank < rank || ((cardDef.rank == rank) && cardDef.level <= level))
            {
                break;
            }
            rank = cardDef.rank;
            level = cardDef.level;
        } 
        return rank;
    }

    /// <summary>
    /// This walk starts at cardDef itself and stays inside its rank while level rises. For example
    /// 1:1 → 1:2 → 1:3 → 2:1 returns level 3.
    /// </summary>
    public static int GetMaxLevel(SquadCardDefinition cardDef)
    {
        int rank = cardDef.rank;

        while (!string.IsNullOrEmpty(cardDef.levelUpID))
        {
            SquadCardDefinition nextDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(cardDef.levelUpID);
            if (nextDef.rank != rank || nextDef.level <= cardDef.level)
            {
                break;
            }
            cardDef = nextDef;
        }
        return cardDef.level;
    }
}
