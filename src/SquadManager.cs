/*
 * Player squad cards are turned into enemy-definition strings for the encounter system, one string
 * per card in list order. BuildSquadDeck also stores the squad's total attack and HP and whether
 * every weapon shares one damage element in public fields, which others read after a build.
 * ValidateBarracksCards makes sure the default barracks has squad cards attached and reports the
 * outcome through a callback with an error flag.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;


public class SquadManager : MonoSingletonAuto<SquadManager>
{
    /// <summary>
    /// Undefined until a known weapon is seen during a build.
    /// </summary>
    public DamageHandlerBase.DamageElement  firstSquadElement;
    /// <summary>
    /// These four fields are reset at the start of every BuildSquadDeck, so they only describe the
    /// most recent build.
    /// </summary>
    public bool allSquadElementMatch;
    public int totalSquadATK;
    public int totalSquadHP;

    // builds the relevant stuff for state
    public List<string> BuildSquadDeck( List<MetaCard> squadCards, int numGold )
    {
        List<string> squadConfig = new List<string>(4);

        totalSquadATK = 0;
        totalSquadHP = 0;

        // The tutorial mission scaling applies to HP only; with no active mission, HP is left
        // unscaled.
        float mod = 1.0f;
        if ( MissionManager.ActiveMissionInstance != null )
        {
            mod = MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialMissionScaling( MissionManager.ActiveMissionInstance.missionUID, MissionManager.ActiveMissionInstance.missionStat.Stage );
        }

        int goldCounter = 0;
        allSquadElementMatch = true;
        firstSquadElement = DamageHandlerBase.DamageElement.Undefined;

        foreach (MetaCard card in squadCards)
        {
            List<string> weps = new List<string>();            
            SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(card.FID);
            // Here the base is found from the friendly-ID prefix rather than from baseID.
            SquadCardDefinition baseCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(cardDef.BaseDefinitionFriendlyID());

            int hp = Mathf.FloorToInt( cardDef.GetHP( card, baseCardDef ) * mod );
            int attack = Mathf.FloorToInt(cardDef.GetATK( card, baseCardDef ));
            // Aggression, armour and fire rate are the same fixed values for every squad member.
            int agg = 10;
            int armour = 0;
            int firerate = 1;

            string archetype = MonoSingletonAuto<EnemyManager>.Instance.ArchetypeFromSkinID(cardDef.SkinID());
            string weapon = card.Weapon;

            // The post-increment boosts the first numGold cards in list order; with numGold 2,
            // cards 0 and 1 get the gold multipliers, applied after the tutorial HP scaling.
            if (goldCounter++ < numGold)
            {
                attack = Mathf.FloorToInt(attack * MetaConstsManager.metaConsts.goldSquadAttackBoost);              
                hp = Mathf.FloorToInt(hp * MetaConstsManager.metaConsts.goldSquadHPBoost);
            }

            // The totals include the gold boosts but no buffs.
            totalSquadATK += attack;
            totalSquadHP += hp;

            WeaponDatabase.WeaponDBItem weaponItem = WeaponDatabase.GetWeaponByID( weapon );
            if (weaponItem != null)
            {
                // The first known weapon sets the element. Any later different element, or any
                // weapon not in the database, clears the match flag. An empty squad leaves the
                // flag true.
                if (firstSquadElement == DamageHandlerBase.DamageElement.Undefined)
                {
                    firstSquadElement = weaponItem.GetDamageElement();
                }
                else
                {
                    if (firstSquadElement != weaponItem.GetDamageElement())
                    {
                        allSquadElementMatch = false;
                    }
                }                
            }
            else
            {
                allSquadElementMatch = false;
            }

            // DPS2 is always 0, and each squad member carries exactly one weapon.
            string config = BuildEnemyDef( hp, attack, 0, agg, armour, firerate, archetype, new List<string>() { weapon } );
            squadConfig.Add(config);

        }

        return squadConfig;
    }

    public void ValidateBarracksCards(Action<bool> del)
    {

        MetaCard[] allBarrackCards = MonoSingletonAuto<ProfileManager>.Instance.Cards( ProfileManager.BarrackCardType );

        for( int i = 0; i < allBarrackCards.Length; i++)
        {
            MetaCard barrack = allBarrackCards[i];
            
            // Only the default barracks with nothing assigned is filled in; any other barracks is
            // left alone, and del(false) is reported.
            if (barrack.FID == DefaultBarracksID())
            {
                if (barrack.AssignedIIDs == null || barrack.AssignedIIDs.Length == 0)
                {
                    MetaCard[] squadCards = MonoSingletonAuto<ProfileManager>.Instance.Cards( ProfileManager.SquadCardType );
                    List<MetaID> iids = new List<MetaID>();
                    BarrackCardDefinition barrackDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BarrackCardDefinition>(barrack.FID);

                    // With fewer squad cards than slots, an error is logged and reported as true,
                    // and nothing is attached.
                    if (squadCards.Length < barrackDef.squadSlots)
                    {
                        Debug.LogError("SQUAD SIZE / DEFAULT BARRACK MISMATCH!");
                        del(true);
                        return;
                    }

                    // The first squadSlots squad cards in profile order are attached.
                    for (int j = 0; j < barrackDef.squadSlots; ++j)
                    {
                        iids.Add(squadCards[j].IID);
                    }

                    MonoSingletonAuto<ProfileManager>.Instance.RequestAttachIIDs(barrack.IID, iids.ToArray(), (bool err) => {del(err); });                  
                    // Returning here stops del(false) from also firing; del is called later from
                    // the attach callback with its error flag.
                    return;
                }
            }
        }
        del(false);
    }

    public string DefaultBarracksID()
    {
        return "barrackTutorial_0_0";
    }

    // make a string that sets up a squad enemy correctly for EncounterEnemyStat to parse
    // e.g. "enemy:entrl|H:250|DPS:80|DPS2:20|AGG:25|ARM:0|FRQ1|WEP:TEMP"
    private string BuildEnemyDef( int hp, int dps, int dps2, int agg, int arm, int frq, string arch, List<string> weps )
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("enemy:");
        stringBuilder.Append(arch);
        stringBuilder.Append("|H:");            stringBuilder.Append(hp.ToString());
        stringBuilder.Append("|DPS:");          stringBuilder.Append(dps.ToString());
        stringBuilder.Append("|DPS2:");         stringBuilder.Append(dps2.ToString());
        stringBuilder.Append("|AGG:");          stringBuilder.Append(agg.ToString());
        stringBuilder.Append("|ARM:");          stringBuilder.Append(arm.ToString());
        // The rate is written as an integer followed by ".0", so 1 becomes "FRQ:1.0".
        stringBuilder.Append("|FRQ:");          stringBuilder.Append(frq.ToString()); stringBuilder.Append(".0");
        if (weps.Count > 1)
        {
            Debug.Log("Multiple weapons beign added in BuildEnemyDef " + weps.Count);
        }

        foreach (string wep in weps)
        {                  
            // Each weapon gets its own WEP segment.
            stringBuilder.Append("|WEP:"+ wep);
        }
        
        // Every squad definition ends with the squad attacker AI segment.
        stringBuilder.Append("|AI:gs_squad_attacker");

        return stringBuilder.ToString();
    }
    
}
