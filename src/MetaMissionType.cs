/// <summary>
/// How a running mission stage plays.
/// </summary>
public enum MetaMissionType
{
	Standard = 0,
	Survival = 1,
}
