/*
 * Holds a hero card's serialized stats, limits and appearance fields, and pools its strings once
 * Unity has deserialized it. The static helpers read the profile's hero cards and use only the
 * first one. They return null when the profile has none, and otherwise that card, or its
 * definition looked up by FID through CardDefinitionManager.
 */
using UnityEngine;

[System.Serializable]
public class HeroCardDefinition : CardDefinition, ISerializationCallbackReceiver 
{
	public int			level						= 0;
	public float		hitPointsMod				= 0.0f;
	public float		attackPointsMod				= 0.0f;
	public float		speed						= 0.0f;
	public string		skinID						= null;
	public string		baseID						= null;
	public int[]		deckSizeLimits				= null;
	public int[]		levelColour					= null;
	public string		cardIcon					= null;
	public string		cardModel					= null;
	public float		baseHP						= 0.0f;
	
	
	public void OnBeforeSerialize ()
	{
	}
	public void OnAfterDeserialize ()
	{
		PoolBaseStrings();
		baseID = GlobalStringCache.String(baseID, typeof(HeroCardDefinition), "baseID");
	}



	public static MetaCard GetHeroCard()
	{
		MetaCard[] herocards = MonoSingletonAuto<ProfileManager>.Instance.HeroCardCards();
		if (herocards.Length == 0)
		{
			return null;
		}
		
		return herocards[0];
	}
	
	public static HeroCardDefinition GetHeroCardDefinition()
	{
		MetaCard[] herocards = MonoSingletonAuto<ProfileManager>.Instance.HeroCardCards();
		if (herocards.Length == 0)
		{
			return null;
		}
		
		return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(herocards[0].FID);
	}
}
