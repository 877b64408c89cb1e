/// <summary>
/// Bonus flags carried by a hit: what kind of target was hit, for scoring and kill statistics.
/// </summary>
[System.Flags]
public enum HitBonus
{
	None = 0,
	SpecialTarget = 1 << 0,
	Boss = 1 << 1,
	Civilian = 1 << 2,
}
