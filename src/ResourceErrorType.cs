/// <summary>
/// Why a building or card cannot be built or upgraded now; None when nothing stops it.
/// </summary>
public enum ResourceErrorType
{
	None,
	UnderConstruction,
	AtMaximumLevel,
	SubContentUnderConstruction,
	InsufficientExperience,
	InsufficientHeroLevel,
	InsufficientMission,
	MissingDependency,
	InsufficientBuilders,
	InsufficientFunds,
	MaximumQuantityReached,
}
