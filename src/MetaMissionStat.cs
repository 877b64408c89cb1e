/// <summary>
/// The player's (or a cartel member's) progress in one mission, keyed by the mission's hash.
/// </summary>
public class MetaMissionStat
{
	public string	Hash;
	public int		Stage;					// current stage index
	public int		Played;					// plays this cycle
	public int		Won;					// wins this cycle
	public int		TotalWon;				// wins ever
	public int		KilledBoss;				// boss kills this cycle
}
