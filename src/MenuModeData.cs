/// <summary>
/// Holds a menu mode together with a meta ID and two integer values.
/// </summary>
public sealed class MenuModeData
{
	public MenuController.MenuModes mode = MenuController.MenuModes.MENUMODE_NONE;
	public MetaID userMetaID;
	public int userInt1 = 0;
	public int userInt2 = 0;
}
