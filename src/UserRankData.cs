/// <summary>
/// Rank values of a player. A Rank is a count (1 for the first rank) and converts to int
/// wherever one is taken, such as the minimum card count of MetaGachaManager.ExpandReward.
/// </summary>
public class UserRankData
{
	public struct Rank
	{
		int value;

		public static explicit operator Rank( int value )
		{
			Rank rank;
			rank.value = value;
			return rank;
		}

		public static implicit operator int( Rank rank )
		{
			return rank.value;
		}
	}
}
