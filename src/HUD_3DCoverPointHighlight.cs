/// <summary>
/// The highlight over a cover point the player may move to next, with the text that names it; it is
/// placed by the HUD_3DHUDPositioner beside it, where presses on it are tested.
/// </summary>
public class HUD_3DCoverPointHighlight : HUD_3DTextBase
{
}
