/// <summary>
/// Event data carrying the menu mode being left and the mode being entered.
/// </summary>
public sealed class MenuModeChangedEventArgs : System.EventArgs
{
	public MenuController.MenuModes OldMode = MenuController.MenuModes.MENUMODE_NONE;
	public MenuController.MenuModes NewMode = MenuController.MenuModes.MENUMODE_NONE;
}
