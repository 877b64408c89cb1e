/// <summary>
/// Switches the level's HUD with the game modes: the in-game 2D HUD shows while the game plays and
/// hides otherwise.
/// </summary>
public class GunSquadHUDController : MonoSingletonAuto<GunSquadHUDController>
{
	public enum HUDMode
	{
		None,
		Game,
	}

	public static void SetMode(HUDMode newMode)
	{
		if (newMode == HUDMode.Game)
		{
			HUDManager.Show("HUD_UI2D", true, false);
		}
		else
		{
			HUDManager.Hide("HUD_UI2D");
		}
	}
}
