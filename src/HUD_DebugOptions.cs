/// <summary>
/// Debug switches of a level: squad members that take no damage, and cover points whose defenders
/// keep coming.
/// </summary>
public class HUD_DebugOptions : MonoSingletonAuto<HUD_DebugOptions>
{
	public bool invulnerable = false;
	public bool infiniteKillCoverPoint = false;
}
