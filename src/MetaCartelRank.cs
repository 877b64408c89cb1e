/// <summary>
/// A member's rank in a cartel, sent as its number. Setting Banished removes the member.
/// </summary>
public enum MetaCartelRank
{
	Unknown = 0,
	Banished = 1,
	Member = 2,
	Elder = 3,
	Leader = 4,
}
