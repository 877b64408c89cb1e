using System.Collections.Generic;
using LitJson;

/// <summary>
/// Another player's profile as the server shows it: for a PvP opponent, revenge target, island
/// inspection or a transfer-code preview. Its fields are read by name (ProfileTransferUtil looks
/// them up by reflection), so they stay public fields.
/// </summary>
public class MetaProfilePeek
{
	public MetaUTF8String	Name;
	public MetaUTF8String	CartelName;				// null when not in a cartel
	public MetaID			CartelUID;
	public int				Icon;					// cartel icon index
	public int				WinTrophy;				// trophies won by a full win against this base
	public int				LoseTrophy2;			// trophies lost by a full loss against this base
	public string			Winnable;				// compressed path rewards, as IslandCards reads them
	public List<string>		Troops;					// troop FIDs, paired with TroopCount
	public List<int>		TroopCount;
	public MetaCard[]		Cards;

	/// <summary>
	/// Cards arrive packed as ProfileManager's own cards do: each one's fields are in the JSON text
	/// of its J field. This rebuilds every card from that text; cards without J stay as they are.
	/// </summary>
	public void UnpackCards()
	{
		if( Cards == null )
		{
			return;
		}
		for( int i = 0; i < Cards.Length; ++i )
		{
			if( Cards[i] != null && !string.IsNullOrEmpty( Cards[i].J ) )
			{
				Cards[i] = JsonMapper.ToObject<MetaCard>( Cards[i].J );
			}
		}
	}
}
